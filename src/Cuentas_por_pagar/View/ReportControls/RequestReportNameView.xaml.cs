/*
 * Code-behind for a window that, once loaded, closes itself whenever its view model raises
 * CloseWindow and puts keyboard focus on the tbxReportName box.
 */
using Cuentas_por_pagar.ViewModel.ReportControls;
using System.Windows;

namespace Cuentas_por_pagar.View.ReportControls
{
    /// <summary>
    /// Lógica de interacción para RequestReportNameView.xaml
    /// </summary>
    public partial class RequestReportNameView : Window
    {
        public RequestReportNameView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// DataContext must already be a RequestReportNameViewModel when the window loads: a null
        /// context fails on the subscription, and another type fails the cast.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ((RequestReportNameViewModel)DataContext).CloseWindow += Close;
            tbxReportName.Focus();
        }
    }
}
