using Cuentas_por_pagar.ViewModel;
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;

namespace Cuentas_por_pagar.View
{
    public partial class DocumentDetailView : Window
    {
        /// <summary>
        /// Assigned in Window_Loaded from the DataContext, so it stays null until the window has
        /// loaded.
        /// </summary>
        private DocumentDetailViewModel _viewModel;

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr SendMessage(IntPtr hWnd, int wMsg, int wParm, int lParam);

        public DocumentDetailView()
        {
            InitializeComponent();

            //Permite que la ventana no sobrepase la pantalla principal maximizada, teniendo en cuenta la barra de tareas inferior.
            this.MaxHeight = SystemParameters.MaximizedPrimaryScreenHeight;
        }

        private void pnlControlBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var handle = new WindowInteropHelper(this).Handle;
            // Forwards the press to the native window handle so that dragging the custom control
            // bar moves the window.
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

        private void btnMinimizeApplication_Click(object sender, RoutedEventArgs e)
        {
            //Minimiza la ventana actual.
            WindowState = WindowState.Minimized;
        }

        //Evento de la ventana.
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // DataContext must already hold a DocumentDetailViewModel at this point; any other
            // type makes the cast throw.
            _viewModel = (DocumentDetailViewModel)DataContext;

            _viewModel.OnCompleteOperation += () =>
            {
                //Cierra esta página.
                Close();
            };
        }

        //Evento de la ventana.
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            /*
             Estos eventos permiten que el usuario pueda desplazarse por los campos utilizando la tecla "ENTER" haciendo
             que la aplicación se comporte tal y como lo haría el ERP Administrativo.
             */
            switch(e.Key)
            {
                case Key.Enter:
                    if (Keyboard.FocusedElement is FrameworkElement element)
                    {
                        element.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                    }

                    // Marking Enter as handled stops the focused control from also processing the
                    // key after focus has moved.
                    e.Handled = true;
                    break;
                case Key.Escape:
                    // Escape runs the same command as the complete-operation button, and only when
                    // that command allows it.
                    if (btnCompleteOperation.Command.CanExecute(null))
                    {
                        btnCompleteOperation.Command.Execute(null);
                    }

                    e.Handled = true;
                    break;
            }
        }

        //Evento del control.
        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            //Selecciona el texto contenido en el control (cuando éste recibe el foco gracias al tabulador).
            (sender as TextBox).SelectAll();
        }

        //Evento del control.
        private async void tbxCodOper_LostFocus(object sender, RoutedEventArgs e)
        {
            // Pushes the typed code to the view model before the search, so the search reads the
            // code just entered rather than the previous value.
            tbxCodOper.GetBindingExpression(TextBox.TextProperty)?.UpdateSource();

            await _viewModel.SearchOperationTypeByCodOper();
        }
    }
}
