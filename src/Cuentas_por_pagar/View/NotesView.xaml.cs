using Cuentas_por_pagar.ViewModel;
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;

namespace Cuentas_por_pagar.View
{
    /// <summary>
    /// Lógica de interacción para NotesView.xaml
    /// </summary>
    public partial class NotesView : Window
    {
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr SendMessage(IntPtr hWnd, int wMsg, int wParm, int lParam);
        public NotesView()
        {
            InitializeComponent();

            //Permite que la ventana no sobrepase la pantalla principal maximizada, teniendo en cuenta la barra de tareas inferior.
            this.MaxHeight = SystemParameters.MaximizedPrimaryScreenHeight;
        }

        private void btnAceptar_Click(object sender, RoutedEventArgs e)
        {
            (DataContext as NotesViewModel).OperationComplete = true;
            Close();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        //EVENTOS
        private void pnlControlBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            //Evento que permite mover la ventana actual (de forma predeterminada en Windows funciona así).
            var handle = new WindowInteropHelper(this).Handle;
            SendMessage(handle, 161, 2, 0);
        }

        private void pnlControlBar_MouseEnter(object sender, MouseEventArgs e)
        {
            //Permite que la ventana no sobrepase la pantalla principal maximizada, teniendo en cuenta la barra de tareas inferior.
            this.MaxHeight = SystemParameters.MaximizedPrimaryScreenHeight;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            tbxNote1.Focus();
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                btnAceptar_Click(btnAceptar, e);
            }
        }
    }
}
