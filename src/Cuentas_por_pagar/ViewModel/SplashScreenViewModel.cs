/*
 * Splash-screen logic that starts testing the database connection string, as returned by the
 * database service, as soon as it is constructed.
 */
using Cuentas_por_pagar.NavigationService;
using Services.DatabaseService;
using System.Windows.Threading;

namespace Cuentas_por_pagar.ViewModel
{
    public class SplashScreenViewModel : ViewModelBase
    {
        private readonly IDatabaseService _databaseService;
        private readonly INavigationService _navigationService;

        public SplashScreenViewModel(IDatabaseService databaseService, INavigationService navigationService)
        {
            _databaseService = databaseService;
            _navigationService = navigationService;

            // Fire-and-forget: the constructor returns before the test ends, and navigation
            // happens later.
            VerifyDatabaseConnection();
        }

        /// <summary>
        /// Con la conexión guardada funcionando se pasa al inicio de sesión; si no, a configurar la conexión
        /// </summary>
        private async void VerifyDatabaseConnection()
        {
            // Yields to the dispatcher first so queued work, such as showing the splash window,
            // runs before the connection test.
            await Dispatcher.Yield();

            bool connected = await _databaseService.TestDataBaseConnectionStringAsync(_databaseService.GetConnectionString());

            _navigationService.NavigateToNewWindow(connected ? "LoginView" : "ConnectionView");
        }
    }
}
