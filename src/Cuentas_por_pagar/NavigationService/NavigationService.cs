using Autofac;
using System.Windows;

namespace Cuentas_por_pagar.NavigationService
{
    public class NavigationService : INavigationService
    {
        private readonly ILifetimeScope _scope;

        public NavigationService(ILifetimeScope scope)
        {
            _scope = scope;
        }

        /// <summary>
        /// Método que permite navegar a una ventana de manera modal
        /// </summary>
        /// <param name="viewName">Nombre de la Ventana a la que se va a navegar</param>
        /// <param name="viewModel">ViewModel a utilizar para esta vista</param>
        public bool? NavigateToDialog(string viewName, object viewModel)
        {
            Window window = _scope.ResolveNamed<Window>(viewName);
            window.DataContext = viewModel ?? _scope.ResolveNamed<object>(viewName + "Model");
            window.Owner = Application.Current.MainWindow;
            window.ShowInTaskbar = false;
            return window.ShowDialog();
        }
        public void NavigateToNewWindow(string viewName, object viewModel = null, bool closeCurrentWindow = true, bool showMaximized = false)
        {
            Window currentWindow = Application.Current.MainWindow;

            // Resolver la nueva ventana a partir de su nombre
            Window newWindow = _scope.ResolveNamed<Window>(viewName);

            // Resolver el DataContext basado en el nombre proporcionado
            var dataContext = viewModel ?? _scope.ResolveNamed<object>(viewName + "Model");
            newWindow.DataContext = dataContext;

            // Cerrar la ventana actual si se solicita
            if (closeCurrentWindow && currentWindow != null)
            {
                currentWindow.Close();
            }

            // Establecer la nueva ventana como la MainWindow de la aplicación
            Application.Current.MainWindow = newWindow;

            if (showMaximized)
            {
                newWindow.WindowState = WindowState.Maximized;
            }

            // Mostrar la nueva ventana
            newWindow.Show();
        }

    }
}
