/*
 * Captures a payables document and registers it through the payables service; the operation type
 * passed to Initialize decides whether it is an invoice or a credit note. Amounts are entered as
 * exempt and taxable bases in local currency or as referential amounts divided by ExchangeRate.
 * Taxes are 16% of the taxable base and the totals are derived, with each setter notifying every
 * value that depends on it. The operation type and the notes are chosen in dialogs resolved from
 * the scope, and a voucher can be printed from a stored report. ExchangeRate starts at zero and is
 * loaded from configuration only in Clear. After a successful registration the form is cleared and
 * CloseWindow is raised.
 */
using Autofac;
using Cuentas_por_pagar.NavigationService;
using Cuentas_por_pagar.ViewModel.Search;
using Entities.APPDtos.CXC;
using Entities.APPEntities;
using Entities.SAINTEntities;
using FastReport;
using Services;
using System;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Windows.Input;
using Services.DatabaseService;
using Services.ReportService;
using Services.SAACXPService;
using Services.SACONFService;
using Services.SAESTAService;
using Services.SAOPERService;
using Services.SSUSRSService;

namespace Cuentas_por_pagar.ViewModel
{
    public class CreditNotesViewModel : ViewModelBase
    {
        // FIELDS

        #region PRIVATE FIELDS

        private DateTime _documentDate = DateTime.Now;
        /// <summary>
        /// Set by Initialize: 0 selects invoice registration (TipoOpe "10"), and any other value
        /// selects a credit note (TipoOpe "30").
        /// </summary>
        private int _internalOperationType;
        private string _codProv;
        private string _documentNumber;
        private string _controlNumber;
        private string _documentDescription;
        private int _expirationDays;
        private decimal _exchangeRate;
        private decimal _exemptBase;
        private decimal _taxableBase;
        private SAOPEREntity _operationType;
        private string _codOper;
        private string _note1;
        private string _note2;
        private string _note3;
        private string _note4;
        private string _note5;
        private string _note6;
        private string _note7;
        private string _note8;
        private string _note9;
        private string _note10;
        /// <summary>
        /// Set false while a registration is awaited and restored afterwards, so
        /// CanExecuteCompleteOperationCommand rejects a second press in the meantime.
        /// </summary>
        private bool _canPressCompleteButton = true;
        private bool _operationTypeAreRequired;
        private bool _printVoucher;

        private readonly ISAESTAService _saestaService;
        private readonly ISACONFService _saconfService;
        private readonly ISSUSRSService _ssusrsService;
        private readonly ISAACXPService _saacxpService;
        private readonly ISAOPERService _saoperService;

        private readonly INavigationService _navigationService;
        private readonly ILifetimeScope _scope;

        private readonly IDatabaseService _databaseService;
        private readonly IReportService _reportService;

        #endregion
        
        // PROPERTIES

        #region PUBLIC PROPERTIES

        public string DocumentNumber
        {
            get => _documentNumber;
            set
            {
                _documentNumber = value;
                OnPropertyChanged(nameof(DocumentNumber));
            }
        }
        
        public string ControlNumber
        {
            get => _controlNumber;
            set { _controlNumber = value;
                OnPropertyChanged(nameof(ControlNumber));
            }
        }

        public string DocumentDescription
        {
            get => _documentDescription;
            set { _documentDescription = value;
                OnPropertyChanged(nameof(DocumentDescription));
            }
        }

        public DateTime DocumentDate
        {
            get => _documentDate;
            set { _documentDate = value;
                OnPropertyChanged(nameof(DocumentDate));
                // ExpirationDate is computed from this value, so changing the date must notify it
                // too.
                OnPropertyChanged(nameof(ExpirationDate));
            }
        }

        public int ExpirationDays
        {
            get => _expirationDays;
            set { _expirationDays = value;
                OnPropertyChanged(nameof(ExpirationDays));
                OnPropertyChanged(nameof(ExpirationDate));
            }
        }

        /// <summary>
        /// Recomputed on each read: a document on day 10 with 15 expiration days expires on day 25.
        /// </summary>
        public DateTime ExpirationDate => DocumentDate.AddDays(ExpirationDays);

        public decimal ExchangeRate
        {
            get => _exchangeRate;
            set { _exchangeRate = value;
                // Every referential value divides by ExchangeRate, so all four are notified here;
                // the local amounts do not change.
                OnPropertyChanged(nameof(ExchangeRate));
                OnPropertyChanged(nameof(ReferentialExemptBase));
                OnPropertyChanged(nameof(ReferentialTaxableBase));
                OnPropertyChanged(nameof(ReferentialTaxes));
                OnPropertyChanged(nameof(ReferentialTotalAmmount));
            }
        }

