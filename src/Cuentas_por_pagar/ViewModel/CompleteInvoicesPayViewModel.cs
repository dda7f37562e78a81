/*
 * Drives a dialog that settles a set of payable documents for the account code passed to
 * Initialize. Initialize must run first: it reads configuration to decide whether a bank account
 * is fixed, chosen by the user or not used, and it loads the next IVA and ISLR withholding
 * correlatives. The user then adds payment instruments through search dialogs, and the totals are
 * derived from the InvoicesToPay items, which also hold the shared exchange rate. The complete
 * command builds a CxCPayDto and registers it through ISAACXPService. On success it merges the
 * selected FastReport vouchers into one prepared report, shows it and raises CloseWindow.
 */
using Autofac;
using Cuentas_por_pagar.NavigationService;
using Cuentas_por_pagar.ViewModel.Search;
using Entities.APPDtos;
using Entities.APPDtos.CXC;
using Entities.APPEntities;
using Entities.SAINTEntities;
using FastReport;
using Services.CXPConfiguratorService;
using Services.DatabaseService;
using Services.ReportService;
using Services.SAACXPService;
using Services.SACONFService;
using Services.SACORRELSISService;
using Services.SAESTAService;
using Services.SAOPERService;
using Services.SBCTASService;
using Services.SSUSRSService;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;

namespace Cuentas_por_pagar.ViewModel
{
    public class CompleteInvoicesPayViewModel : ViewModelBase
    {
        #region Variables
        /// <summary>
        /// Account code received in Initialize; it is sent as CodBene on registration and used to
        /// look up advances.
        /// </summary>
        private string _codProv;
        private string _numeroD;
        private string _documentDetail;
        private DateTime _operationDate = DateTime.Now;
        private bool _applyExchangeDifference = true;
        private OperationPaymentInstrumentDto _selectedPaymentInstrument;
        private int _ivaWithholdingNumberLength;
        /// <summary>
        /// Holds only the correlative part of the IVA withholding number; the public getter
        /// prefixes the year and month digits.
        /// </summary>
        private string _ivaWithholdingNumber;
        private int _islrWithholdingNumberLength;
        private string _islrWithholdingNumber;
        private SAOPEREntity? _operationType;
        private string? _codOper;
        private bool _canSelectBankAccount;
        private string? _codCta;
        private SBCTASEntity? _bankAccount;
        /// <summary>
        /// The ten notes are read and written only through the notes dialog in
        /// ExecuteEditNotesCommand, and are copied into the payment on completion.
        /// </summary>
        private string? _note1;
        private string? _note2;
        private string? _note3;
        private string? _note4;
        private string? _note5;
        private string? _note6;
        private string? _note7;
        private string? _note8;
        private string? _note9;
        private string? _note10;
        private bool _operationTypeAreRequired;
        private bool _generateAdvancesForExcessPayments;
        private bool _printVoucher;
        private bool _printAdvancedPayment;
        private bool _printExchangeRateDifferential;

        private readonly ILifetimeScope _scope;
        private readonly ISACONFService _saconfService;
        private readonly INavigationService _navigationService;
        private readonly ISAACXPService _saacxpService;
        private readonly ISAESTAService _saestaService;
        private readonly ISSUSRSService _ssusrsService;
        private readonly ISAOPERService _saoperService;
        private readonly ISBCTASService _sbctasService;
        private readonly ISACORRELSISService _sacorrelsisService;
        private readonly ICXPConfiguratorService _cxpConfiguratorService;

        private readonly IDatabaseService _databaseService;
        private readonly IReportService _reportService;
        #endregion

        #region Properties
        public string NumeroD
        {
            get { return _numeroD; }
            set
            {
                _numeroD = value;
                OnPropertyChanged(nameof(NumeroD));
            }
        }
        public string DocumentDetail
        {
            get { return _documentDetail; }
            set
            {
                _documentDetail = value;
                OnPropertyChanged(nameof(DocumentDetail));
            }
        }
        public DateTime OperationDate
        {
            get { return _operationDate; }
            set
            {
                _operationDate = value;
                OnPropertyChanged(nameof(OperationDate));
            }
        }

