/*
 * Code-behind for a dialog window that pulls its view model from the DataContext built by
 * InitializeComponent, sends a user32 message when the control bar is pressed, and lets the user
 * close or minimize it. The confirm button closes it with a true dialog result.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using Cuentas_por_pagar.ViewModel;

namespace Cuentas_por_pagar.View
{
    /// <summary>
    /// Lógica de interacción para ApplyIVAWithholdingView.xaml
    /// </summary>
    public partial class ApplyIVAWithholdingView : Window
    {
        /// <summary>
        /// Set from DataContext in the constructor. The cast throws if the XAML supplies another
        /// type and yields null if no DataContext is set.
        /// </summary>
        private ApplyIVAWithholdingViewModel _viewModel;

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        public static extern System.IntPtr SendMessage(System.IntPtr hWnd, int wMsg, int wParm, int lParam);

        public ApplyIVAWithholdingView()
        {
            InitializeComponent();
            // Must follow InitializeComponent, which is what assigns the DataContext declared in
            // XAML.
            _viewModel = (ApplyIVAWithholdingViewModel)DataContext;
            this.MaxHeight = System.Windows.SystemParameters.MaximizedPrimaryScreenHeight;
        }

        private void btnCompleteOperation_Click(object sender, RoutedEventArgs e)
        {
            // A caller using ShowDialog receives true here, while the close button leaves the
            // result false.
            this.DialogResult = true;
            Close();
        }

        private void pnlControlBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            SendMessage(new WindowInteropHelper(this).Handle, 161, 2, 0);
        }

        private void pnlControlBar_MouseEnter(object sender, MouseEventArgs e)
        {
            // Re-reads the screen height whenever the pointer enters the bar, so the cap tracks
            // changes after construction.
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
    }
}