        public decimal ExemptBase
        {
            get => _exemptBase; 
            set { _exemptBase = value;
                OnPropertyChanged(nameof(ExemptBase));
                OnPropertyChanged(nameof(ReferentialExemptBase));
                OnPropertyChanged(nameof(TotalAmmount));
                OnPropertyChanged(nameof(ReferentialTotalAmmount));
            }
        }

        public decimal ReferentialExemptBase
        {
            // Worked example: an ExemptBase of 400 at rate 40 reads as 10. Decimal division throws
            // DivideByZeroException when ExchangeRate is 0.
            get => ExemptBase / ExchangeRate;
            // Converts back to local currency, so entering 10 at rate 40 stores 400. Because the
            // backing field is written directly and the ExemptBase setter is bypassed, its
            // notifications are raised here by hand.
            set { _exemptBase = value * ExchangeRate;
                OnPropertyChanged(nameof(ExemptBase));
                OnPropertyChanged(nameof(TotalAmmount));
                OnPropertyChanged(nameof(ReferentialTotalAmmount));
            }
        }

        public decimal TaxableBase
        {
            get => _taxableBase; 
            set { _taxableBase = value;
                OnPropertyChanged(nameof(TaxableBase));
                OnPropertyChanged(nameof(ReferentialTaxableBase));
                OnPropertyChanged(nameof(Taxes));
                OnPropertyChanged(nameof(ReferentialTaxes));
                OnPropertyChanged(nameof(TotalAmmount));
                OnPropertyChanged(nameof(ReferentialTotalAmmount));
            }
        }
         
        public decimal ReferentialTaxableBase
        {
            get => TaxableBase / ExchangeRate;
            // Goes through the TaxableBase setter, which already raises every related
            // notification, including ReferentialTaxableBase.
            set { TaxableBase = value * ExchangeRate;
                OnPropertyChanged(nameof(TaxableBase));
            }
        }

        /// <summary>
        /// Fixed 16% rate: a taxable base of 100 gives 16 in taxes.
        /// </summary>
        public decimal Taxes => TaxableBase * 0.16M;
        public decimal ReferentialTaxes => Taxes / ExchangeRate;

        /// <summary>
        /// Example: exempt 50 and taxable 100 give 50 + 100 + 16 = 166. At rate 40 the referential
        /// total is 1.25 + 2.5 + 0.4 = 4.15.
        /// </summary>
        public decimal TotalAmmount => ExemptBase + TaxableBase + Taxes;
        public decimal ReferentialTotalAmmount => ReferentialExemptBase + ReferentialTaxableBase + ReferentialTaxes;

        public SAOPEREntity OperationType
        {
            get => _operationType;
            set { _operationType = value;
                OnPropertyChanged(nameof(OperationType));
            }
        }

        public string CodOper
        {
            get => _codOper;
            set { _codOper = value;
                OnPropertyChanged(nameof(CodOper));
            }
        }
        
        public string CodProv
        {
            get => _codProv;
            // Unlike the other inputs, setting CodProv raises no change notification.
            set => _codProv = value;
        }

        /// <summary>
        /// A nonzero operation type shows the credit-note title and zero shows the invoice title,
        /// matching the TipoOpe choice made at registration.
        /// </summary>
        public string OperationName => _internalOperationType != 0 ? "Emisión de notas de crédito" : "Registrar factura";

        public bool OperationTypeAreRequired
        {
            get => _operationTypeAreRequired;
            set { _operationTypeAreRequired = value;
                OnPropertyChanged(nameof(OperationTypeAreRequired));
            }
        }

        public bool PrintVoucher
        {
            get => _printVoucher;
            set { _printVoucher = value;
                OnPropertyChanged(nameof(PrintVoucher));
            }
        }

        #endregion

        // COMMANDS

        #region PUBLIC COMMANDS

        public ICommand CompleteOperationCommand { get; set; } 
        public ICommand SearchSellerCommand { get; }
        public ICommand SearchOperationTypeCommand { get; }
        public ICommand EditNotesCommand { get; }

        #endregion

        // CONSTRUCTOR

