/*
 * Lets the user view and edit the payables settings: whether payments are registered in a bank,
 * which bank account to use, and whether that account is taken in transactions. The constructor
 * starts an asynchronous load from the configurator service, then looks up the stored account code
 * through the bank-account service so that Account holds a full entity. The account search opens a
 * bank-account dialog and copies its selection back. Saving builds a configurator entity from the
 * current properties and raises CloseWindow on success. A report-builder dialog can also be opened
 * from the same screen.
 */
using Autofac;
using Cuentas_por_pagar.View;
using Cuentas_por_pagar.View.Search;
using Cuentas_por_pagar.ViewModel.Search;
using Entities.APPEntities;
using Services;
using System;
using System.Windows.Forms;
using System.Windows.Input;
using Cuentas_por_pagar.NavigationService;
using Entities.SAINTEntities;
using Services.CXPConfiguratorService;
using Services.DatabaseService;
using Services.SAESTAService;
using Services.SBCTASService;

namespace Cuentas_por_pagar.ViewModel
{
    public class ConfiguratorViewModel : ViewModelBase
    {
        // FIELDS

        #region PRIVATE FIELDS

        private bool _registerInBank;
        /// <summary>
        /// Holds the account code as shown on screen; saving reads Account rather than this field,
        /// so a code reaches storage only through the selected entity.
        /// </summary>
        private string _codAccount;
        private SBCTASEntity _account;
        private bool _takeAccountInTransaction;

        private readonly ICXPConfiguratorService _configuratorService;
        private readonly ISBCTASService _sbctasService;

        /// <summary>
        /// Resolves the bank-account search and report-builder view models by name when their
        /// commands run.
        /// </summary>
        private readonly ILifetimeScope _scope;
        private readonly INavigationService _navigationService;

        #endregion
        
        // PROPERTIES

        #region PUBLIC PROPERTIES

        public bool RegisterInBank
        {
            get => _registerInBank;
            set { _registerInBank = value; OnPropertyChanged(nameof(RegisterInBank)); }
        }

        public string CodAccount
        {
            get => _codAccount;
            set { _codAccount = value; OnPropertyChanged(nameof(CodAccount)); }
        }

        public SBCTASEntity Account
        {
            get => _account;
            set { _account = value; OnPropertyChanged(nameof(Account)); }
        }

        public bool TakeAccountInTransaction
        {
            get => _takeAccountInTransaction;
            set { _takeAccountInTransaction = value; OnPropertyChanged(nameof(TakeAccountInTransaction)); }
        }

        #endregion
        
        // COMMANDS

        #region PUBLIC COMMANDS

        public ICommand SearchAccountCommand { get; }
        public ICommand SaveConfigurationCommand { get; }
        public ICommand OpenReportBuilderCommand { get; }

        #endregion

        // CONSTRUCTOR

        #region CONSTRUCTOR

        public ConfiguratorViewModel(
            ICXPConfiguratorService configuratorService,
            ISBCTASService sbctasService,
            ILifetimeScope scope,
            INavigationService navigationService)
        {
            _configuratorService = configuratorService;
            _sbctasService = sbctasService;
            _scope = scope;
            _navigationService = navigationService;

            SearchAccountCommand = new ViewModelCommand(ExecuteSearchAccountCommand);
            SaveConfigurationCommand = new ViewModelCommand(ExecuteSaveConfigurationCommand, CanExecuteSaveConfigurationCommand);
            OpenReportBuilderCommand = new ViewModelCommand(ExecuteOpenReportBuilderCommand);
            
            // LoadConfiguration is async void and runs without being awaited, so the properties
            // fill in after the constructor has returned. Load errors appear as message boxes
            // rather than as exceptions to the caller.
            LoadConfiguration();
        }

        #endregion
        
        // AUXILIARY METHODS

