/*
 * Code-behind for a borderless window that edits an operation and its list of payment instruments
 * through a view model taken from the DataContext. Loaded subscribes to two view-model events: one
 * closes the window with a positive result, and the other moves focus to the last row of the
 * payment list. Text boxes push their text into the binding on lost focus before awaiting
 * view-model lookups. Window-level key handling makes Enter move focus and Escape complete or
 * close. Every handler that uses _viewModel depends on Loaded having run first.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using Cuentas_por_pagar.ViewModel;

namespace Cuentas_por_pagar.View
{
    /// <summary>
    /// Lógica de interacción para CompleteInvoicesPayView.xaml
    /// </summary>
    public partial class CompleteInvoicesPayView : Window
    {
        /// <summary>
        /// Assigned only in Window_Loaded, so it stays null until then.
        /// </summary>
        private CompleteInvoicesPayViewModel _viewModel;

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        public static extern System.IntPtr SendMessage(System.IntPtr hWnd, int wMsg, int wParm, int lParam);

        public CompleteInvoicesPayView()
        {
            InitializeComponent();
            tbxNumeroD.Focus();
            // Caps the height at the primary screen's maximized height so a maximized borderless
            // window does not cover the taskbar area; it is reapplied on MouseEnter to pick up
            // later changes.
            this.MaxHeight = System.Windows.SystemParameters.MaximizedPrimaryScreenHeight;
        }

        private void pnlControlBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Sends fixed native message values to this window's own handle, taken from
            // WindowInteropHelper, on each left press on the control bar.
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
            // The direct cast throws if DataContext is another type; if it is null, the next line
            // throws instead.
            _viewModel = (CompleteInvoicesPayViewModel)DataContext;
            _viewModel.CloseWindow += () => FinishOperation();
            _viewModel.SetPaymentInstrumentsListFocus += () =>
            {
                if (lvPaymentInstruments.Items.Count > 0)
                {
                    lvPaymentInstruments.Focus();
                    // Forces layout so the last row's container is generated before ScrollIntoView
                    // and ContainerFromIndex; under virtualization that container can still be
                    // null, hence the check below.
                    lvPaymentInstruments.UpdateLayout();
                    lvPaymentInstruments.ScrollIntoView(lvPaymentInstruments.Items[lvPaymentInstruments.Items.Count - 1]);
                    var lastItem = lvPaymentInstruments.ItemContainerGenerator.ContainerFromIndex(lvPaymentInstruments.Items.Count - 1) as ListViewItem;
                    // Setting the index also raises SelectionChanged, which repeats the same focus
                    // search on the last row.
                    lvPaymentInstruments.SelectedIndex = lvPaymentInstruments.Items.Count - 1;
                    if (lastItem != null)
                    {
                        var firstTextBox = FindVisualChild<TextBox>(lastItem);
                        if (firstTextBox != null)
                        {
                            firstTextBox.Focus();
                        }
                    }
                }
            };
        }

        private void FinishOperation()
        {
            DialogResult = true;
            Close();
        }

        private async void tbxCodOper_LostFocus(object sender, RoutedEventArgs e)
        {
            tbxCodOper.GetBindingExpression(TextBox.TextProperty)?.UpdateSource();
            await _viewModel.SearchOperationTypeByCodOper();
        }

        private void lvPaymentInstruments_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Always targets the last row's container, not the newly selected one.
            var lastItem = lvPaymentInstruments.ItemContainerGenerator.ContainerFromIndex(lvPaymentInstruments.Items.Count - 1) as ListViewItem;
            if (lastItem != null)
            {
                var firstTextBox = FindVisualChild<TextBox>(lastItem);
                if (firstTextBox != null)
                {
                    firstTextBox.Focus();
                }
            }
        }

        /// <summary>
        /// Depth-first, pre-order search that returns the first enabled element of type T. A
        /// disabled match is skipped, but its children are still searched; for example, a row with
        /// a disabled TextBox and then an enabled one yields the second.
        /// </summary>
        private T FindVisualChild<T>(DependencyObject parent) where T : DependencyObject
        {
            int childCount = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childCount; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);

                if (child is T result)
                {
                    if (result is UIElement uiElement && uiElement.IsEnabled)
                    {
                        return result;
                    }
                }

                var descendant = FindVisualChild<T>(child);
                if (descendant != null)
                {
                    return descendant;
                }
            }

            return null;
        }

        private void lvPaymentInstruments_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                // Delete runs only when the command allows it, and the early return keeps F1
                // handling out of that path; e.Handled is left false.
                if (btnDeletePaymentInstrument.Command.CanExecute(null))
                {
                    btnDeletePaymentInstrument.Command.Execute(null);
                }

                return;
            }

            if (e.Key == Key.F1)
            {
                btnSearchPaymentInstrument.Command.Execute(null);
            }
        }

        private void lvPaymentInstruments_GotFocus(object sender, RoutedEventArgs e)
        {
            // GotFocus bubbles up from row text boxes too, so the hint texts replace the icons
            // whenever focus is anywhere inside the list.
            tblTextSearchPaymentInstrument.Visibility = Visibility.Visible;
            tblTextRemovePaymentInstrument.Visibility = Visibility.Visible;
            iconSearchPaymentInstrument.Visibility = Visibility.Collapsed;
            iconRemovePaymentInstrument.Visibility = Visibility.Collapsed;
        }

        private void lvPaymentInstruments_LostFocus(object sender, RoutedEventArgs e)
        {
            tblTextSearchPaymentInstrument.Visibility = Visibility.Collapsed;
            tblTextRemovePaymentInstrument.Visibility = Visibility.Collapsed;
            iconSearchPaymentInstrument.Visibility = Visibility.Visible;
            iconRemovePaymentInstrument.Visibility = Visibility.Visible;
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                var focusedElement = Keyboard.FocusedElement as FrameworkElement;
                // Enter on the search button runs its command directly; on any other
                // FrameworkElement it moves focus to the next control. Either way the key is
                // marked handled, so controls never receive Enter.
                if (focusedElement?.Name == "btnSearchPaymentInstrument")
                {
                    btnSearchPaymentInstrument.Command.Execute(null);
                }
                else if (focusedElement != null)
                {
                    focusedElement.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                }

                e.Handled = true;
            }

            if (e.Key == Key.Escape)
            {
                // Escape completes the operation when the command permits it, otherwise it just
                // closes the window.
                if (btnCompleteOperation.Command.CanExecute(null))
                {
                    btnCompleteOperation.Command.Execute(null);
                }
                else
                {
                    Close();
                }

                e.Handled = true;
            }
        }

        private void lvPaymentInstrumentsTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            (sender as TextBox)?.SelectAll();
        }

        private async void tbxCodCta_LostFocus(object sender, RoutedEventArgs e)
        {
            // Pushes the current text to the source first so the awaited lookup reads it; async
            // void means exceptions surface on the dispatcher.
            tbxCodCta.GetBindingExpression(TextBox.TextProperty)?.UpdateSource();
            await _viewModel.SearchBankAccountByCodCta();
        }

        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            (sender as TextBox)?.SelectAll();
        }

        private void tbxIVAWithholdingNumber_GotFocus(object sender, RoutedEventArgs e)
        {
            // Drops the first six characters, then normalizes what remains through int parsing.
            // For example, "ABCDEF00042" becomes "00042" and then "42". Exactly six characters
            // leave an empty string, which fails to parse and stays empty.
            if (tbxIVAWithholdingNumber.Text.Length >= 6)
                tbxIVAWithholdingNumber.Text = tbxIVAWithholdingNumber.Text.Substring(6, tbxIVAWithholdingNumber.Text.Length - 6);
            if (int.TryParse(tbxIVAWithholdingNumber.Text, out int ivaWithholdingNumber))
                tbxIVAWithholdingNumber.Text = ivaWithholdingNumber.ToString();

            // Selection is applied after the text is rewritten, so the whole new value is
            // selected.
            TextBox_GotFocus(sender, e);
        }

        private void tbxISLRWithholdingNumber_GotFocus(object sender, RoutedEventArgs e)
        {
            // Only strips formatting through a parse round-trip, such as "000123" becoming "123";
            // text that does not parse is left as is.
            if (int.TryParse(tbxISLRWithholdingNumber.Text, out int islrWithholdingNumber))
                tbxISLRWithholdingNumber.Text = islrWithholdingNumber.ToString();

            TextBox_GotFocus(sender, e);
        }
    }
}
