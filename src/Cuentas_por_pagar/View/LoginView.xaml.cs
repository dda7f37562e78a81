using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Cuentas_por_pagar.View
{
    /// <summary>
    /// Lógica de interacción para LoginView.xaml
    /// </summary>
    public partial class LoginView : Window
    {
        /// <summary>
        /// Static so the result can still be read after this window has closed. Each new login
        /// window resets it to false.
        /// </summary>
        public static bool InicioExitoso { get; set; }
        private bool _isClosing;
        public LoginView()
        {
            InitializeComponent();
            InicioExitoso = false;
            tbCodUser.Focus();

            //Se obtiene la última versión actualizada de la aplicación (utilizando ClickOnce) y se coloca en el lbl inferior derecho.
            string? lastUpdateVersion = Environment.GetEnvironmentVariable("ClickOnce_UpdatedVersion");
            tblVersion.Text = $"V-{(lastUpdateVersion ?? System.Reflection.Assembly.GetExecutingAssembly().GetName().Version!.ToString())}";

            //Permite que la ventana no sobrepase la pantalla principal maximizada, teniendo en cuenta la barra de tareas inferior.
            this.MaxHeight = SystemParameters.MaximizedPrimaryScreenHeight;
        }

        //Evento de la ventana
        private void EventoGeneral_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Enter: //Se le pasa la presión de la tecla enter desde el DataContext (ViewModel), de esta manera se puede capturar en
                                //cualquier evento de la vista.
                    e.Handled = true;

                    // Replaces Enter with a synthetic Tab key-down sent through the input manager,
                    // so standard keyboard navigation moves focus to the next field.
                    e = new KeyEventArgs(Keyboard.PrimaryDevice, PresentationSource.FromVisual((Visual)sender), 0, Key.Tab)
                    {
                        RoutedEvent = Keyboard.KeyDownEvent
                    };

                    InputManager.Current.ProcessInput(e);
                    break;
            }
        }

        private void btCerrar_Click(object sender, RoutedEventArgs e)
        {
            // Detaching first keeps the visibility handler from reporting a successful login while
            // this window closes.
            IsVisibleChanged -= Window_IsVisibleChanged;
            InicioExitoso = false;
            Close();
        }

        private void Window_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!IsVisible)
            {
                // Hiding without closing counts as success and closes the window. Hiding while
                // closing counts as success only if another window is still open.
                InicioExitoso = !_isClosing || Application.Current.Windows.Count > 1;
                if (!_isClosing)
                    Close();
            }
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);
            // Set after base.OnClosing, so a handler that cancels the close leaves the flag false.
            _isClosing = !e.Cancel;
        }

        private void tblVersionNotes_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            //Se lee el pdf incrustado, se copia en temporales y se abre.
            string tempFilePath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "VersionNotesCXP.pdf");

            using (var resourceStream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("Cuentas_por_pagar.Resources.VersionNotesCXP.pdf"))
            {
                using (var fileStream = new System.IO.FileStream(tempFilePath, System.IO.FileMode.Create, System.IO.FileAccess.Write))
                {
                    resourceStream.CopyTo(fileStream);
                }
            }

            // Shell execution opens the copy with the program associated with PDF files.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(tempFilePath) { UseShellExecute = true });
        }
    }
}
