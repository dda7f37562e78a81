/*
 * Code-behind for a withholding search window that reports its result through DialogResult rather
 * than through a view model event. The view model is read from DataContext when the window loads
 * and is kept in _viewModel. The Select button, Enter on the grid and a double-click on the grid
 * all go through btnSelect_Click, which closes with DialogResult true only when a withholding is
 * selected and otherwise warns the user.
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
    public partial class WithholdingSearchView : Window
    {
        /// <summary>
        /// Stays null until Window_Loaded runs, so btnSelect_Click works only after the window has
        /// loaded.
        /// </summary>
        private WithholdingSearchViewModel _viewModel;

        [DllImport("user32.dll")] public static extern IntPtr SendMessage(IntPtr hWnd, int wMsg, int wParm, int lParam);

        public WithholdingSearchView()
        {
            InitializeComponent();
            MaxHeight = SystemParameters.MaximizedPrimaryScreenHeight;
        }

        private void pnlControlBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            SendMessage(new WindowInteropHelper(this).Handle, 0xA1, 2, 0);
        }

        private void pnlControlBar_MouseEnter(object sender, MouseEventArgs e)
        {
            MaxHeight = System.Windows.SystemParameters.MaximizedPrimaryScreenHeight;
        }

        private void btnCloseApplication_Click(object sender, RoutedEventArgs e) => Close();

        private void btnSelect_Click(object sender, RoutedEventArgs e)
        {
            // A true DialogResult lets the caller of ShowDialog tell a selection apart from a
            // close by Escape or the close button, which gives false. Setting DialogResult throws
            // if the window was not opened with ShowDialog.
            if (_viewModel.SelectedWithholding != null)
            {
                DialogResult = true;
                Close();
            }
            else
            {
                MessageBox.Show("Seleccione una retención antes de continuar.", "Selección requerida", MessageBoxButton.OK, MessageBoxImage.Warning);
            }

        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            _viewModel = (WithholdingSearchViewModel)DataContext;
            tbxFilter.Focus();
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                e.Handled = true;
                Close();
                return;
            }

            if (e.Key == Key.Enter)
            {
                var focused = Keyboard.FocusedElement as FrameworkElement;

                // if the focused element is the DataGrid or a cell, perform select
                if (focused != null && (focused.Name == "dgWithholdings" || focused.GetType().Name == "DataGridCell"))
                {
                    // Uses the same check as the button, so Enter with no withholding selected
                    // shows the warning instead of closing.
                    btnSelect_Click(sender, e);
                }
                else if (focused != null)
                {
                    focused.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                }

                e.Handled = true;
            }
        }

        private void dgWithholdings_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            btnSelect_Click(sender, e);
            e.Handled = true;
        }

        private void dgWithholdings_GotFocus(object sender, RoutedEventArgs e)
        {
            // Selects row 0 when nothing is selected and the grid has rows, while an empty grid
            // keeps index -1.
            if (dgWithholdings.SelectedIndex < 0 && dgWithholdings.Items.Count > 0)
            {
                dgWithholdings.SelectedIndex = 0;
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
                // Marked handled so the text box does not also act on the Down key.
                e.Handled = true;
            }
        }
    }
}
