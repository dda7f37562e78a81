/*
 * Backs a login screen by binding a user name and secure password and enabling the login command
 * only while both are filled. On execution, it asks the user service to verify a NetworkCredential
 * and gets back a numeric result code plus a message. Code 0 signs the user in, sets the thread
 * principal, updates the system current month through the configuration service and opens the main
 * menu maximized. Codes 1 and 2 raise the wrong-user-name and wrong-password flags, and code 3
 * shows the returned message in an error dialog.
 */
using Cuentas_por_pagar.NavigationService;
using Services;
using Services.SACONFService;
using Services.SSUSRSService;
using System;
using System.Net;
using System.Security;
using System.Security.Principal;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Input;

namespace Cuentas_por_pagar.ViewModel
{
    public class LoginViewModel : ViewModelBase
    {

        #region Commands Definition

        public ICommand LoginCommand { get; }

        #endregion

        #region Properties Definition

        /// <summary>
        /// Holds null until the view assigns a value, so CanExecuteLoginCommand checks for null
        /// before reading it.
        /// </summary>
        private string _username = default!;
        public string Username
        {
            get { return _username; }
            set { _username = value; OnPropertyChanged(nameof(Username)); }
        }

        private SecureString _password = default!;
        public SecureString Password
        {
            get { return _password; }
            set { _password = value; OnPropertyChanged(nameof(Password)); }
        }

        private bool _wrongUsername;   
        public bool WrongUsername
        {
            get { return _wrongUsername; }
            set { _wrongUsername = value; OnPropertyChanged(nameof(WrongUsername)); }
        }

        private bool _wrongPassword;
        public bool WrongPassword
        {
            get { return _wrongPassword; }
            set { _wrongPassword = value; OnPropertyChanged(nameof(WrongPassword)); }
        }

        #endregion

        #region Services

        private readonly ISSUSRSService _userService;
        private readonly INavigationService _navigationService;
        private readonly ISACONFService _saintConfiguratorService;

        #endregion

        public LoginViewModel(ISSUSRSService userService, INavigationService navigationService, ISACONFService saintConfiguratorService)
        {
            _userService = userService;
            _navigationService = navigationService;
            _saintConfiguratorService = saintConfiguratorService;

            WrongPassword = false;
            WrongUsername = false;

            //Commands
            LoginCommand = new ViewModelCommand(ExecuteLoginCommand, CanExecuteLoginCommand);
        }

        private void HandledError(string error)
        {
            MessageBox.Show(error, "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        #region Commands Methods
        /// <summary>
        /// Returns false for a null, empty or whitespace-only user name, or for a null or
        /// zero-length password; for example, "  " with any password keeps login disabled.
        /// </summary>
        private bool CanExecuteLoginCommand(object? obj)
        {
            if (string.IsNullOrWhiteSpace(Username) || Password == null || Password.Length == 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// As async void, the command returns to its caller at the first await without waiting for
        /// verification.
        /// </summary>
        private async void ExecuteLoginCommand(object? obj)
        {

            var (type, msg) = await _userService.VerificationLogin(new NetworkCredential(Username, Password));
            // Both flags are cleared after each verification so only the latest attempt shows; a
            // code outside 0 to 3 leaves both false and shows nothing.
            WrongUsername = false;
            WrongPassword = false;
            if (type == 0)
            {
                _userService.SetCurrentUser(Username);

                // The principal carries the user name with no roles.
                Thread.CurrentPrincipal = new GenericPrincipal(new GenericIdentity(Username), null);

                // Awaited before navigation so the month is set before the main menu opens.
                await _saintConfiguratorService.SetSystemCurrentMonth();

                _userService.SetCurrentUser(Username);

                _navigationService.NavigateToNewWindow("MainMenuView", null, showMaximized: true);
            }
            else if (type == 1)
            {
                WrongUsername = true;
            }
            else if (type == 2)
            {
                WrongPassword = true;
            } 
            else if (type == 3)
            {
                HandledError(msg);
            }
        }
        #endregion
    }
}
