/*
 * A dialog where the user edits a grid of pending documents bound to a PendingDocumentsViewModel,
 * which it reads from its DataContext once loaded. On load it subscribes to the view model's
 * CloseWindow event and hides the withholding columns when the view model asks for that. It then
 * puts the first row's fifth column into edit mode. Escape runs the complete-operation button's
 * command when that command allows it. Otherwise Escape closes the dialog with a false
 * DialogResult, while a CloseWindow event closes it with true.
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
    /// Lógica de interacción para PendingDocumentsView.xaml
    /// </summary>
    public partial class PendingDocumentsView : Window
    {
        /// <summary>
        /// Assigned only in Window_Loaded, so it is null until the window has loaded.
        /// </summary>
        private PendingDocumentsViewModel? _viewModel;

        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hWnd, int wMsg, int wParm, int lParam);

        public PendingDocumentsView()
        {
            InitializeComponent();
            // Caps the height at the primary screen's maximized window height.
            this.MaxHeight = SystemParameters.MaximizedPrimaryScreenHeight;
        }

        private void pnlControlBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            WindowInteropHelper helper = new WindowInteropHelper(this);
            // WindowInteropHelper supplies the native window handle that the Win32 SendMessage
            // call needs; the other arguments are fixed.
            SendMessage(helper.Handle, 161, 2, 0);
        }

        private void pnlControlBar_MouseEnter(object sender, MouseEventArgs e)
        {
            // Reapplies the cap each time the mouse enters the control bar, so a screen change
            // after construction is picked up.
            this.MaxHeight = SystemParameters.MaximizedPrimaryScreenHeight;
        }

        private void btnCloseApplication_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnMinimizeApplication_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The cast throws if DataContext holds any other type.
            _viewModel = (PendingDocumentsViewModel)DataContext;
            // The handler is never removed, so FinishOperation runs every time the view model
            // raises CloseWindow.
            _viewModel.CloseWindow += FinishOperation;
            if (!_viewModel.ShowWithholdingColumns)
            {
                dgtcWithholdings.Visibility = Visibility.Collapsed;
                dgtcIVAWithholding.Visibility = Visibility.Collapsed;
                // Setting MaxWidth to 0 on these two also keeps them from taking any width.
                cdIVAWithholding.MaxWidth = 0;
                cdWithholding.MaxWidth = 0;
            }

            dgDocuments.Focus();
            dgDocuments.SelectedIndex = 0;
            // Needs at least one item and five columns, since Columns[4] is the fifth column.
            dgDocuments.CurrentCell = new DataGridCellInfo(dgDocuments.Items[0], dgDocuments.Columns[4]);
            dgDocuments.BeginEdit();
        }

        private void FinishOperation()
        {
            // Setting DialogResult requires the window to have been opened with ShowDialog; true
            // marks a completed operation.
            this.DialogResult = true;
            this.Close();
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // Escape runs the complete command when it can execute; otherwise the key is
                // consumed and the dialog closes as cancelled.
                if (btnCompleteOperation.Command.CanExecute(null))
                {
                    btnCompleteOperation.Command.Execute(null);
                }
                else
                {
                    e.Handled = true;
                    DialogResult = false;
                    this.Close();
                }
            }
        }

        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter in a text box moves to the same cell as on load and starts editing it; with an
            // empty grid the key is left alone.
            if (e.Key == Key.Enter && dgDocuments.Items.Count > 0)
            {
                dgDocuments.Focus();
                dgDocuments.SelectedIndex = 0;
                dgDocuments.CurrentCell = new DataGridCellInfo(dgDocuments.Items[0], dgDocuments.Columns[4]);
                dgDocuments.BeginEdit();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Selecting all the text on focus lets typing replace the old value.
        /// </summary>
        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            (sender as TextBox).SelectAll();
        }
    }
}
