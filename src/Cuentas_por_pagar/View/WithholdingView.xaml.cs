/*
 * Code-behind for a modal WPF window that caps its height and passes control-bar presses to
 * Windows the same way, then closes with DialogResult true on select. A window-level
 * PreviewKeyDown maps Enter, Escape, F1 and Delete to focus movement and to the select, search and
 * remove actions.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Runtime.InteropServices;

namespace Cuentas_por_pagar.View
{
    /// <summary>
    /// Lógica de interacción para WithholdingView.xaml
    /// </summary>
    public partial class WithholdingView : Window
    {
        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hWnd, int wMsg, int wParm, int lParam);
        public WithholdingView()
        {
            InitializeComponent();
            this.MaxHeight = SystemParameters.MaximizedPrimaryScreenHeight;
        }

        private void pnlControlBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            WindowInteropHelper helper = new WindowInteropHelper(this);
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

        private void btnSelect_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult only works on a window opened with ShowDialog and throws
            // InvalidOperationException otherwise.
            this.DialogResult = true;
            this.Close();
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Enter moves focus to the next element, as Tab does; marking it handled keeps the key
            // from reaching the focused control.
            if (e.Key == Key.Enter)
            {
                UIElement keyboardFocus = Keyboard.FocusedElement as UIElement;
                if (keyboardFocus != null)
                {
                    keyboardFocus.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                }
                e.Handled = true;
            }
            else if(e.Key == Key.Escape)
            {
                // Escape reuses the select handler, so it closes with DialogResult true.
                btnSelect_Click(sender, e);
                e.Handled = true;
            }
            else if (e.Key == Key.F1)
            {
                btnSearch.Command.Execute(null);
                e.Handled = true;
            }
            else if (e.Key == Key.Delete)
            {
                // Delete is consumed only when the remove command can run; otherwise it reaches
                // the focused control, such as a text box.
                if (btnRemove.Command.CanExecute(null))
                {
                    btnRemove.Command.Execute(null);
                    e.Handled = true;
                }
            }
        }
    }
}
