/*
 * Drives the window that registers an advance payment: the user enters Amount and Concept, adds
 * payment instruments through search dialogs and may pick an operation type and a bank account.
 * Initialize must be awaited first, since it stores the beneficiary code and reads the settings
 * that decide whether an operation type is required and whether the bank account is chosen by the
 * user, fixed by configuration or absent. The complete command stays disabled until the
 * instruments add up to the amount and the required fields are set; running it checks references,
 * builds a CxCPayDto, sends it with CodCta to RegisterAdvancePay and raises CloseWindow on
 * success.
 */
using Autofac;
using Cuentas_por_pagar.NavigationService;
using Cuentas_por_pagar.ViewModel.Search;
using Entities.APPDtos.CXC;
using Entities.SAINTEntities;
using Services.CXPConfiguratorService;
using Services.SAACXPService;
using Services.SACONFService;
using Services.SAESTAService;
using Services.SAOPERService;
using Services.SBCTASService;
using Services.SSUSRSService;
using System.Collections.ObjectModel;
using System.Windows.Forms;
using System.Windows.Input;

namespace Cuentas_por_pagar.ViewModel
{
    /// <summary>
    /// Registro de un anticipo al proveedor: el monto se cubre con los instrumentos de pago
    /// </summary>
    public class CompleteAdvancePayViewModel : ViewModelBase
    {
        #region Variables
        /// <summary>
        /// Beneficiary code sent as CodBene; null until Initialize assigns it.
        /// </summary>
        private string _codProv;
        private decimal _amount;
        private string _concept;
        private decimal _actualExchangeRate;
        private OperationPaymentInstrumentDto? _selectedPaymentInstrument;
        private SAOPEREntity? _operationType;
        private string? _codOper;
        /// <summary>
        /// Loaded in Initialize from GetOperationTypeAreRequieredValue; when false, a missing
        /// OperationType does not block completion.
        /// </summary>
        private bool _operationTypeAreRequired;
        /// <summary>
        /// True only when the configuration has both RegisterInBank and TakeAccountInTransaction;
        /// then a BankAccount must be picked before completing.
        /// </summary>
        private bool _canSelectBankAccount;
        /// <summary>
        /// Account code handed to RegisterAdvancePay: null when bank registration is off, the
        /// configured code when it is fixed, or the picked or typed code when the user chooses.
        /// </summary>
        private string? _codCta;
        private SBCTASEntity? _bankAccount;
        /// <summary>
        /// Blocks a second submission while the async registration runs;
        /// ExecuteCompleteOperationCommand clears it on entry and sets it back after the reference
        /// check fails or after the registration call returns.
        /// </summary>
        private bool _canPressCompleteButton = true;

        private readonly ILifetimeScope _scope;
        private readonly INavigationService _navigationService;
        private readonly ISAACXPService _saacxpService;
        private readonly ISACONFService _saconfService;
        private readonly ISAESTAService _saestaService;
        private readonly ISSUSRSService _ssusrsService;
        private readonly ISAOPERService _saoperService;
        private readonly ISBCTASService _sbctasService;
        private readonly ICXPConfiguratorService _cxpConfiguratorService;
        #endregion

