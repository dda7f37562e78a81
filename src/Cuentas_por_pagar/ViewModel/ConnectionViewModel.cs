/*
 * Collects SQL Server connection details, tests them, and saves the resulting connection string
 * before relaunching the application. Every change to server, database, user or password rebuilds
 * ConnectionString through SqlConnectionStringBuilder, so the string that is tested and saved
 * always reflects the current fields. The test command is enabled only when all four fields are
 * filled. A successful test locks editing and enables saving, while a failed one re-enables
 * editing and shows the failure message. Saving writes the string through the database service,
 * starts a new copy of the current executable and shuts this one down.
 */
using Microsoft.Data.SqlClient;
using Services.DatabaseService;
using Services;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;

namespace Cuentas_por_pagar.ViewModel
{
    public class ConnectionViewModel : ViewModelBase
    {
        // FIELDS
        
        #region PRIVATE FIELDS
        
        private string _serverName;
        private string _database;
        private string _username;
        private string _password;
        private string _connectionString;
        /// <summary>
        /// Starts true so the fields are editable before any test; only a successful test sets it
        /// to false.
        /// </summary>
        private bool _editEnable = true;
        /// <summary>
        /// Gates the save command; it becomes true only after a successful test and is reset by a
        /// failed one.
        /// </summary>
        private bool _succesConnect;
        private bool _showFailConnectionMessage;

        private IDatabaseService _databaseService;
        
        #endregion

        // PROPERTIES
        
        #region PUBLIC PROPERTIES
        
        public string ServerName
        {
            get => _serverName;
            // Each of the four credential setters calls BuildConnectionString after notifying,
            // which keeps ConnectionString in step with the inputs.
            set { _serverName = value; OnPropertyChanged(nameof(ServerName)); BuildConnectionString(); }
        }

        public string Database
        {
            get => _database;
            set { _database = value; OnPropertyChanged(nameof(Database)); BuildConnectionString(); }
        }

        public string Username
        {
            get => _username;
            set { _username = value; OnPropertyChanged(nameof(Username)); BuildConnectionString(); }
        }       

        public string Password
        {
            get => _password;
            set { _password = value; OnPropertyChanged(nameof(Password)); BuildConnectionString(); }
        }
        public string ConnectionString
        {
            get => _connectionString;
            set { _connectionString = value; OnPropertyChanged(nameof(ConnectionString)); }
        }

        public bool EditEnable
        {
            get => _editEnable;
            set { _editEnable = value; OnPropertyChanged(nameof(EditEnable)); }
        }

        public bool SuccesConnect
        {
            get => _succesConnect;
            set { _succesConnect = value; OnPropertyChanged(nameof(SuccesConnect)); }
        }

        public bool ShowFailConnectionMessage
        {
            get => _showFailConnectionMessage;
            set { _showFailConnectionMessage = value; OnPropertyChanged(nameof(ShowFailConnectionMessage)); }
        }

        #endregion
        
        // COMMANDS
        
        #region PUBLIC COMMANDS
        
        public ICommand TestConnectionCommand { get; }
        public ICommand SaveConnectionCommand { get; }

        #endregion

        // CONSTRUCTOR

        #region CONSTRUCTOR

        public ConnectionViewModel(IDatabaseService databaseService)
        {
            _databaseService = databaseService;

            SuccesConnect = false;
            ShowFailConnectionMessage = false;

            TestConnectionCommand = new ViewModelCommand(ExecuteTestConnectionCommand, CanExecuteTestConnectionCommand);
            SaveConnectionCommand = new ViewModelCommand(ExecuteSaveConnectionCommand, CanExecuteSaveConnectionCommand);
        }

        #endregion
        
        // AUXILIARY METHODS
        
        #region PRIVATE METHODS

        private bool CanExecuteSaveConnectionCommand(object obj)
        {
            return SuccesConnect;
        }

        private bool CanExecuteTestConnectionCommand(object obj)
        {
            // Password is checked only for null or zero length, so a password made of spaces
            // passes. The other three fields must contain non-whitespace text.
            if(string.IsNullOrWhiteSpace(ServerName) ||
                Password == null || Password.Length == 0 ||
                string.IsNullOrWhiteSpace(Database) ||
                string.IsNullOrWhiteSpace(Username))
            {
                return false;
            }

            return true;
        }

        private void ExecuteSaveConnectionCommand(object obj)
        {
            // Saving comes before the relaunch and shutdown, so the string is written before this
            // process exits.
            _databaseService.SaveDatabaseConnection(ConnectionString);

            // Launches a new process from the running executable's path, then shuts down the
            // current WPF application.
            Process.Start(Process.GetCurrentProcess().MainModule.FileName);
            // Cerrar la aplicación actual
            Application.Current.Shutdown();
        }

        private async void ExecuteTestConnectionCommand(object obj)
        {
            // Hides any earlier failure message while the new test runs.
            ShowFailConnectionMessage = false;

            if(await _databaseService.TestDataBaseConnectionStringAsync(ConnectionString))
            {
                // A passing test turns editing off and saving on together, so the tested string is
                // the one that gets saved.
                EditEnable = false;
                SuccesConnect = true;
            }
            else
            {
                EditEnable = true;
                SuccesConnect = false;
                ShowFailConnectionMessage = true;
            }
        }
        

        private void BuildConnectionString()
        {
            // Null fields become empty strings because the builder's setters throw
            // ArgumentNullException on null. PersistSecurityInfo keeps the password in the
            // produced string, and TrustServerCertificate accepts the server certificate without
            // chain validation.
            ConnectionString = new SqlConnectionStringBuilder
            {
                DataSource = ServerName ?? string.Empty,
                InitialCatalog = Database ?? string.Empty,
                PersistSecurityInfo = true,
                UserID = Username ?? string.Empty,
                TrustServerCertificate = true,
                Password = Password ?? string.Empty
            }.ConnectionString;

        }
        #endregion
    }
}