        private System.Collections.ObjectModel.ObservableCollection<CxCPayDetailedDto> _invoicesToPay = new();
        public System.Collections.ObjectModel.ObservableCollection<CxCPayDetailedDto> InvoicesToPay
        {
            get { return _invoicesToPay; }
            set
            {
                _invoicesToPay = value;
                OnPropertyChanged(nameof(InvoicesToPay));
            }
        }
        /// <summary>
        /// Pushes the flag to every invoice item, then resets the shared actual rate to the rate
        /// implied by the invoice totals, so ExchangeDifference and TotalAmountToPay are recomputed
        /// together.
        /// </summary>
        public bool ApplyExchangeDifference
        {
            get { return _applyExchangeDifference; }
            set
            {
                _applyExchangeDifference = value;
                foreach (CxCPayDetailedDto item in InvoicesToPay)
                {
                    item.ApplyExchangeDifference = value;
                }
                ActualExchangeRate = ExchangeRate;
                OnPropertyChanged(nameof(ApplyExchangeDifference));
                OnPropertyChanged(nameof(TotalAmountToPay));
            }
        }
        public decimal AmountToPay { get => InvoicesToPay.Sum(e => e.AmountToPay); }
        public decimal ReferentialAmountToPay { get => InvoicesToPay.Sum(e => e.ReferentialAmountToPay); }
        public decimal WithholdingAmount { get => InvoicesToPay.Sum(e => e.WithholdingAmount); }
        public decimal ReferentialWithholdingAmount { get => InvoicesToPay.Sum(e => e.ReferentialWithholdingAmount); }
        public decimal IVAWithholdingAmount { get => InvoicesToPay.Sum(e => e.IVAWithholdingAmount); }
        public decimal ReferentialIVAWithholdingAmount { get => InvoicesToPay.Sum(e => e.ReferentialIVAWithholdingAmount); }
        public decimal Subtotal { get => InvoicesToPay.Sum(e => e.Subtotal); }
        public decimal ReferentialSubtotal { get => InvoicesToPay.Sum(e => e.ReferentialSubtotal); }
        /// <summary>
        /// Rate implied by the invoice totals, for example 3600 / 100 = 36. When the referential
        /// total is zero, it falls back to the actual rate to avoid dividing by zero.
        /// </summary>
        public decimal ExchangeRate { get => ReferentialAmountToPay != 0 ? AmountToPay / ReferentialAmountToPay : ActualExchangeRate; }
        public decimal ExchangeDifference { get => InvoicesToPay.Sum(e => e.ExchangeDifference); }
        /// <summary>
        /// No single field stores the rate. The getter reads it from the first invoice item and
        /// returns 0 when the list is empty, and the setter writes the same value into every item
        /// so that all items agree.
        /// </summary>
        public decimal ActualExchangeRate
        {
            get => InvoicesToPay.Select(e => e.ActualExchangeRate).FirstOrDefault();
            set
            {
                foreach (CxCPayDetailedDto item in InvoicesToPay)
                {
                    item.ActualExchangeRate = value;
                }
                OnPropertyChanged(nameof(ActualExchangeRate));
                OnPropertyChanged(nameof(ExchangeDifference));
                OnPropertyChanged(nameof(TotalAmountToPay));
                OnPropertyChanged(nameof(ShowPrintExchangeRateDifferentialButton));
            }
        }
        /// <summary>
        /// Reading sums the item totals. Writing derives a new actual rate from the typed total,
        /// for example 4000 / 100 referential = 40, and is ignored when the referential subtotal is
        /// zero so the division cannot fail.
        /// </summary>
        public decimal TotalAmountToPay
        {
            get => InvoicesToPay.Sum(e => e.TotalAmountToPay);
            set
            {
                if (ReferentialSubtotal == decimal.Zero)
                {
                    return;
                }
                ActualExchangeRate = value / ReferentialSubtotal;
                OnPropertyChanged(nameof(ActualExchangeRate));
            }
        }

        private System.Collections.ObjectModel.ObservableCollection<OperationPaymentInstrumentDto> _paymentInstruments = new();
        public System.Collections.ObjectModel.ObservableCollection<OperationPaymentInstrumentDto> PaymentInstruments
        {
            get { return _paymentInstruments; }
            set
            {
                _paymentInstruments = value;
                OnPropertyChanged(nameof(PaymentInstruments));
            }
        }
        public OperationPaymentInstrumentDto? SelectedPaymentInstrument
        {
            get { return _selectedPaymentInstrument; }
            set
            {
                _selectedPaymentInstrument = value;
                OnPropertyChanged(nameof(SelectedPaymentInstrument));
            }
        }
        /// <summary>
        /// Starts at -1, meaning no row is selected in the instrument list.
        /// </summary>
        private int _selectedPaymentInstrumentIndex = -1;
        public int SelectedPaymentInstrumentIndex
        {
            get { return _selectedPaymentInstrumentIndex; }
            set
            {
                _selectedPaymentInstrumentIndex = value;
                OnPropertyChanged(nameof(SelectedPaymentInstrumentIndex));
            }
        }
        /// <summary>
        /// Computed sums have no setter of their own, so the view is told to reread them from
        /// CanExecuteCompleteOperationCommand.
        /// </summary>
        public decimal TotalPaymentInstrumentsAmount { get => PaymentInstruments.Sum(e => e.Amount); }
        public decimal TotalPaymentInstrumentsReferentialAmount { get => PaymentInstruments.Sum(e => e.ReferentialAmount); }

