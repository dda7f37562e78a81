using Cuentas_por_pagar.Resources.CustomControls;
using Cuentas_por_pagar.ViewModel;
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;

namespace Cuentas_por_pagar.View
{
    /// <summary>
    /// Lógica de interacción para MainMenuView.xaml
    /// </summary>
    public partial class MainMenuView : Window
    {
        MainMenuViewModel _viewModel;
        [DllImport("user32.dll", CharSet = CharSet.Auto)] //Utilizado para mover la ventana actual una vez se presiona en la barra superior.
        public static extern IntPtr SendMessage(IntPtr hWnd, int wMsg, int wParm, int lParam);
        public MainMenuView()
        {
            InitializeComponent();
            tbxSearch.Focus();

            //Permite que la ventana no sobrepase la pantalla principal maximizada, teniendo en cuenta la barra de tareas inferior.
            this.MaxHeight = SystemParameters.MaximizedPrimaryScreenHeight;
        }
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

        private void btnCloseApplication_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btnMaximizeApplication_Click(object sender, RoutedEventArgs e)
        {
            if (WindowState == WindowState.Maximized)
            {
                WindowState = WindowState.Normal;
            }
            else
            {
                WindowState = WindowState.Maximized;
            }
        }

        private void btnMinimizeApplication_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        //EVENTOS
        private void EventoGeneral_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            //Es el evento utilizado para navegar por los controles con la tecla Enter.
            switch (e.Key)
            {
                case Key.Enter:
                    if (Keyboard.FocusedElement is UIElement element)
                    {
                        element.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                    }

                    e.Handled = true;

                    break;
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            _viewModel = DataContext as MainMenuViewModel;

            //Evento del vm para mostrar el último elemento de la lista en la grilla.
            _viewModel.OnLoadedListViewData += () => 
            { 
                if (dgAccountState.Items.Count > 0)
                {
                    dgAccountState.ScrollIntoView(dgAccountState.Items[^1]);
                }
            };
        }

        private void StackPanel_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {

        }
    }
}