        #region CONSTRUCTOR
        public CreditNotesViewModel(
            ISAESTAService saestaService,
            ISACONFService saconfService,
            ISSUSRSService ssusrsService,
            ISAOPERService saoperService,
            INavigationService navigationService,
            ISAACXPService saacxpService,
            ILifetimeScope scope,
            IDatabaseService databaseService,
            IReportService reportService)
        {
            _saestaService = saestaService;
            _saconfService = saconfService;
            _ssusrsService = ssusrsService;
            _saoperService = saoperService;
            _navigationService = navigationService;
            _saacxpService = saacxpService;
            _scope = scope;
            _databaseService = databaseService;
            _reportService = reportService;
            
            CompleteOperationCommand = new ViewModelCommand(ExecuteCompleteOperationCommand, CanExecuteCompleteOperationCommand);
            SearchOperationTypeCommand = new ViewModelCommand(ExecuteSearchOperationTypeCommand);
            EditNotesCommand = new ViewModelCommand(ExecuteEditNotesCommand);
        }

        /// <summary>
        /// Initialize is async void, so it returns before the requirement flag arrives; until then
        /// OperationTypeAreRequired stays false.
        /// </summary>
        public async void Initialize(int operationType)
        {
            _internalOperationType = operationType;
            // Decides whether CanExecuteCompleteOperationCommand demands an operation type.
            OperationTypeAreRequired = await _saconfService.GetOperationTypeAreRequieredValue();
        }

        #endregion

        // AUXILIARY METHODS

        #region PRIVATE METHODS

        private bool CanExecuteCompleteOperationCommand(object obj)
        {
            // && binds tighter than ||, so the last condition reads as "no operation type while
            // one is required". An empty document or control number, a total of zero or less, or a
            // registration in progress also blocks the command.
            if (string.IsNullOrEmpty(DocumentNumber) ||
                string.IsNullOrEmpty(ControlNumber) ||
                TotalAmmount <= 0 ||
                !_canPressCompleteButton ||
                OperationType == null && OperationTypeAreRequired)
            {
                return false;
            }
           
            return true;
        }

