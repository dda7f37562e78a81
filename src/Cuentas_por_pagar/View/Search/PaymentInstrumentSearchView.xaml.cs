/*
 * Code-behind for a payment-instrument search window; the view model does the searching and is
 * found through DataContext when the window loads. Loading hooks the view model's CloseWindow
 * event to Close and focuses the filter box. Down arrow leaves the filter, Enter or a double-click
 * on the grid runs the Select button's command, and Escape closes.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using Cuentas_por_pagar.ViewModel.Search;

namespace Cuentas_por_pagar.View.Search
{
    public partial class PaymentInstrumentSearchView : Window
    {
        [DllImport("user32.dll")] public static extern IntPtr SendMessage(IntPtr hWnd, int wMsg, int wParm, int lParam);

        public PaymentInstrumentSearchView()
        {
            InitializeComponent();
            // Caps the height at the primary screen's maximized height so a maximized window stays
            // within that screen.
            MaxHeight = SystemParameters.MaximizedPrimaryScreenHeight;
        }

        private void pnlControlBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            SendMessage(new WindowInteropHelper(this).Handle, 0xA1, 2, 0);
        }

        private void pnlControlBar_MouseEnter(object sender, MouseEventArgs e)
        {
            // Re-reads the limit each time the pointer enters the bar, which picks up screen
            // changes made after construction.
            MaxHeight = System.Windows.SystemParameters.MaximizedPrimaryScreenHeight;
        }

        private void btnCloseApplication_Click(object sender, RoutedEventArgs e) => Close();

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                e.Handled = true;
                Close();
            }
            else if (e.Key == Key.Enter)
            {
                // Because this is a Preview handler on the window, it sees Enter before the grid
                // or text boxes do, and Enter is marked handled in every branch, even when nothing
                // is focused.
                var focused = Keyboard.FocusedElement as FrameworkElement;

                // if the focused element is the DataGrid or a cell, perform select
                if (focused != null && (focused.Name == "dgPaymentInstruments" || focused.GetType().Name == "DataGridCell"))
                {
                    if (btnSelect.Command.CanExecute(null))
                    {
                        btnSelect.Command.Execute(null);
                    }
                }
                else if (focused != null)
                {
                    focused.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                }

                e.Handled = true;
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The cast throws if DataContext is some other type, and a null DataContext fails on
            // the next line.
            var viewModel = (PaymentInstrumentSearchViewModel)DataContext;
            viewModel.CloseWindow += () => Close();
            tbxFilter.Focus();
        }

        private void DataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (btnSelect.Command.CanExecute(null))
            {
                btnSelect.Command.Execute(null);
            }
            e.Handled = true;
        }

        private void dgPaymentInstruments_GotFocus(object sender, RoutedEventArgs e)
        {
            // For example, with three rows and SelectedIndex -1 this selects row 0, while an empty
            // grid is left alone.
            if (dgPaymentInstruments.SelectedIndex < 0 && dgPaymentInstruments.Items.Count > 0)
            {
                dgPaymentInstruments.SelectedIndex = 0;
            }
        }

        private void tbxFilter_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Down)
            {
                if (Keyboard.FocusedElement is UIElement focused)
                {
                    focused.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                }
                e.Handled = true;
            }
        }
    }
}
