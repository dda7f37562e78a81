/*
 * A window listing reports in lvReports that passes each button action to a
 * ReportsConfiguratorViewModel, which it reads from DataContext on load. Edit, remove, preview and
 * select act only when the selected item is a ReportEntity, and each sends that report's ID.
 * Select also closes the window. New report needs no selection. Pressing the mouse on the control
 * bar makes the same native SendMessage call as the other windows.
 */
using Cuentas_por_pagar.ViewModel;
using Entities.APPEntities;
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;

namespace Cuentas_por_pagar.View
{
    /// <summary>
    /// Lógica de interacción para ReportsConfiguratorView.xaml
    /// </summary>
    public partial class ReportsConfiguratorView : Window
    {
        /// <summary>
        /// Set in Window_Loaded; the button handlers dereference it without a null check.
        /// </summary>
        private ReportsConfiguratorViewModel? _viewModel;

        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hWnd, int wMsg, int wParm, int lParam);

        public ReportsConfiguratorView()
        {
            // Unlike the other windows, the height cap is applied only when the mouse enters the
            // control bar, not at construction.
            InitializeComponent();
        }

        private void pnlControlBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            WindowInteropHelper helper = new WindowInteropHelper(this);
            // Passes the native handle from WindowInteropHelper to SendMessage with fixed
            // arguments.
            SendMessage(helper.Handle, 161, 2, 0);
        }
        private void pnlControlBar_MouseEnter(object sender, MouseEventArgs e)
        {
            this.MaxHeight = SystemParameters.MaximizedPrimaryScreenHeight;
        }

        private void btnCloseApplication_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnNewReport_Click(object sender, RoutedEventArgs e)
        {
            // Creating a report does not depend on the list selection.
            _viewModel.NewReport();
        }

        private void btnEditReport_Click(object sender, RoutedEventArgs e)
        {
            // The type pattern skips the call when nothing is selected or the item is not a
            // ReportEntity.
            if (lvReports.SelectedItem is ReportEntity report)
            {
                _viewModel.EditReport(report.ID);
            }
        }

        private void btnRemoveReport_Click(object sender, RoutedEventArgs e)
        {
            if (lvReports.SelectedItem is ReportEntity report)
            {
                _viewModel.RemoveReport(report.ID);
            }
        }

        private void btnPreviewReport_Click(object sender, RoutedEventArgs e)
        {
            if (lvReports.SelectedItem is ReportEntity report)
            {
                _viewModel.PreviewReport(report.ID);
            }
        }

        private void btnSelect_Click(object sender, RoutedEventArgs e)
        {
            if (lvReports.SelectedItem is ReportEntity report)
            {
                _viewModel.SelectReport(report.ID);
                // The window closes only after a report was passed to the view model; with no
                // selection it stays open and DialogResult is not set.
                this.Close();
            }

        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The cast throws if DataContext holds another type.
            _viewModel = (ReportsConfiguratorViewModel)DataContext;
        }
    }
}
