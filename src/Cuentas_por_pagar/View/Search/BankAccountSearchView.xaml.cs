/*
 * Code-behind for a bank account search window: it caps its height to the primary screen's
 * maximized height, passes control-bar mouse presses to Windows through user32 SendMessage, and
 * closes either plainly or after flagging the view model.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;

namespace Cuentas_por_pagar.View.Search
{
    /// <summary>
    /// Lógica de interacción para BankAccountSearchView.xaml
    /// </summary>
    public partial class BankAccountSearchView : Window
    {
        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hWnd, int wMsg, int wParm, int lParam);
        public BankAccountSearchView()
        {
            InitializeComponent();
            // The cap keeps a maximized window within the primary screen's maximized height; the
            // control bar's MouseEnter applies it again.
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

        /// <summary>
        /// Reports the choice through the view model's OperationComplete flag rather than
        /// DialogResult; the close button leaves that flag untouched.
        /// </summary>
        private void btnSelect_Click(object sender, RoutedEventArgs e)
        {
            (this.DataContext as ViewModel.Search.BankAccountSearchViewModel).OperationComplete = true;
            this.Close();
        }
    }
}
