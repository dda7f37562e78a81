/*
 * Code-behind for the connection window. It starts with focus on the server box and caps its
 * height to the screen. Left-button drags move the borderless window, and Enter acts as Tab to
 * step between fields.
 */
using System.Windows;
using System.Windows.Input;

namespace Cuentas_por_pagar.View {
    public partial class ConnectionView : Window {
        public ConnectionView() {
            InitializeComponent();
            tbServer.Focus();
            MaxHeight = System.Windows.SystemParameters.MaximizedPrimaryScreenHeight;
        }

        private void Window_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            if(e.LeftButton == MouseButtonState.Pressed)
                DragMove();
        }

        /// <summary>
        /// Shuts down the whole application rather than only closing this window.
        /// </summary>
        private void btCerrar_Click(object sender, RoutedEventArgs e) {
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Enter is swallowed and replayed as a Tab key-down through the input manager. Focus then
        /// advances to the next control as though Tab had been pressed.
        /// </summary>
        private void EventoGeneral_PreviewKeyDown(object sender, KeyEventArgs e) {
            if(e.Key == Key.Enter) {
                e.Handled = true;
                KeyEventArgs f = new(Keyboard.PrimaryDevice, PresentationSource.FromVisual((System.Windows.Media.Visual)sender), 0, Key.Tab) {
                    RoutedEvent = Keyboard.KeyDownEvent
                };

                InputManager.Current.ProcessInput(f);
            }
        }
    }
}