        #region Properties
        public decimal Amount
        {
            get { return _amount; }
            set
            {
                _amount = value;
                OnPropertyChanged(nameof(Amount));
            }
        }
        public string Concept
        {
            get { return _concept; }
            set
            {
                _concept = value;
                OnPropertyChanged(nameof(Concept));
            }
        }
        public decimal ActualExchangeRate
        {
            get { return _actualExchangeRate; }
            set
            {
                _actualExchangeRate = value;
                OnPropertyChanged(nameof(ActualExchangeRate));
            }
        }
        public ObservableCollection<OperationPaymentInstrumentDto> PaymentInstruments { get; } = [];
        public OperationPaymentInstrumentDto? SelectedPaymentInstrument
        {
            get { return _selectedPaymentInstrument; }
            set
            {
                _selectedPaymentInstrument = value;
                OnPropertyChanged(nameof(SelectedPaymentInstrument));
            }
        }
        public SAOPEREntity? OperationType
        {
            get { return _operationType; }
            set
            {
                _operationType = value;
                OnPropertyChanged(nameof(OperationType));
            }
        }
        public string? CodOper
        {
            get { return _codOper; }
            set
            {
                _codOper = value;
                OnPropertyChanged(nameof(CodOper));
            }
        }
        public bool OperationTypeAreRequired
        {
            get { return _operationTypeAreRequired; }
            set
            {
                _operationTypeAreRequired = value;
                OnPropertyChanged(nameof(OperationTypeAreRequired));
            }
        }
        public bool CanSelectBankAccount
        {
            get { return _canSelectBankAccount; }
            set
            {
                _canSelectBankAccount = value;
                OnPropertyChanged(nameof(CanSelectBankAccount));
            }
        }
        public string? CodCta
        {
            get { return _codCta; }
            set
            {
                _codCta = value;
                OnPropertyChanged(nameof(CodCta));
            }
        }
        public SBCTASEntity? BankAccount
        {
            get { return _bankAccount; }
            set
            {
                _bankAccount = value;
                OnPropertyChanged(nameof(BankAccount));
            }
        }
        /// <summary>
        /// Recomputed on every read and has no notification of its own;
        /// CanExecuteCompleteOperationCommand raises the change. Instruments of 60 and 40 give 100.
        /// </summary>
        public decimal TotalPaymentInstrumentsAmount { get => PaymentInstruments.Sum(e => e.Amount); }
        #endregion

        #region Commands
        public ICommand SearchPaymentInstrumentCommand { get; }
        public ICommand DeletePaymentInstrumentCommand { get; }
        public ICommand SearchOperationTypeCommand { get; }
        public ICommand SearchAccountCommand { get; }
        public ICommand CompleteOperationCommand { get; }

        public event Action? CloseWindow;
        #endregion

        public CompleteAdvancePayViewModel(ILifetimeScope scope, INavigationService navigationService, ISAACXPService saacxpService, ISACONFService saconfService, ISAESTAService saestaService, ISSUSRSService ssusrsService, ISAOPERService saoperService, ISBCTASService sbctasService, ICXPConfiguratorService cxpConfiguratorService)
        {
            _scope = scope;
            _navigationService = navigationService;
            _saacxpService = saacxpService;
            _saconfService = saconfService;
            _saestaService = saestaService;
            _ssusrsService = ssusrsService;
            _saoperService = saoperService;
            _sbctasService = sbctasService;
            _cxpConfiguratorService = cxpConfiguratorService;

            // Adding is allowed only while Amount exceeds the instruments' total, so a new
            // instrument always starts with a positive remainder: with Amount 100 and 60 already
            // covered, the next one is prefilled with 40.
            SearchPaymentInstrumentCommand = new ViewModelCommand(ExecuteSearchPaymentInstrumentCommand, obj => Amount > TotalPaymentInstrumentsAmount);
            // Removing an instrument lowers the total, which re-enables searching and keeps
            // completion disabled until the sum matches again.
            DeletePaymentInstrumentCommand = new ViewModelCommand(obj => PaymentInstruments.Remove(SelectedPaymentInstrument!), obj => SelectedPaymentInstrument != null);
            SearchOperationTypeCommand = new ViewModelCommand(ExecuteSearchOperationTypeCommand);
            SearchAccountCommand = new ViewModelCommand(ExecuteSearchAccountCommand);
            CompleteOperationCommand = new ViewModelCommand(ExecuteCompleteOperationCommand, CanExecuteCompleteOperationCommand);
        }

