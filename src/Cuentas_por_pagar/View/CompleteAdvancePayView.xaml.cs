/*
 * Code-behind for a dialog that hands its input to CompleteAdvancePayViewModel. When the window
 * loads, it takes the view model from DataContext and subscribes to CloseWindow, which ends the
 * dialog with a true result. Leaving the operation-code or account-code box pushes the typed text
 * into the view model and then awaits a lookup there. Enter moves focus to the next control
 * instead of acting as a key press, and text boxes select their contents when focused.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using Cuentas_por_pagar.ViewModel;

namespace Cuentas_por_pagar.View
{
    /// <summary>
    /// Lógica de interacción para CompleteAdvancePayView.xaml
    /// </summary>
    public partial class CompleteAdvancePayView : Window
    {
        private CompleteAdvancePayViewModel _viewModel;

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        public static extern System.IntPtr SendMessage(System.IntPtr hWnd, int wMsg, int wParm, int lParam);

        public CompleteAdvancePayView()
        {
            InitializeComponent();
            this.MaxHeight = System.Windows.SystemParameters.MaximizedPrimaryScreenHeight;
        }

        private void pnlControlBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            SendMessage(new WindowInteropHelper(this).Handle, 161, 2, 0);
        }

        private void pnlControlBar_MouseEnter(object sender, MouseEventArgs e)
        {
            this.MaxHeight = System.Windows.SystemParameters.MaximizedPrimaryScreenHeight;
        }

        private void btnCloseApplication_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btnMinimizeApplication_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Read on Loaded rather than in the constructor. Both LostFocus handlers use this
            // field, so they rely on Loaded having run first.
            _viewModel = (CompleteAdvancePayViewModel)DataContext;
            _viewModel.CloseWindow += () => FinishOperation();
        }

        private void FinishOperation()
        {
            // Works only when the window was opened with ShowDialog, which then returns true.
            DialogResult = true;
            Close();
        }

        private async void tbxCodOper_LostFocus(object sender, RoutedEventArgs e)
        {
            // Writes the text to the view model right away, so the search below sees the new value
            // even if the binding would update later. The ?. skips this when the Text property has
            // no binding.
            tbxCodOper.GetBindingExpression(TextBox.TextProperty)?.UpdateSource();
            await _viewModel.SearchOperationTypeByCodOper();
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Enter is marked handled whether or not an element has focus, so no control receives
            // it as input.
            if (e.Key == Key.Enter)
            {
                if (Keyboard.FocusedElement is UIElement element)
                {
                    element.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                }

                e.Handled = true;
            }
        }

        private async void tbxCodCta_LostFocus(object sender, RoutedEventArgs e)
        {
            tbxCodCta.GetBindingExpression(TextBox.TextProperty)?.UpdateSource();
            await _viewModel.SearchBankAccountByCodCta();
        }

        /// <summary>
        /// Shared by several text boxes. Selecting all the text means typing replaces the old value
        /// instead of appending to it.
        /// </summary>
        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            (sender as TextBox)?.SelectAll();
        }
    }
}
