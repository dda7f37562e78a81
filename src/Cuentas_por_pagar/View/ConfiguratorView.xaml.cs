/*
 * Hosts the configurator window, capping its height to the primary screen's maximized height and
 * letting either its close button or the view model's CloseWindow event close it.
 */
using Cuentas_por_pagar.ViewModel;
using System.Windows;

namespace Cuentas_por_pagar.View {
    /// <summary>
    /// Lógica de interacción para ConfiguratorView.xaml
    /// </summary>
    public partial class ConfiguratorView : Window {
        public ConfiguratorView() {
            InitializeComponent();
            MaxHeight = SystemParameters.MaximizedPrimaryScreenHeight;
        }

        /// <summary>
        /// DataContext must already be a ConfiguratorViewModel when the window loads, or the cast
        /// gives null and the subscription throws.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e) {
            (DataContext as ConfiguratorViewModel)!.CloseWindow += () => {
                Close();
            };
        }

        private void btnCloseApplication_Click(object sender, RoutedEventArgs e) {
            Close();
        }
    }
}