        public bool ShowIVAWithholdingComponents { get => IVAWithholdingAmount > decimal.Zero; }
        /// <summary>
        /// The getter returns year digits, month digits, then the stored correlative. The setter
        /// pads the typed value with leading zeros to the configured length and stores it only if
        /// the service reports it as unused. A taken number keeps the previous value and shows a
        /// warning. When no IVA is withheld, the correlative is cleared.
        /// </summary>
        public string IVAWithholdingNumber
        {
            get {
                return IVAWithholdingDate.ToString("yyyy") + IVAWithholdingDate.ToString("MM") + _ivaWithholdingNumber;
            }
            set
            {
                if (ShowIVAWithholdingComponents)
                {
                    value = value.PadLeft(_ivaWithholdingNumberLength, '0');
                    if (_saacxpService.VerifyAvailabilityOfTheIVAWithholdingNumber(value))
                    {
                        _ivaWithholdingNumber = value;
                    }
                    else
                    {
                        System.Windows.Forms.MessageBox.Show("El número de retención de IVA ya existe, por favor ingrese otro.", "Número existente", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                }
                else
                {
                    _ivaWithholdingNumber = string.Empty;
                }
                OnPropertyChanged(nameof(IVAWithholdingNumber));
            }
        }
        private DateTime _ivaWithholdingDate = DateTime.Now;
        public DateTime IVAWithholdingDate
        {
            get { return _ivaWithholdingDate; }
            // Also raises IVAWithholdingNumber, because that getter's year and month prefix is
            // taken from this date.
            set
            {
                _ivaWithholdingDate = value;
                OnPropertyChanged(nameof(IVAWithholdingDate));
                OnPropertyChanged(nameof(IVAWithholdingNumber));
            }
        }
        public bool ShowISLRWithholdingComponents { get => WithholdingAmount > decimal.Zero; }
        /// <summary>
        /// Works like IVAWithholdingNumber but has no date prefix. It is padded to the ISLR length,
        /// checked for availability, and cleared when there is no ISLR withholding amount.
        /// </summary>
        public string ISLRWithholdingNumber
        {
            get { return _islrWithholdingNumber; }
            set
            {
                if (ShowISLRWithholdingComponents)
                {
                    value = value.PadLeft(_islrWithholdingNumberLength, '0');
                    if (_saacxpService.VerifyAvailabilityOfTheISLRWithholdingNumber(value))
                    {
                        _islrWithholdingNumber = value;
                    }
                    else
                    {
                        System.Windows.Forms.MessageBox.Show("El número de retención de ISLR ya existe, por favor ingrese otro.", "Número existente", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                }
                else
                {
                    _islrWithholdingNumber = string.Empty;
                }
                OnPropertyChanged(nameof(ISLRWithholdingNumber));
            }
        }
        private DateTime _islrWithholdingDate = DateTime.Now;
        public DateTime ISLRWithholdingDate
        {
            get { return _islrWithholdingDate; }
            set
            {
                _islrWithholdingDate = value;
                OnPropertyChanged(nameof(ISLRWithholdingDate));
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
        public bool OperationTypeAreRequired
        {
            get { return _operationTypeAreRequired; }
            set
            {
                _operationTypeAreRequired = value;
                OnPropertyChanged(nameof(OperationTypeAreRequired));
            }
        }
        /// <summary>
        /// Set to false while a completion is in progress, so CanExecuteCompleteOperationCommand
        /// refuses a second press during the awaits.
        /// </summary>
        private bool _canPressCompleteButton = true;
        /// <summary>
        /// Shows the surplus of instruments over the amount due in both currencies. For example,
        /// instruments of 4100 against a total of 4000 give 100.00 Bs.; the referential surplus is
        /// measured against ReferentialSubtotal.
        /// </summary>
        public string ButtonToGenerateAdvancesForExcessPaymentsText
        {
            get
            {
                decimal AmountOfChange = PaymentInstruments.Sum(e => e.Amount) - TotalAmountToPay;
                decimal ReferentialAmountOfChange = PaymentInstruments.Sum(e => e.ReferentialAmount) - ReferentialSubtotal;
                return $"Generar anticipo por excedente de pago: {AmountOfChange.ToString("#,#0.00")} Bs. ({ReferentialAmountOfChange.ToString("#,#0.00")}$)";
            }
        }
        /// <summary>
        /// Both sides are rounded to two decimals, so sub-cent noise such as 4000.004 against
        /// 4000.001 does not offer an advance.
        /// </summary>
        public bool ShowButtonToGenerateAdvancesForExcessPayments {
            get => Math.Round(PaymentInstruments.Sum(e => e.Amount), 2) > Math.Round(TotalAmountToPay, 2);
        }
        public bool GenerateAdvancesForExcessPayments
        {
            get { return _generateAdvancesForExcessPayments; }
            // Raises ShowPrintAdvancedPaymentButton because that flag depends on this value.
            set { 
                _generateAdvancesForExcessPayments = value;
                OnPropertyChanged(nameof(ShowPrintAdvancedPaymentButton));
                OnPropertyChanged(nameof(GenerateAdvancesForExcessPayments));
            }
        }
        public bool PrintVoucher
        {
            get { return _printVoucher; }
            // Raises both print-button visibility flags because each one requires PrintVoucher.
            set 
            {
                _printVoucher = value;
                OnPropertyChanged(nameof(PrintVoucher));
                OnPropertyChanged(nameof(ShowPrintAdvancedPaymentButton));
                OnPropertyChanged(nameof(ShowPrintExchangeRateDifferentialButton));
            }
        }
        public bool PrintAdvancedPayment
        {
            get { return _printAdvancedPayment; }
            set
            {
                _printAdvancedPayment = value;
                OnPropertyChanged(nameof(PrintAdvancedPayment));
            }
        }
        /// <summary>
        /// The advance voucher can be printed only when vouchers are printed, an advance was
        /// requested and there actually is a surplus.
        /// </summary>
        public bool ShowPrintAdvancedPaymentButton
        {
            get => PrintVoucher && GenerateAdvancesForExcessPayments && ShowButtonToGenerateAdvancesForExcessPayments;
        }
        public bool PrintExchangeRateDifferential
        {
            get { return _printExchangeRateDifferential; }
            set
            {
                _printExchangeRateDifferential = value;
                OnPropertyChanged(nameof(PrintExchangeRateDifferential));
            }
        }
        /// <summary>
        /// Offers the differential voucher only when vouchers are printed and the invoices carry a
        /// nonzero exchange difference.
        /// </summary>
        public bool ShowPrintExchangeRateDifferentialButton
        {
            get => PrintVoucher && ExchangeDifference != decimal.Zero;
        }
        public bool CanModifyTotalAmount
        {
            get => Subtotal > decimal.Zero;
        }
        #endregion

        #region Commands
        public ICommand SearchAccountCommand { get; }
        public ICommand SearchOperationTypeCommand { get; }
        public ICommand SearchPaymentInstrumentsCommand { get; }
        public ICommand RemovePaymentInstrumentsCommand { get; }
        public ICommand CompleteOperationCommand { get; }
        public ICommand EditNotesCommand { get; }

        public event Action? SetPaymentInstrumentsListFocus;
        public event Action? CloseWindow;
        #endregion

        /// <summary>
        /// Only wires services and commands; no data is loaded until Initialize is awaited.
        /// </summary>
        public CompleteInvoicesPayViewModel(ILifetimeScope scope, ISACONFService saconfService, INavigationService navigationService, ISAOPERService saoperService, ISAESTAService saestaService, ISSUSRSService ssusrsService, ISAACXPService saacxpService, ISBCTASService sbctasService, ICXPConfiguratorService cxpConfiguratorService, ISACORRELSISService sacorrelsisService, IDatabaseService databaseService, IReportService reportService)
        {
            _scope = scope;
            _saconfService = saconfService;
            _navigationService = navigationService;
            _saoperService = saoperService;
            _saestaService = saestaService;
            _ssusrsService = ssusrsService;
            _saacxpService = saacxpService;
            _sbctasService = sbctasService;
            _cxpConfiguratorService = cxpConfiguratorService;
            _sacorrelsisService = sacorrelsisService;

            _databaseService = databaseService;
            _reportService = reportService;

            SearchAccountCommand = new ViewModelCommand(ExecuteSearchAccountCommand);
            SearchPaymentInstrumentsCommand = new ViewModelCommand(ExecuteSearchPaymentInstrumentsCommand, CanExecuteSearchPaymentInstrumentsCommand);
            SearchOperationTypeCommand = new ViewModelCommand(ExecuteSearchOperationTypeCommand);
            RemovePaymentInstrumentsCommand = new ViewModelCommand(ExecuteRemovePaymentInstrumentsCommand, CanExecuteRemovePaymentInstrumentsCommand);
            CompleteOperationCommand = new ViewModelCommand(ExecuteCompleteOperationCommand, CanExecuteCompleteOperationCommand);
            EditNotesCommand = new ViewModelCommand(ExecuteEditNotesCommand);
        }
        /// <summary>
        /// The withholding setters store a correlative only while the matching withholding amount
        /// is above zero, so InvoicesToPay should be filled before this runs.
        /// </summary>
        public async Task Initialize(string codProv)
        {
            _codProv = codProv;

            // Decides whether CanExecuteCompleteOperationCommand demands an operation type.
            OperationTypeAreRequired = await _saconfService.GetOperationTypeAreRequieredValue();

            var (cxpConfigurator, configurationLoaded, configurationErrorMessage) = await _cxpConfiguratorService.GetCurrentConfiguration();
            // With no configuration or bank registration turned off, no account is used. If the
            // account is taken per transaction, the user must pick one. Otherwise the configured
            // account is fixed. A load failure only shows a message and leaves these settings as
            // they were.
            if (configurationLoaded)
            {
                if (cxpConfigurator == null)
                {
                    CodCta = null;
                    CanSelectBankAccount = false;
                }
                else if (!cxpConfigurator.RegisterInBank)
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
                System.Windows.Forms.MessageBox.Show("Error al cargar la configuración: " + configurationErrorMessage, "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            // The length fields are still zero when these setters run, so the correlatives are
            // stored unpadded. For IVA, the stored length is then recovered by removing the six
            // year-and-month characters from the getter's result: an 8-character correlative
            // yields 14 characters, and 14 − 6 = 8. If nothing was stored, the getter returns only
            // the prefix and the length becomes 0.
            IVAWithholdingNumber = await _sacorrelsisService.GetCurrentCorrel("PrxRetenIVA");
            _ivaWithholdingNumberLength = IVAWithholdingNumber.Length - 6;
            ISLRWithholdingNumber = await _sacorrelsisService.GetCurrentCorrel("PrxImpue");
            _islrWithholdingNumberLength = ISLRWithholdingNumber.Length;
        }
        /// <summary>
        /// Instruments can be added only while something is owed.
        /// </summary>
        private bool CanExecuteSearchPaymentInstrumentsCommand(object obj)
        {
            return TotalAmountToPay > decimal.Zero;
        }
        private bool CanExecuteRemovePaymentInstrumentsCommand(object obj)
        {
            return SelectedPaymentInstrument != null;
        }
        /// <summary>
        /// Besides deciding, this raises change notifications for the computed totals and surplus
        /// text, since they have no setters that would do it. Completion requires rounded
        /// instrument totals at least equal to the amount due, a document detail and number, a bank
        /// account when one must be chosen, no completion in progress, and an operation type when
        /// configuration requires it.
        /// </summary>
        private bool CanExecuteCompleteOperationCommand(object obj)
        {
            OnPropertyChanged(nameof(ButtonToGenerateAdvancesForExcessPaymentsText));
            OnPropertyChanged(nameof(ShowButtonToGenerateAdvancesForExcessPayments));
            OnPropertyChanged(nameof(TotalPaymentInstrumentsAmount));
            OnPropertyChanged(nameof(TotalPaymentInstrumentsReferentialAmount));

            if (
                Math.Round(TotalPaymentInstrumentsAmount, 2) >= Math.Round(TotalAmountToPay, 2)
                && !string.IsNullOrEmpty(DocumentDetail)
                && !string.IsNullOrEmpty(NumeroD)
            )
            {
                if (BankAccount != null || !CanSelectBankAccount) { 
                    if (_canPressCompleteButton)
                    {
                        if (OperationType != null || !OperationTypeAreRequired)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// OperationComplete is read after NavigateToDialog returns. The selection is copied only
        /// when the dialog reports completion, and the account code is kept in step with the chosen
        /// account.
        /// </summary>
        private async void ExecuteSearchAccountCommand(object obj)
        {
            BankAccountSearchViewModel viewModel = _scope.ResolveNamed<BankAccountSearchViewModel>("BankAccountSearchViewModel");
            if (await viewModel.Initialize(0))
            {
                _navigationService.NavigateToDialog("BankAccountSearchView", viewModel);

                if (viewModel.OperationComplete)
                {
                    BankAccount = viewModel.SelectedBankAccount;
                    CodCta = viewModel.SelectedBankAccount.CodCta;
                }
            }
        }
        /// <summary>
        /// Both the code and the entity are set so the code box and
        /// CanExecuteCompleteOperationCommand see the same choice.
        /// </summary>
        private async void ExecuteSearchOperationTypeCommand(object obj)
        {
            OperationTypeSearchViewModel viewModel = _scope.ResolveNamed<OperationTypeSearchViewModel>("OperationTypeSearchViewModel");
            if (await viewModel.Initialize(10, 1))
            {
                _navigationService.NavigateToDialog("OperationTypeSearchView", viewModel);

                if (viewModel.OperationComplete)
                {
                    CodOper = viewModel.SelectedOperationType.CodOper;
                    OperationType = viewModel.SelectedOperationType;
                }
            }
        }
        /// <summary>
        /// Copies the current notes into the dialog and copies them back only if the dialog
        /// completes, so cancelling leaves the notes unchanged.
        /// </summary>
        private void ExecuteEditNotesCommand(object obj)
        {
            NotesViewModel viewModel = _scope.ResolveNamed<NotesViewModel>("NotesViewModel");
            viewModel.Note1 = _note1;
            viewModel.Note2 = _note2;
            viewModel.Note3 = _note3;
            viewModel.Note4 = _note4;
            viewModel.Note5 = _note5;
            viewModel.Note6 = _note6;
            viewModel.Note7 = _note7;
            viewModel.Note8 = _note8;
            viewModel.Note9 = _note9;
            viewModel.Note10 = _note10;

            _navigationService.NavigateToDialog("NotesView", viewModel);

            if (viewModel.OperationComplete)
            {
                _note1 = viewModel.Note1;
                _note2 = viewModel.Note2;
                _note3 = viewModel.Note3;
                _note4 = viewModel.Note4;
                _note5 = viewModel.Note5;
                _note6 = viewModel.Note6;
                _note7 = viewModel.Note7;
                _note8 = viewModel.Note8;
                _note9 = viewModel.Note9;
                _note10 = viewModel.Note10;
            }
        }
        private void ExecuteRemovePaymentInstrumentsCommand(object obj)
        {
            PaymentInstruments.Remove(SelectedPaymentInstrument);
        }
        /// <summary>
        /// The flag is cleared before any await and restored on the early return and at the end, so
        /// the command cannot start twice at once.
        /// </summary>
        private async void ExecuteCompleteOperationCommand(object obj)
        {
            _canPressCompleteButton = false;

            if (PaymentInstruments != null)
            {
                // Blocks completion when an instrument of type 3 with a required reference length
                // has a shorter reference. For example, a length of 6 with reference "123" stops
                // here; a null reference counts as length 0.
                OperationPaymentInstrumentDto? paymentInstrumentWhitoutRef = PaymentInstruments
                    .Where(e => e.RefereLenght > 0)
                    .FirstOrDefault(e => (e.Refere ?? "").Length < e.RefereLenght && e.TipoIns == 3);

                if (paymentInstrumentWhitoutRef != null)
                {
                    System.Windows.Forms.MessageBox.Show($"El instrumento de pago {paymentInstrumentWhitoutRef.Descrip} requiere una referencia de {paymentInstrumentWhitoutRef.RefereLenght} caracteres.", "Referencia requerida", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    _canPressCompleteButton = true;
                    return;
                }
            }

            // Taxes, notes, rate and both collections are taken from the current view model state
            // at this moment.
            CxCPayDto payData = new CxCPayDto
            {
                CodBene = _codProv,
                CodEsta = _saestaService.GetCurrentCodEsta(),
                CodOper = OperationType?.CodOper,
                CodUsua = _ssusrsService.GetCurrentUser().CodUsua,
                CodVend = null,
                IVAWithholdingDate = IVAWithholdingDate,
                IVAWithholdingNumber = IVAWithholdingNumber,
                ISLRWithholdingDate = ISLRWithholdingDate,
                ISLRWithholdingNumber = ISLRWithholdingNumber,
                NumeroD = NumeroD,
                Document = DocumentDetail,
                ExchangeRate = ActualExchangeRate,
                FechaE = OperationDate,
                Note1 = _note1,
                Note2 = _note2,
                Note3 = _note3,
                Note4 = _note4,
                Note5 = _note5,
                Note6 = _note6,
                Note7 = _note7,
                Note8 = _note8,
                Note9 = _note9,
                Note10 = _note10,
                PaymentDetailed = InvoicesToPay,
                GenerateAdvancesForExcessPayments = GenerateAdvancesForExcessPayments,
                PaymentInstruments = PaymentInstruments
            };

            // Returns the internal numbers of the payment, exchange-difference and surplus
            // operations. The last two can be null, and the report list checks for that.
            var (paymentOperationNroUnico, exchangeRateOperationNroUnico, excessPaymentOperationNroUnico, registroCXP, registroCXPErrorMessage) = await _saacxpService.RegisterDocumentsPay(payData, CodCta);
            if (registroCXP)
            {
                System.Windows.Forms.MessageBox.Show("Pago registrado!", "Operación completada", MessageBoxButtons.OK, MessageBoxIcon.Information);

                using Report reportMaster = new Report();
                reportMaster.Prepare();
                // Each entry is a report name, whether it applies and a tag that picks its
                // parameter. Tags 3 and 4 choose a credit or debit note by the sign of the
                // exchange difference, and tag 5 reuses the credit note layout for the surplus
                // advance.
                List<(string reportName, bool printReport, int tag)> reportsToPrint = new List<(string reportName, bool printReport, int tag)>
                {
                    ("Comprobante_RetIVA", IVAWithholdingAmount > decimal.Zero, 0),
                    ("Comprobante_RetISLR", WithholdingAmount > decimal.Zero, 1),
                    ("CXP_Comprobante_PAG", PrintVoucher, 2),
                    ("CXP_Comprobante_NC", PrintVoucher && PrintExchangeRateDifferential && exchangeRateOperationNroUnico != null && payData.ExchangeDifference > decimal.Zero, 3),
                    ("CXP_Comprobante_ND", PrintVoucher && PrintExchangeRateDifferential && exchangeRateOperationNroUnico != null && payData.ExchangeDifference < decimal.Zero, 4),
                    ("CXP_Comprobante_NC", PrintVoucher && PrintAdvancedPayment && excessPaymentOperationNroUnico != null, 5),
                };
                foreach (var report in reportsToPrint.Where(e => e.printReport).ToList())
                {
                    var (reportData, reportDataLoaded, reportDataErrorMessage) = await _reportService.GetReportByName(report.reportName);
                    if (reportDataLoaded)
                    {
                        if (reportData != null)
                        {
                            // Withholding vouchers are filtered by withholding number: tag 0 uses
                            // the IVA number and tag 1 the ISLR number. Every other voucher is
                            // filtered by an internal operation number.
                            if (report.reportName == "Comprobante_RetIVA" || report.reportName == "Comprobante_RetISLR")
                            {
                                reportMaster.FileName = reportData.Name;
                                reportMaster.LoadFromString(reportData.Report);
                                // The stored layout's first connection is pointed at the current
                                // database before preparing.
                                reportMaster.Dictionary.Connections[0].ConnectionString = _databaseService.GetConnectionString();

                                string retencion = report.tag == 0 ? IVAWithholdingNumber : ISLRWithholdingNumber;
                                reportMaster.SetParameterValue("NumeroR", retencion);
                                reportMaster.Prepare(true);
                            }
                            else
                            {
                                reportMaster.FileName = reportData.Name;
                                reportMaster.LoadFromString(reportData.Report);
                                reportMaster.Dictionary.Connections[0].ConnectionString = _databaseService.GetConnectionString();
                                // Tag 2 uses the payment number, tag 5 the surplus advance number,
                                // and tags 3 and 4 the exchange-difference number.
                                int? NroUnico = report.tag == 2 ? paymentOperationNroUnico : report.tag == 5 ? excessPaymentOperationNroUnico : exchangeRateOperationNroUnico;
                                reportMaster.SetParameterValue("NroUnico", NroUnico);
                                reportMaster.Prepare(true);
                            }
                        }
                        else
                        {
                            // A missing or failed report only shows a message; the loop continues
                            // with the remaining reports.
                            System.Windows.Forms.MessageBox.Show("Reporte " + report.reportName + " no encontrado", "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                    }
                    else 
                    {
                        System.Windows.Forms.MessageBox.Show("Error al cargar el reporte " + report.reportName + ": " + reportDataErrorMessage, "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }

                // The viewer opens only if at least one report produced pages.
                if (reportMaster.Pages.Count > 0)
                {
                    reportMaster.ShowPrepared();
                }

                // The window closes only after a successful registration; on failure it stays open
                // so the user can retry.
                CloseWindow?.Invoke();
            }
            else
            {
                System.Windows.Forms.MessageBox.Show("Error al registrar el pago " + registroCXPErrorMessage, "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            _canPressCompleteButton = true;
        }   
        /// <summary>
        /// Each new instrument starts with the remaining balance as its amount. For example, 4000
        /// due with 2500 already covered gives 1500.
        /// </summary>
        private async void ExecuteSearchPaymentInstrumentsCommand(object obj)
        {
            PaymentInstrumentSearchViewModel viewModel = _scope.ResolveNamed<PaymentInstrumentSearchViewModel>("PaymentInstrumentSearchViewModel");
            if (await viewModel.Initialize(null))
            {
                _navigationService.NavigateToDialog("PaymentInstrumentSearchView", viewModel);

                if (viewModel.OperationComplete)
                {
                    SATARJEntity selectedPaymentInstrument = viewModel.SelectedPaymentInstrument;

                    // Type 6 draws on existing advances. It is added only when the account has a
                    // referential advance total above zero. Its original rate is the total divided
                    // by the unused amount, and that unused amount is its referential cap.
                    if (selectedPaymentInstrument.TipoIns == 6)
                    {
                        var (totalReferentialAmount, totalUnusedReferentialAmount, advancesLoaded, advancesErrorMessage) = await _saacxpService.GetAdvancesByCodProv(_codProv);
                        if (advancesLoaded)
                        {
                            if (totalReferentialAmount > decimal.Zero)
                            {
                                var paymentInstrumentToAdd = new OperationPaymentInstrumentDto
                                {
                                    CodTarj = selectedPaymentInstrument.CodTarj,
                                    TipoIns = selectedPaymentInstrument.TipoIns,
                                    Descrip = selectedPaymentInstrument.Descrip,
                                    RefereLenght = selectedPaymentInstrument.Minimo,
                                    Clase = selectedPaymentInstrument.Clase,
                                    OriginalExchangeRate = totalReferentialAmount / totalUnusedReferentialAmount,
                                    ExchangeRate = ActualExchangeRate,
                                    MaxReferentialAmount = totalUnusedReferentialAmount,
                                    Amount = TotalAmountToPay - TotalPaymentInstrumentsAmount,
                                };
                                PaymentInstruments.Add(paymentInstrumentToAdd);
                                SelectedPaymentInstrument = paymentInstrumentToAdd;
                                // Only the advance branch selects the new row.
                                SelectedPaymentInstrumentIndex = PaymentInstruments.IndexOf(paymentInstrumentToAdd);
                            }
                        }
                        else 
                        {
                            System.Windows.Forms.MessageBox.Show("Error al cargar la información del anticipo: " + advancesErrorMessage, "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                    }
                    else
                    {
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
                            Amount = TotalAmountToPay - TotalPaymentInstrumentsAmount,
                        };
                        PaymentInstruments.Add(paymentInstrumentToAdd);
                    }

                    
                }
            }
            // Focus returns to the instrument list even when the dialog was cancelled.
            SetPaymentInstrumentsListFocus?.Invoke();
        }
        /// <summary>
        /// Resolves a typed operation code. An unknown code clears both the code and the entity, an
        /// empty code clears the entity, and a lookup error only shows a message and leaves both
        /// values unchanged.
        /// </summary>
        public async Task SearchOperationTypeByCodOper()
        {
            if (!string.IsNullOrEmpty(CodOper))
            {
                var (operationType, operationTypeSearchSucceeded, operationTypeSearchErrorMessage) = await _saoperService.GetByCodOper(10, 1, CodOper);
                if (operationTypeSearchSucceeded)
                {
                    if (operationType != null)
                    {
                        OperationType = operationType;
                    }
                    else
                    {
                        CodOper = string.Empty;
                        OperationType = null;
                    }
                }
                else 
                {
                    System.Windows.Forms.MessageBox.Show("Error al cargar el tipo de operación: " + operationTypeSearchErrorMessage);
                }
            }
            else
            {
                OperationType = null;
            }
        }
        /// <summary>
        /// Resolves a typed account code the same way: an unknown code clears the code and the
        /// account, an empty code clears the account, and a lookup error only shows a message.
        /// </summary>
        public async Task SearchBankAccountByCodCta()
        {
            if (!string.IsNullOrEmpty(CodCta))
            {
                var (bankAccount, bankAccountSearchSucceeded, bankAccountSearchErrorMessage) = await _sbctasService.SearchBankAccountByCodCta(CodCta, 0);
                if (bankAccountSearchSucceeded)
                {
                    if (bankAccount != null)
                    {
                        BankAccount = bankAccount;
                    }
                    else
                    {
                        CodCta = string.Empty;
                        BankAccount = null;
                    }
                }
                else
                {
                    System.Windows.Forms.MessageBox.Show("Error al cargar la cuenta bancaria: " + bankAccountSearchErrorMessage);
                }
            }
            else
            {
                BankAccount = null;
            }
        }
    }
}
