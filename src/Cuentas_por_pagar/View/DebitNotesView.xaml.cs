/*
 * Code-behind for the debit-note window. On load it takes the DebitNotesViewModel from DataContext
 * and subscribes to its CloseWindow event. Leaving the operation-code box pushes the typed text
 * into the view model before that view model looks up the operation type. Keyboard handling moves
 * focus with Enter and the arrow keys. Escape either closes the window or runs the completion
 * command, depending on the amount to pay.
 */
using Cuentas_por_pagar.ViewModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;

namespace Cuentas_por_pagar.View {
    /// <summary>
    /// Lógica de interacción para DebitNotesView.xaml
    /// </summary>
    public partial class DebitNotesView : Window {
        /// <summary>
        /// Assigned only in Window_Loaded, so the handlers that use it assume the window has
        /// already loaded.
        /// </summary>
        private DebitNotesViewModel? _viewModel;
        /// <summary>
        /// Función para habilitar mover la ventana
        /// de la aplicación.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SendMessage")]
        public static extern nint SendMessage(nint hWnd, int wMsg, int wParm, int lParam);

        public DebitNotesView() {
            InitializeComponent();
            MaxHeight = SystemParameters.MaximizedPrimaryScreenHeight;
        }

        private void pnlControlBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            // Sends the message to this window's native handle obtained through
            // WindowInteropHelper and discards the return value.
            _ = SendMessage(new System.Windows.Interop.WindowInteropHelper(this).Handle, 161, 2, 0);
        }

        private void pnlControlBar_MouseEnter(object sender, MouseEventArgs e) {
            MaxHeight = SystemParameters.MaximizedPrimaryScreenHeight;
        }

        private void btnCloseApplication_Click(object sender, RoutedEventArgs e) {
            Close();
        }

        private void btnMinimizeApplication_Click(object sender, RoutedEventArgs e) {
            WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// The binding is updated explicitly before the search, so the view model reads the code
        /// just typed rather than a stale value.
        /// </summary>
        private async void tbxCodOper_LostFocus(object sender, RoutedEventArgs e) {
            // This line retrieves a reference to the data binding object associated with the TextBox control
            tbxCodOper.GetBindingExpression(System.Windows.Controls.TextBox.TextProperty)?.UpdateSource();
            // This line searchs the operation type by cod oper from text box
            await _viewModel!.SearchOperationTypeByCodOper();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e) {
            _viewModel = (DebitNotesViewModel)DataContext;
            _viewModel!.CloseWindow += FinishOperation;
            tbxNumeroD.Focus();
        }

        /// <summary>
        /// Setting DialogResult requires that the window was opened with ShowDialog. A caller then
        /// receives true only when the view model finishes the operation.
        /// </summary>
        private void FinishOperation() {
            DialogResult = true;
            Close();
        }

        /// <summary>
        /// Enter and Down move focus forward, and Up moves it back. Escape with TotalAmountToPay at
        /// 0 closes without setting DialogResult, so ShowDialog returns false. With any other
        /// amount, Escape runs the completion command if it can execute.
        /// </summary>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e) {
            if(e.Key == Key.Enter || e.Key == Key.Down) {
                (Keyboard.FocusedElement as UIElement)?.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                e.Handled = true;
            } else if(e.Key == Key.Up) {
                (Keyboard.FocusedElement as UIElement)?.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));
                e.Handled = true;
            } else if(e.Key == Key.Escape) {
                if(_viewModel!.TotalAmountToPay == 0) {
                    Close();
                } else {
                    if(btnCompleteOperation.Command.CanExecute(null)) {
                        btnCompleteOperation.Command.Execute(null);
                    }
                }
            }
        }

        /// <summary>
        /// Selecting all text lets typing replace the field's value instead of appending to it.
        /// </summary>
        private void TextBox_GotFocus(object sender, RoutedEventArgs e) {
            (sender as System.Windows.Controls.TextBox)!.SelectAll();
        }
    }
}