        private async void ExecuteCompleteOperationCommand(object obj)
        {
            // Cleared before the first await and set back at the end, on both the success and the
            // failure path.
            _canPressCompleteButton = false;
            
            RegisterInvoiceDto creditNote = new RegisterInvoiceDto
            {
                CodBene = CodProv,
                TipoOpe = _internalOperationType == 0 ? "10" : "30",
                NroCtrol = ControlNumber,
                NumeroD = DocumentNumber,
                CodEsta = _saestaService.GetCurrentCodEsta(),
                CodOper = OperationType?.CodOper,
                CodUsua = _ssusrsService.GetCurrentUser().CodUsua,
                Document = DocumentDescription,
                Factor = ExchangeRate,
                InvoiceDate = DocumentDate,
                ExpirationDate = ExpirationDate,
                TExento = ExemptBase,
                BaseImpo = TaxableBase,
                MtoTax = Taxes,
                Total = TotalAmmount,
                Nota1 = _note1,
                Nota2 = _note2,
                Nota3 = _note3,
                Nota4 = _note4,
                Nota5 = _note5,
                Nota6 = _note6,
                Nota7 = _note7,
                Nota8 = _note8,
                Nota9 = _note9,
                Nota10 = _note10
            };

            // Returns the new document's unique number, which becomes the report's NroUnico
            // parameter when a voucher is printed.
            var (nroUnico, result, message) = await _saacxpService.RegisterCreditNote(creditNote);

            if (result)
            {
                MessageBox.Show($"Documento registrada!", 
                    "Operación completada",
                    MessageBoxButtons.OK, MessageBoxIcon.Information);

                // A voucher failure only shows a message: the document stays registered, and the
                // form is still cleared and closed.
                if (PrintVoucher)
                {
                    var (report, result2, message2) = await _reportService.GetReportByName("CXP_Comprobante_NC");

                    if (result2)
                    {
                        if (report != null)
                        {
                            try
                            {
                                Report r = new Report();
                                r.FileName = report.Name;
                                // The template text and name come from the stored report. The
                                // first dictionary connection is then pointed at the application's
                                // current connection string. An empty connection list throws
                                // inside the try and is reported as a load error.
                                r.LoadFromString(report.Report);
                                r.Dictionary.Connections[0].ConnectionString = _databaseService.GetConnectionString();
                                r.SetParameterValue("NroUnico", nroUnico);
                                r.Prepare();
                                r.Show();
                            }
                            catch (Exception e)
                            {
                                MessageBox.Show("Error al cargar el reporte: " + e.Message,
                                    "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }
                        }
                        else
                        {
                            MessageBox.Show("Reporte CXP_Comprobante_NC no encontrado",
                                "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                    }
                    else
                    {
                        MessageBox.Show("Error al cargar el reporte: " + message2,
                            "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }

                // Clear is async void, so the exchange-rate reload may finish after CloseWindow
                // has been raised.
                Clear();
                CloseWindow?.Invoke();
            }
            else
            {
                MessageBox.Show("Error al registrar el documento " + message, 
                    "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            // Reached on both branches, which re-enables the command after a failure so the user
            // can retry.
            _canPressCompleteButton = true;
        }

        private void ExecuteEditNotesCommand(object obj)
        {
            // The dialog receives the current notes. Edits are copied back only when it reports
            // OperationComplete, so cancelling keeps the previous notes.
            NotesViewModel notesViewModel = _scope.ResolveNamed<NotesViewModel>(nameof(NotesViewModel));
            
            notesViewModel.Note1 = _note1;
            notesViewModel.Note2 = _note2;
            notesViewModel.Note3 = _note3;
            notesViewModel.Note4 = _note4;
            notesViewModel.Note5 = _note5;
            notesViewModel.Note6 = _note6;
            notesViewModel.Note7 = _note7;
            notesViewModel.Note8 = _note8;
            notesViewModel.Note9 = _note9;
            notesViewModel.Note10 = _note10;
            
            _navigationService.NavigateToDialog("NotesView", notesViewModel);

            if (notesViewModel.OperationComplete)
            {
                _note1 = notesViewModel.Note1;
                _note2 = notesViewModel.Note2;
                _note3 = notesViewModel.Note3;
                _note4 = notesViewModel.Note4;
                _note5 = notesViewModel.Note5;
                _note6 = notesViewModel.Note6;
                _note7 = notesViewModel.Note7;
                _note8 = notesViewModel.Note8;
                _note9 = notesViewModel.Note9;
                _note10 = notesViewModel.Note10;
            }
        }

        private async void ExecuteSearchOperationTypeCommand(object obj)
        {
            OperationTypeSearchViewModel operationTypeSearchViewModel = 
                _scope.ResolveNamed<OperationTypeSearchViewModel>(nameof(OperationTypeSearchViewModel));

            // The same two arguments, 10 and 1, are passed to GetByCodOper in
            // SearchOperationTypeByCodOper, so the dialog and the typed-code lookup query on the
            // same terms.
            if (await operationTypeSearchViewModel.Initialize(10, 1))
            {
                _navigationService.NavigateToDialog("OperationTypeSearchView", operationTypeSearchViewModel);

                if (operationTypeSearchViewModel.OperationComplete)
                {
                    CodOper = operationTypeSearchViewModel.SelectedOperationType.CodOper;
                    OperationType = operationTypeSearchViewModel.SelectedOperationType;
                }
            }
        }

        /// <summary>
        /// Resolves a typed CodOper. An empty code clears OperationType, an unknown code clears
        /// both the code and the type, and a service error shows a message and leaves both
        /// unchanged.
        /// </summary>
        public async Task SearchOperationTypeByCodOper()
        {
            if (!string.IsNullOrEmpty(CodOper))
            {
                var (operation, result, message) = await _saoperService.GetByCodOper(
                    10,
                    1,
                    CodOper);

                if (result)
                {
                    if (operation != null)
                    {
                        OperationType = operation;
                    }
                    else
                    {
                        CodOper = string.Empty;
                        OperationType = null;
                    }
                }
                else
                {
                    MessageBox.Show("Error al cargar el tipo de operación: " + message);
                }
            }
            else
            {
                OperationType = null;
            }
        }

        /// <summary>
        /// Resets the inputs for a new document; DocumentDate, ExpirationDays and PrintVoucher keep
        /// their values. The notes are cleared through their fields because they have no
        /// properties.
        /// </summary>
        public async void Clear()
        {
            DocumentNumber = string.Empty;
            ControlNumber = string.Empty;
            DocumentDescription = string.Empty;
            CodOper = string.Empty;
            OperationType = null;
            // The bases are reset to 0 only after this rate arrives. Setting ExchangeRate notifies
            // every referential value, and those can be read only while the rate is nonzero.
            ExchangeRate = await _saconfService.GetCurrentExchangedRate();
            ExemptBase = 0;
            TaxableBase = 0;
            _note1 = string.Empty;
            _note2 = string.Empty;
            _note3 = string.Empty;
            _note4 = string.Empty;
            _note5 = string.Empty;
            _note6 = string.Empty;
            _note7 = string.Empty;
            _note8 = string.Empty;
            _note9 = string.Empty;
            _note10 = string.Empty;
        }
        #endregion

        // EVENTS

        #region PUBLIC EVENTS

        public event Action CloseWindow;

        #endregion
    }
}