        #region PRIVATE METHODS

        
        private bool CanExecuteSaveConfigurationCommand(object obj)
        {
            // Saving is blocked only when bank registration is on and no account has been chosen;
            // with RegisterInBank off, a missing account is accepted and saved as an empty code.
            if(RegisterInBank && Account == null)
                return false;
            return true;
        }
        
        private async void ExecuteOpenReportBuilderCommand(object obj)
        {
            ReportsConfiguratorViewModel reportsConfiguratorViewModel = _scope.ResolveNamed<ReportsConfiguratorViewModel>(nameof(ReportsConfiguratorViewModel));

            // The dialog is shown only when Initialize reports true; otherwise the command does
            // nothing further.
            if(await reportsConfiguratorViewModel.Initialize())
            {
                _navigationService.NavigateToDialog(nameof(ReportsConfiguratorView), reportsConfiguratorViewModel);
            }
        }

        private async void ExecuteSaveConfigurationCommand(object obj)
        {
            // Account, not CodAccount, supplies the saved code, and a null Account becomes
            // String.Empty.
            CXPConfiguratorEntity configuratorEntity = new CXPConfiguratorEntity
            {
                RegisterInBank = RegisterInBank,
                CodCta = Account == null ? String.Empty : Account.CodCta,
                TakeAccountInTransaction = TakeAccountInTransaction
            };
            
            // The service returns a success flag and a message. Only a successful save closes the
            // window, so a failed save leaves the user's edits on screen alongside the error text.
            var (result, message) = await _configuratorService.SaveConfiguration(configuratorEntity);
            if (result)
            {
                CloseWindow?.Invoke();
            }
            else
            {
                MessageBox.Show("Error al guardar la configuración: " + message,
                    "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private async void ExecuteSearchAccountCommand(object obj)
        {
            BankAccountSearchViewModel bankAccountSearchViewModel = _scope.ResolveNamed<BankAccountSearchViewModel>(nameof(BankAccountSearchViewModel));

            // The argument 0 is passed as is to the search view model, and the dialog opens only
            // if its initialization succeeds.
            if (await bankAccountSearchViewModel.Initialize(0))
            {
                _navigationService.NavigateToDialog(nameof(BankAccountSearchView), bankAccountSearchViewModel);

                // OperationComplete is read right after NavigateToDialog returns; when it is
                // false, Account and CodAccount keep their previous values.
                if (bankAccountSearchViewModel.OperationComplete)
                {
                    Account = bankAccountSearchViewModel.SelectedBankAccount;
                    CodAccount = bankAccountSearchViewModel.SelectedBankAccount.CodCta;
                }
            }
        }

        private async void LoadConfiguration()
        {
            var (currentConfiguration, result, message) = await _configuratorService.GetCurrentConfiguration();

            if (result)
            {
                // A successful call that returns no stored configuration leaves every property at
                // its default.
                if (currentConfiguration != null)
                {
                    RegisterInBank = currentConfiguration.RegisterInBank;
                    CodAccount = currentConfiguration.CodCta;
                    TakeAccountInTransaction = currentConfiguration.TakeAccountInTransaction;

                    // The account lookup runs only when a code was stored. An empty code leaves
                    // Account null, which CanExecuteSaveConfigurationCommand treats as missing if
                    // RegisterInBank is true.
                    if (!String.IsNullOrEmpty(CodAccount))
                    {
                        var (sbcta, result2, message2) = await _sbctasService.SearchBankAccountByCodCta(CodAccount, 0);
                        if (result2)
                        {
                            // Account takes whatever the service returned on success, with no null
                            // check here.
                            Account = sbcta;
                        }
                        else
                        {
                            MessageBox.Show("Error al cargar la cuenta bancaria: " + message2,
                                "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                    }
                }
            }
            else
            {
                MessageBox.Show("Error al cargar la configuración: " + message,
                    "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        #endregion
        
        // EVENTS

        #region PUBLIC EVENTS

        public event Action CloseWindow;

        #endregion
    }
}