        /// <summary>
        /// Three cases when the configuration loads: no configuration or RegisterInBank off clears
        /// CodCta and disables account selection; TakeAccountInTransaction enables selection and
        /// leaves CodCta to the user; otherwise the configured CodCta is used and selection stays
        /// disabled.
        /// </summary>
        public async Task Initialize(string codProv)
        {
            _codProv = codProv;

            OperationTypeAreRequired = await _saconfService.GetOperationTypeAreRequieredValue();

            var (cxpConfigurator, success, message) = await _cxpConfiguratorService.GetCurrentConfiguration();
            if (success)
            {
                if (cxpConfigurator == null || !cxpConfigurator.RegisterInBank)
                {
                    CodCta = null;
                    CanSelectBankAccount = false;
                }
                else if (cxpConfigurator.TakeAccountInTransaction)
                {
                    CanSelectBankAccount = true;
                }
                else
                {
                    CodCta = cxpConfigurator.CodCta;
                }
            }
            else
            {
                // After a failed load, CanSelectBankAccount keeps false and CodCta stays unset, so
                // completion does not wait for an account.
                MessageBox.Show("Error al cargar la configuración: " + message, "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Raising TotalPaymentInstrumentsAmount here, each time the command is requeried, keeps
        /// the displayed total current as instruments are added, removed or edited.
        /// </summary>
        private bool CanExecuteCompleteOperationCommand(object obj)
        {
            OnPropertyChanged(nameof(TotalPaymentInstrumentsAmount));

            // Both sides are rounded to two decimals, so 99.999 against 100 passes (both become
            // 100.00) while 99.99 against 100 fails. An account is demanded only when the user
            // must choose one, and an operation type only when the configuration requires it.
            return Amount > decimal.Zero
                && Math.Round(TotalPaymentInstrumentsAmount, 2) == Math.Round(Amount, 2)
                && !string.IsNullOrEmpty(Concept)
                && _canPressCompleteButton
                && (BankAccount != null || !CanSelectBankAccount)
                && (OperationType != null || !OperationTypeAreRequired);
        }

        /// <summary>
        /// async void, so the command returns at the first await; _canPressCompleteButton keeps the
        /// button disabled meanwhile.
        /// </summary>
        private async void ExecuteCompleteOperationCommand(object obj)
        {
            _canPressCompleteButton = false;

            // Only instruments with TipoIns 3 and a positive RefereLenght (copied from the
            // catalogue's Minimo) are checked; a null Refere counts as empty, so with RefereLenght
            // 6 a four-character reference stops the operation.
            OperationPaymentInstrumentDto? paymentInstrumentWhitoutRef = PaymentInstruments
                .FirstOrDefault(e => e.RefereLenght > 0 && (e.Refere ?? "").Length < e.RefereLenght && e.TipoIns == 3);

            if (paymentInstrumentWhitoutRef != null)
            {
                MessageBox.Show($"El instrumento de pago {paymentInstrumentWhitoutRef.Descrip} requiere una referencia de {paymentInstrumentWhitoutRef.RefereLenght} caracteres.", "Referencia requerida", MessageBoxButtons.OK, MessageBoxIcon.Information);
                _canPressCompleteButton = true;
                return;
            }

            // CodOper comes from the looked-up OperationType, not from the typed CodOper text;
            // PaymentInstruments passes this view model's own collection, and FechaE is the local
            // current time.
            CxCPayDto advanceData = new CxCPayDto
            {
                CodBene = _codProv,
                CodEsta = _saestaService.GetCurrentCodEsta(),
                CodOper = OperationType?.CodOper,
                CodUsua = _ssusrsService.GetCurrentUser().CodUsua,
                Document = Concept,
                ExchangeRate = ActualExchangeRate,
                FechaE = DateTime.Now,
                PaymentInstruments = PaymentInstruments
            };

            // CodCta travels apart from the DTO and may be null when no bank registration applies.
            var (_, success, message) = await _saacxpService.RegisterAdvancePay(advanceData, CodCta);

            if (success)
            {
                MessageBox.Show("Anticipo registrado!", "Operación completada", MessageBoxButtons.OK, MessageBoxIcon.Information);
                // Only success closes the window; on failure the entered data stays so the user
                // can correct it and retry.
                CloseWindow?.Invoke();
            }
            else
            {
                MessageBox.Show("Error al registrar el anticipo " + message, "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            _canPressCompleteButton = true;
        }

        /// <summary>
        /// A new search view model is resolved from the scope on each call; if its Initialize
        /// fails, no dialog is shown. OperationComplete is read once NavigateToDialog returns.
        /// </summary>
        private async void ExecuteSearchPaymentInstrumentCommand(object obj)
        {
            PaymentInstrumentSearchViewModel viewModel = _scope.ResolveNamed<PaymentInstrumentSearchViewModel>("PaymentInstrumentSearchViewModel");
            if (await viewModel.Initialize(null))
            {
                _navigationService.NavigateToDialog("PaymentInstrumentSearchView", viewModel);

                if (viewModel.OperationComplete)
                {
                    SATARJEntity selectedPaymentInstrument = viewModel.SelectedPaymentInstrument;
                    // Initializer order matters: ExchangeRate and MaxReferentialAmount are
                    // assigned before Amount because the Amount setter caps at their product,
                    // which would still be 0 if Amount came first. A catalogue Monto above 1 is
                    // used as the rate, otherwise ActualExchangeRate; with a rate of 36.5 the cap
                    // is 365,000,000.
                    var paymentInstrumentToAdd = new OperationPaymentInstrumentDto
                    {
                        CodTarj = selectedPaymentInstrument.CodTarj,
                        TipoIns = selectedPaymentInstrument.TipoIns,
                        Descrip = selectedPaymentInstrument.Descrip,
                        RefereLenght = selectedPaymentInstrument.Minimo,
                        Clase = selectedPaymentInstrument.Clase,
                        OriginalExchangeRate = selectedPaymentInstrument.Monto,
                        ExchangeRate = selectedPaymentInstrument.Monto > decimal.One ? selectedPaymentInstrument.Monto : ActualExchangeRate,
                        MaxReferentialAmount = 10000000,
                        Amount = Amount - TotalPaymentInstrumentsAmount,
                    };
                    PaymentInstruments.Add(paymentInstrumentToAdd);
                    // Selecting the new line enables DeletePaymentInstrumentCommand for it.
                    SelectedPaymentInstrument = paymentInstrumentToAdd;
                }
            }
        }

        /// <summary>
        /// Passes the same 10 and 1 arguments that SearchOperationTypeByCodOper gives GetByCodOper.
        /// </summary>
        private async void ExecuteSearchOperationTypeCommand(object obj)
        {
            OperationTypeSearchViewModel viewModel = _scope.ResolveNamed<OperationTypeSearchViewModel>("OperationTypeSearchViewModel");
            if (await viewModel.Initialize(10, 1))
            {
                _navigationService.NavigateToDialog("OperationTypeSearchView", viewModel);

                if (viewModel.OperationComplete)
                {
                    // CodOper is set along with OperationType so the typed code and the chosen
                    // entity agree.
                    CodOper = viewModel.SelectedOperationType.CodOper;
                    OperationType = viewModel.SelectedOperationType;
                }
            }
        }

        private async void ExecuteSearchAccountCommand(object obj)
        {
            BankAccountSearchViewModel viewModel = _scope.ResolveNamed<BankAccountSearchViewModel>("BankAccountSearchViewModel");
            if (await viewModel.Initialize(0))
            {
                _navigationService.NavigateToDialog("BankAccountSearchView", viewModel);

                if (viewModel.OperationComplete)
                {
                    // BankAccount and CodCta are set together so the typed code matches the chosen
                    // account.
                    BankAccount = viewModel.SelectedBankAccount;
                    CodCta = viewModel.SelectedBankAccount.CodCta;
                }
            }
        }

        /// <summary>
        /// Resolves the typed CodOper: empty text clears OperationType; a successful lookup with no
        /// match clears both, so an unknown code such as ABC is erased; a failed lookup shows an
        /// error and leaves OperationType as it was.
        /// </summary>
        public async Task SearchOperationTypeByCodOper()
        {
            if (string.IsNullOrEmpty(CodOper))
            {
                OperationType = null;
                return;
            }

            var (operationType, success, message) = await _saoperService.GetByCodOper(10, 1, CodOper);
            if (success)
            {
                OperationType = operationType;
                CodOper = operationType == null ? string.Empty : CodOper;
            }
            else
            {
                MessageBox.Show("Error al cargar el tipo de operación: " + message);
            }
        }

        /// <summary>
        /// Same pattern for CodCta with skip 0: empty text clears BankAccount, an unknown code
        /// blanks CodCta and leaves BankAccount null, and a failed lookup keeps the previous
        /// BankAccount.
        /// </summary>
        public async Task SearchBankAccountByCodCta()
        {
            if (string.IsNullOrEmpty(CodCta))
            {
                BankAccount = null;
                return;
            }

            var (bankAccount, success, message) = await _sbctasService.SearchBankAccountByCodCta(CodCta, 0);
            if (success)
            {
                BankAccount = bankAccount;
                CodCta = bankAccount == null ? string.Empty : CodCta;
            }
            else
            {
                MessageBox.Show("Error al cargar la cuenta bancaria: " + message);
            }
        }
    }
}
