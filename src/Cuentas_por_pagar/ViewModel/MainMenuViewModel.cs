/*
 * Drives the main accounts-payable screen. It shows a paged, filterable provider list and, for the
 * chosen provider, its account statement, pending documents, pending advances and IVA and ISLR
 * withholdings. Changing Filter or OnlyWithBalance resets to page zero and re-runs
 * SearchProviders, which fetches 30 providers at a time from the provider service. Setting
 * SelectedProvider starts five independent async loaders, and each one replaces one bound
 * collection, so the panels fill in no fixed order. Commands open dialog view models resolved by
 * name from the Autofac scope, print FastReport templates fetched from the report service, or
 * reverse withholdings. After a registration dialog returns true or a reversal succeeds, the list
 * is searched again and the same provider is reselected by its code, which reloads every panel.
 */
using Autofac;
using Cuentas_por_pagar.NavigationService;
using Entities.APPDtos.CXC;
using Entities.APPDtos.CXC.DocumentDetailed;
using Entities.APPEntities;
using Entities.SAINTEntities;
using FastReport;
using Services.DatabaseService;
using Services.ReportService;
using Services.SAACXPService;
using Services.SAPROVService;
using Services.SACONFService;
using Services.SAESTAService;
using Services.SSUSRSService;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;

namespace Cuentas_por_pagar.ViewModel
{
    /// <summary>
    /// Keeps all screen state in private fields behind properties that raise change notifications
    /// by string name. The page index, the record count and the current selections are shared by
    /// the search, the load methods and the predicates that enable the commands.
    /// </summary>
    public class MainMenuViewModel : ViewModelBase
    {
        private string _workstation;
        private string _currentUser;
        private bool _showConfiguratorMenuButton;
        /// <summary>
        /// Zero-based page of the provider list. SearchProviders skips this value times 30 rows, so
        /// page 2 starts at the 61st matching provider.
        /// </summary>
        private int _currentPageIndex;
        /// <summary>
        /// Total match count reported by the last successful search, not the number of rows on the
        /// current page. Only the next-page predicate reads it.
        /// </summary>
        private int _recordsFound;
        private string _filter;
        private bool _onlyWithBalance;
        /// <summary>
        /// Backing field for the chosen provider. The enable predicates read it directly, and every
        /// provider command reads its CodProv.
        /// </summary>
        private SAPROVEntity _selectedProvider;
        private int _selectedProviderIndex;
        private AccountStateDto _selectedDocument;
        /// <summary>
        /// Range choice read by LoadProviderAccountState. Values 1 to 4 move the start back 3, 6, 9
        /// or 12 months, 5 moves it back 500 months, and 0 or any other value keeps the start of
        /// the current month.
        /// </summary>
        private int _accountStateDatesFilterValueIndex;
        private PendingDocumentsDto _selectedDocumentToPay;
        private PendingDocumentsDto _selectedAdvancedToTake;
        /// <summary>
        /// Same range choice as the statement's, applied by LoadPendingAdvances to the advances
        /// query.
        /// </summary>
        private int _pendingAdvanceDatesFilterValueIndex;
        private WithholdingDto _selectedIVAWithholding;
        private int _selectedIVAWithholdingIndex;
        private WithholdingDto _selectedISLRWithholding;
        private int _selectedISLRWithholdingIndex;
        private readonly IReportService _reportService;
        private readonly IDatabaseService _databaseService;
        private readonly ISSUSRSService _ssusrsService;
        private readonly ISAPROVService _saprovService;
        private readonly ISACONFService _saconfService;
        private readonly ISAESTAService _saestaService;
        private readonly ISAACXPService _saacxpService;
        /// <summary>
        /// Autofac scope the commands use to resolve their dialog view models by registered name at
        /// the moment each command runs.
        /// </summary>
        private readonly ILifetimeScope _scope;
        private readonly INavigationService _navigationService;
        /// <summary>
        /// Set again in the constructor, so this initial value only covers the instant before
        /// construction finishes.
        /// </summary>
        private DateTime _currentDate = DateTime.Now;
        private ObservableCollection<SAPROVEntity> _providers = new ObservableCollection<SAPROVEntity>();
        private ObservableCollection<AccountStateDto> _accountState = new ObservableCollection<AccountStateDto>();
        /// <summary>
        /// Starts true, so new statement rows are not forced out of dollar display unless the user
        /// turns the flag off.
        /// </summary>
        private bool _showAccountStateInDollars = true;
        private ObservableCollection<PendingDocumentsDto> _pendingDocumentsToPay = new ObservableCollection<PendingDocumentsDto>();
        private ObservableCollection<PendingDocumentsDto> _pendingAdvancesToTake = new ObservableCollection<PendingDocumentsDto>();
        private ObservableCollection<WithholdingDto> _ivaWithholdings = new ObservableCollection<WithholdingDto>();
        private ObservableCollection<WithholdingDto> _islrWithholdings = new ObservableCollection<WithholdingDto>();

        public string? Filter
        {
            get { return _filter; }
            set
            {
                // The page is reset before searching so that a new filter does not start on a page
                // past the end of a smaller result set. The search is started but not awaited, so
                // Providers changes only after the setter has returned.
                _filter = value;
                _currentPageIndex = 0;
                SearchProviders();
                OnPropertyChanged("Filter");
            }
        }

        public bool OnlyWithBalance
        {
            get { return _onlyWithBalance; }
            set
            {
                // Same reset-and-search rule as Filter: switching the balance-only flag returns to
                // the first page and starts a new search without waiting for it.
                _onlyWithBalance = value;
                _currentPageIndex = 0;
                SearchProviders();
                OnPropertyChanged("OnlyWithBalance");
            }
        }

        public ObservableCollection<SAPROVEntity> Providers
        {
            get { return _providers; }
            set
            {
                _providers = value;
                OnPropertyChanged("Providers");
            }
        }

        public SAPROVEntity SelectedProvider
        {
            get { return _selectedProvider; }
            set
            {
                // The field is stored before the loaders run because each loader reads
                // SelectedProvider.CodProv. A null value loads nothing and leaves the previous
                // panels' collections as they were.
                _selectedProvider = value;
                OnPropertyChanged("SelectedProvider");

                if (value != null)
                {
                    // All five loaders are async void and none is awaited, so they run
                    // concurrently and may finish in any order. Each one replaces only its own
                    // collection and shows its own error box on failure.
                    LoadProviderAccountState();
                    LoadIVAWithholdings();
                    LoadISLRWithholdings();
                    LoadPendingDocuments();
                    LoadPendingAdvances();
                }
            }
        }

        public int SelectedProviderIndex
        {
            get { return _selectedProviderIndex; }
            set
            {
                _selectedProviderIndex = value;
                OnPropertyChanged("SelectedProviderIndex");
            }
        }

        public ObservableCollection<AccountStateDto> AccountState
        {
            get { return _accountState; }
            set
            {
                _accountState = value;
                OnPropertyChanged("AccountState");
            }
        }

        public AccountStateDto SelectedDocument
        {
            get { return _selectedDocument; }
            set
            {
                _selectedDocument = value;
                OnPropertyChanged("SelectedDocument");
                // SelectedDocumentText is computed from SelectedDocument, so it has to be
                // announced here as well, or a bound label would keep showing the previous row.
                OnPropertyChanged("SelectedDocumentText");
            }
        }

        /// <summary>
        /// Builds a label from the selected statement row. For example, TipoDoc "30" with Documento
        /// "123" gives "[N/C] 123". Codes 20 and 81 both show RET, and a code missing from the
        /// switch gives "[] " followed by the document. No selection gives an empty string.
        /// </summary>
        public string SelectedDocumentText
        {
            get
            {
                if (SelectedDocument != null)
                {
                    string doc = "";

                    switch (SelectedDocument.TipoDoc)
                    {
                        case "10":
                            doc = "FAC";
                            break;
                        case "20":
                            doc = "RET";
                            break;
                        case "21":
                            doc = "N/D";
                            break;
                        case "30":
                            doc = "N/C";
                            break;
                        case "41":
                            doc = "PAG";
                            break;
                        case "60":
                            doc = "GIR";
                            break;
                        case "70":
                            doc = "CUO";
                            break;
                        case "81":
                            doc = "RET";
                            break;
                    }

                    return $"[{doc}] {SelectedDocument.Documento}";
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        public int AccountStateDatesFilterValueIndex
        {
            get { return _accountStateDatesFilterValueIndex; }
            set
            {
                _accountStateDatesFilterValueIndex = value;
                OnPropertyChanged("AccountStateDatesFilterValueIndex");
                // Reloads the statement right away with the new range. The index is stored first
                // because LoadProviderAccountState reads it back through the property.
                LoadProviderAccountState();
            }
        }

        public bool ShowAccountStateInDollars
        {
            get { return _showAccountStateInDollars; }
            set
            {
                _showAccountStateInDollars = value;

                // Pushes the flag into every row already loaded, so rows switch display in place
                // without a reload. LoadProviderAccountState applies the same flag to rows it
                // fetches later.
                foreach (AccountStateDto d in AccountState)
                {
                    d.MostrarEnDolares = value;
                }
            }
        }

        public ObservableCollection<PendingDocumentsDto> PendingDocumentsToPay
        {
            get { return _pendingDocumentsToPay; }
            set
            {
                _pendingDocumentsToPay = value;
                OnPropertyChanged("PendingDocumentsToPay");
                // Both totals are computed from this collection on each read, so they are
                // announced again whenever the collection object is replaced. Each loader replaces
                // the object instead of editing it.
                OnPropertyChanged("PendingAmount");
                OnPropertyChanged("ReferentialPendingAmount");
            }
        }

        public PendingDocumentsDto SelectedDocumentToPay
        {
            get { return _selectedDocumentToPay; }
            set
            {
                _selectedDocumentToPay = value;
                OnPropertyChanged("SelectedDocumentToPay");
            }
        }

        public decimal PendingAmount
        {
            get
            {
                // Sum of Saldo over every pending document, and 0 for an empty list. For example,
                // rows with Saldo 100 and 250 give 350.
                return PendingDocumentsToPay.Sum(e => e.Saldo);
            }
        }

        public decimal ReferentialPendingAmount
        {
            get
            {
                // Same sum taken over SaldoMEx instead of Saldo, and also 0 for an empty list.
                return PendingDocumentsToPay.Sum(e => e.SaldoMEx);
            }
        }

        public ObservableCollection<PendingDocumentsDto> PendingAdvancesToTake
        {
            get { return _pendingAdvancesToTake; }
            set
            {
                _pendingAdvancesToTake = value;
                OnPropertyChanged("PendingAdvancesToTake");
                // Like the pending documents, the two advance totals are derived and must be
                // announced whenever the collection is replaced.
                OnPropertyChanged("AdvancesAmount");
                OnPropertyChanged("ReferentialAdvancesAmount");
            }
        }

        public PendingDocumentsDto SelectedAdvancedToTake
        {
            get { return _selectedAdvancedToTake; }
            set
            {
                _selectedAdvancedToTake = value;
                OnPropertyChanged("SelectedAdvancedToTake");
            }
        }

        public int PendingAdvanceDatesFilterValueIndex
        {
            get { return _pendingAdvanceDatesFilterValueIndex; }
            set
            {
                _pendingAdvanceDatesFilterValueIndex = value;
                OnPropertyChanged("PendingAdvanceDatesFilterValueIndex");
                // Reloads only the advances panel with the new range. The statement panel keeps
                // its own separate range.
                LoadPendingAdvances();
            }
        }

        public decimal AdvancesAmount
        {
            get
            {
                // Sum of Saldo across the advances currently listed, and 0 when there are none.
                return PendingAdvancesToTake.Sum(e => e.Saldo);
            }
        }

        public decimal ReferentialAdvancesAmount
        {
            get
            {
                // Sum of SaldoMEx across the same advances.
                return PendingAdvancesToTake.Sum(e => e.SaldoMEx);
            }
        }

        public ObservableCollection<WithholdingDto> IVAWithholdings
        {
            get { return _ivaWithholdings; }
            set
            {
                _ivaWithholdings = value;
                // Replaced by LoadIVAWithholdings, which then resets the index and selects the
                // first row.
                OnPropertyChanged("IVAWithholdings");
            }
        }

        public WithholdingDto SelectedIVAWithholding
        {
            get { return _selectedIVAWithholding; }
            set
            {
                _selectedIVAWithholding = value;
                OnPropertyChanged("SelectedIVAWithholding");
            }
        }

        public int SelectedIVAWithholdingIndex
        {
            get { return _selectedIVAWithholdingIndex; }
            set
            {
                _selectedIVAWithholdingIndex = value;
                OnPropertyChanged("SelectedIVAWithholdingIndex");
            }
        }

        public ObservableCollection<WithholdingDto> ISLRWithholdings
        {
            get { return _islrWithholdings; }
            set
            {
                _islrWithholdings = value;
                // Replaced by LoadISLRWithholdings, which follows the same reset-and-select-first
                // rule as the IVA list.
                OnPropertyChanged("ISLRWithholdings");
            }
        }

        public WithholdingDto SelectedISLRWithholding
        {
            get { return _selectedISLRWithholding; }
            set
            {
                _selectedISLRWithholding = value;
                OnPropertyChanged("SelectedISLRWithholding");
            }
        }

        public int SelectedISLRWithholdingIndex
        {
            get { return _selectedISLRWithholdingIndex; }
            set
            {
                _selectedISLRWithholdingIndex = value;
                OnPropertyChanged("SelectedISLRWithholdingIndex");
            }
        }

        #region Propiedades Actualizables

        public string Workstation
        {
            get { return _workstation; }
            set
            {
                _workstation = value;
                OnPropertyChanged("Workstation");
            }
        }

        public string CurrentUser
        {
            get { return _currentUser; }
            set
            {
                _currentUser = value;
                OnPropertyChanged("CurrentUser");
            }
        }

        public DateTime CurrentDate
        {
            get { return _currentDate; }
            set
            {
                _currentDate = value;
                OnPropertyChanged("CurrentDate");
            }
        }

        /// <summary>
        /// Set once in the constructor from the current user's code and bound to the visibility of
        /// the configuration button.
        /// </summary>
        public bool ShowConfiguratorMenuButton
        {
            get { return _showConfiguratorMenuButton; }
            set
            {
                _showConfiguratorMenuButton = value;
                OnPropertyChanged("ShowConfiguratorMenuButton");
            }
        }

        #endregion

        /// <summary>
        /// Each command pairs an Execute method with, for most of them, a predicate method below
        /// that decides whether the bound control is enabled.
        /// </summary>
        public ICommand NextPageCommand { get; }
        public ICommand PreviousPageCommand { get; }
        public ICommand RegisterDebitNoteCommand { get; }
        public ICommand RegisterCreditNoteCommand { get; }
        public ICommand RegisterInvoicesCommand { get; }
        public ICommand OpenConfigurationCommand { get; }
        public ICommand RegisterPaysCommand { get; }
        public ICommand RegisterAdvancesCommand { get; }
        public ICommand MarkAllPriceRecalculationsCommand { get; }
        public ICommand RegisterPriceRecalculationCommand { get; }
        public ICommand CopyCodeCommand { get; }
        public ICommand EditDocumentCommand { get; }
        public ICommand DeleteIVAWithholdingCommand { get; }
        public ICommand DeleteISLRWithholdingCommand { get; }
        public ICommand ReprintDocumentOnAccountStateCommand { get; }
        public ICommand ReprintPendingDocumentsCommand { get; }
        public ICommand ReprintAdvancedPaymentsCommand { get; }
        public ICommand ReprintIVAWithholdingCommand { get; }
        public ICommand ReprintISLRWithholdingCommand { get; }

        /// <summary>
        /// Raised at the end of LoadProviderAccountState even when no provider is selected or the
        /// load failed, so a listener can react after each statement reload attempt.
        /// </summary>
        public event Action OnLoadedListViewData;

        public MainMenuViewModel(ISAESTAService saestaService, ILifetimeScope scope, INavigationService navigationService, ISAPROVService saprovService, ISACONFService saconfService, ISSUSRSService ssusrsService, ISAACXPService saacxpService, IReportService reportService, IDatabaseService databaseService)
        {
            _saestaService = saestaService;
            _scope = scope;
            _navigationService = navigationService;
            _saprovService = saprovService;
            _saconfService = saconfService;
            _ssusrsService = ssusrsService;
            _saacxpService = saacxpService;
            _reportService = reportService;
            _databaseService = databaseService;

            // The user and workstation are read synchronously before any command is created. Only
            // a user whose CodUsua is exactly "001" gets the configuration button.
            SSUSRSEntity user = _ssusrsService.GetCurrentUser();
            CurrentUser = user.Descrip;
            ShowConfiguratorMenuButton = user.CodUsua == "001";
            Workstation = saestaService.GetCurrentCodEsta();
            CurrentDate = DateTime.Now;

            // The commands that read SelectedProvider share AreProviderSelected. The configuration
            // command has no predicate, so its binding is always enabled.
            NextPageCommand = new ViewModelCommand(ExecuteNextPageCommand, CanExecuteNextPageCommand);
            PreviousPageCommand = new ViewModelCommand(ExecutePreviousPageCommand, CanExecutePreviousPageCommand);
            RegisterDebitNoteCommand = new ViewModelCommand(ExecuteRegisterDebitNoteCommand, AreProviderSelected);
            RegisterCreditNoteCommand = new ViewModelCommand(ExecuteRegisterCreditNoteCommand, AreProviderSelected);
            RegisterInvoicesCommand = new ViewModelCommand(ExecuteRegisterInvoicesCommand, AreProviderSelected);
            RegisterPaysCommand = new ViewModelCommand(ExecuteRegisterPaysCommand, AreProviderSelected);
            RegisterAdvancesCommand = new ViewModelCommand(ExecuteRegisterAdvancesCommand, AreProviderSelected);
            OpenConfigurationCommand = new ViewModelCommand(ExecuteOpenConfigurationCommand);
            CopyCodeCommand = new ViewModelCommand(ExecuteCopyCodeCommand, AreProviderSelected);
            EditDocumentCommand = new ViewModelCommand(ExecuteEditDocumentCommand, CanExecuteEditDocumentCommand);
            DeleteIVAWithholdingCommand = new ViewModelCommand(ExecuteDeleteIVAWithholdingCommand, AreIVAWithholdingSelected);
            DeleteISLRWithholdingCommand = new ViewModelCommand(ExecuteDeleteISLRWithholdingCommand, AreISLRWithholdingSelected);
            ReprintDocumentOnAccountStateCommand = new ViewModelCommand(ExecuteReprintDocumentOnAccountStateCommand, CanExecuteReprintDocumentOnAccountStateCommand);
            ReprintPendingDocumentsCommand = new ViewModelCommand(ExecuteReprintPendingDocumentsCommand, CanExecuteReprintPendingDocumentsCommand);
            ReprintAdvancedPaymentsCommand = new ViewModelCommand(ExecuteReprintAdvancedPaymentsCommand, CanExecuteReprintAdvancedPaymentsCommand);
            ReprintIVAWithholdingCommand = new ViewModelCommand(ExecuteReprintIVAWithholdingCommand, AreIVAWithholdingSelected);
            ReprintISLRWithholdingCommand = new ViewModelCommand(ExecuteReprintISLRWithholdingCommand, AreISLRWithholdingSelected);

            // Starts loading the first page without awaiting it, because a constructor cannot
            // await. Providers stays the empty initial collection until the call completes.
            SearchProviders();
        }

        /// <summary>
        /// Reprinting an advance needs a selected advance row, because the handler reads its Numero
        /// and NroUnico.
        /// </summary>
        private bool CanExecuteReprintAdvancedPaymentsCommand(object obj)
        {
            return SelectedAdvancedToTake != null;
        }

        /// <summary>
        /// Reprinting a pending document needs a selected row, because the handler reads its
        /// NroUnico.
        /// </summary>
        private bool CanExecuteReprintPendingDocumentsCommand(object obj)
        {
            return SelectedDocumentToPay != null;
        }

        private bool CanExecuteReprintDocumentOnAccountStateCommand(object obj)
        {
            return SelectedDocument != null;
        }

        /// <summary>
        /// Editing is allowed only for a top-level statement row (EsDetalle false) whose TipoDoc is
        /// "10". Any other row, and no selection at all, disables the command.
        /// </summary>
        private bool CanExecuteEditDocumentCommand(object obj)
        {
            if (SelectedDocument == null)
            {
                return false;
            }

            return SelectedDocument.EsDetalle == false && SelectedDocument.TipoDoc == "10";
        }

        private bool AreISLRWithholdingSelected(object obj)
        {
            return _selectedISLRWithholding != null;
        }

        private bool AreIVAWithholdingSelected(object obj)
        {
            return _selectedIVAWithholding != null;
        }

        /// <summary>
        /// These three checks read the backing fields directly. Each handler that depends on one of
        /// them dereferences that selection without checking it again.
        /// </summary>
        private bool AreProviderSelected(object obj)
        {
            return _selectedProvider != null;
        }

        /// <summary>
        /// Enables paging forward when the total match count exceeds one page of 30. For example,
        /// 31 matches give true and exactly 30 give false.
        /// </summary>
        private bool CanExecuteNextPageCommand(object obj)
        {
            return _recordsFound > 30;
        }

        /// <summary>
        /// Page zero is the first page, so going back is allowed only from page 1 onward.
        /// </summary>
        private bool CanExecutePreviousPageCommand(object obj)
        {
            return _currentPageIndex > 0;
        }

        /// <summary>
        /// Picks a report template from the selected row's TipoDoc, loads it, points its first data
        /// connection at the application database, and shows the prepared report for that one
        /// document. Several types share the same template name.
        /// </summary>
        private async void ExecuteReprintDocumentOnAccountStateCommand(object obj)
        {
            string documentName = string.Empty;

            switch (SelectedDocument.TipoDoc)
            {
                case "10":
                    documentName = "CXP_Comprobante_NC";
                    break;
                case "20":
                    documentName = "Comprobante_RetISLR";
                    break;
                case "21":
                    documentName = "CXP_Comprobante_ND";
                    break;
                case "30":
                    documentName = "CXP_Comprobante_NC";
                    break;
                case "41":
                    documentName = "CXP_Comprobante_PAG";
                    break;
                case "60":
                    documentName = "CXP_Comprobante_NC";
                    break;
                case "70":
                    documentName = "CXP_Comprobante_NC";
                    break;
                case "81":
                    documentName = "Comprobante_RetIVA";
                    break;
            }

            (ReportEntity? report, bool success, string message) = await _reportService.GetReportByName(documentName);

            // success false means the lookup itself failed and message says why. success true with
            // a null report means no template with that name exists. The two cases get different
            // error boxes.
            if (success)
            {
                if (report != null)
                {
                    Report fastReport = new Report();
                    fastReport.FileName = report.Name;
                    fastReport.LoadFromString(report.Report);
                    // The template's stored connection is replaced with the one from
                    // IDatabaseService, so the report reads the same database as the rest of the
                    // screen. The template must define at least one connection, or indexing [0]
                    // throws.
                    fastReport.Dictionary.Connections[0].ConnectionString = _databaseService.GetConnectionString();

                    // Rows with TipoDoc 81 or 20 are identified to the report by their Numero
                    // through the NumeroR parameter. Every other type is identified by NroUnico.
                    if (SelectedDocument.TipoDoc == "81" || SelectedDocument.TipoDoc == "20")
                    {
                        fastReport.SetParameterValue("NumeroR", SelectedDocument.Numero);
                    }
                    else
                    {
                        fastReport.SetParameterValue("NroUnico", SelectedDocument.NroUnico);
                    }

                    // Prepare builds the report pages from the data before Show displays them, so
                    // the parameter must be set before this call.
                    fastReport.Prepare();
                    fastReport.Show();
                }
                else
                {
                    System.Windows.Forms.MessageBox.Show($"Reporte {documentName} no encontrado", "ERROR", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                }
            }
            else
            {
                System.Windows.Forms.MessageBox.Show($"Error al cargar el reporte {documentName}: {message}", "ERROR", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Always uses the CXP_Comprobante_NC template, passing the selected pending document's
        /// NroUnico as the only parameter.
        /// </summary>
        private async void ExecuteReprintPendingDocumentsCommand(object obj)
        {
            string documentName = "CXP_Comprobante_NC";

            (ReportEntity? report, bool success, string message) = await _reportService.GetReportByName(documentName);

            if (success)
            {
                if (report != null)
                {
                    Report fastReport = new Report();
                    fastReport.FileName = report.Name;
                    fastReport.LoadFromString(report.Report);
                    fastReport.Dictionary.Connections[0].ConnectionString = _databaseService.GetConnectionString();
                    fastReport.SetParameterValue("NroUnico", SelectedDocumentToPay.NroUnico);
                    fastReport.Prepare();
                    fastReport.Show();
                }
                else
                {
                    System.Windows.Forms.MessageBox.Show($"Reporte {documentName} no encontrado", "ERROR", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                }
            }
            else
            {
                System.Windows.Forms.MessageBox.Show($"Error al cargar el reporte {documentName}: {message}", "ERROR", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
        }

        private async void ExecuteReprintAdvancedPaymentsCommand(object obj)
        {
            string documentName = string.Empty;

            // An advance whose Numero begins with "N/C" prints with the credit-note template, and
            // any other number uses the advance template. Both are keyed by NroUnico.
            if (SelectedAdvancedToTake.Numero.StartsWith("N/C"))
            {
                documentName = "CXP_Comprobante_NC";
            }
            else
            {
                documentName = "CXP_Comprobante_ANT";
            }

            (ReportEntity? report, bool success, string message) = await _reportService.GetReportByName(documentName);

            if (success)
            {
                if (report != null)
                {
                    Report fastReport = new Report();
                    fastReport.FileName = report.Name;
                    fastReport.LoadFromString(report.Report);
                    fastReport.Dictionary.Connections[0].ConnectionString = _databaseService.GetConnectionString();
                    fastReport.SetParameterValue("NroUnico", SelectedAdvancedToTake.NroUnico);
                    fastReport.Prepare();
                    fastReport.Show();
                }
                else
                {
                    System.Windows.Forms.MessageBox.Show($"Reporte {documentName} no encontrado", "ERROR", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                }
            }
            else
            {
                System.Windows.Forms.MessageBox.Show($"Error al cargar el reporte {documentName}: {message}", "ERROR", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Loads the full detail of the selected invoice by its NroUnico and passes it to a freshly
        /// resolved DocumentDetailViewModel through Initialize, then opens that as a dialog. The
        /// dialog result is not checked, and no list is reloaded afterwards.
        /// </summary>
        private async void ExecuteEditDocumentCommand(object obj)
        {
            (DocumentDetailedDto document, bool success, string message) = await _saacxpService.GetInvoicesDetail(SelectedDocument.NroUnico);

            if (success)
            {
                var viewModel = _scope.ResolveNamed<DocumentDetailViewModel>("DocumentDetailViewModel");
                viewModel.Initialize(document);
                _navigationService.NavigateToDialog("DocumentDetailView", viewModel);
            }
            else
            {
                System.Windows.Forms.MessageBox.Show($"Ocurrió un error al cargar la información del documento: {message}", "Error al cargar los datos", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
        }

        private void ExecuteNextPageCommand(object obj)
        {
            // Moves one page forward and starts the search without awaiting it, so the list
            // updates when the query returns.
            _currentPageIndex++;
            SearchProviders();
        }

        private void ExecutePreviousPageCommand(object obj)
        {
            // Moves one page back. The predicate keeps the index from going below zero as long as
            // the control honours CanExecute.
            _currentPageIndex--;
            SearchProviders();
        }

        /// <summary>
        /// Acts only when the provider's Saldo is positive. With a zero or negative balance the
        /// command does nothing and shows no message.
        /// </summary>
        private async void ExecuteRegisterDebitNoteCommand(object obj)
        {
            if (_selectedProvider.Saldo > 0)
            {
                // The dialog's view model is loaded with the provider's open documents first, and
                // Initialize(1) is applied afterwards. An empty or null message from the load
                // means it succeeded.
                PendingDocumentsViewModel viewModel = (PendingDocumentsViewModel)_scope.ResolveNamed<object>("PendingDocumentsViewModel");
                string message = await viewModel.LoadPendingDocuments(SelectedProvider.CodProv);

                viewModel.Initialize(1);

                if (string.IsNullOrEmpty(message))
                {
                    // Only a true dialog result refreshes the screen. The code is copied before
                    // the search because SearchProviders replaces Providers, and the old
                    // SelectedProvider object is not part of the new collection.
                    if (_navigationService.NavigateToDialog("PendingDocumentsView", viewModel) == true)
                    {
                        string codProv = SelectedProvider.CodProv;
                        await SearchProviders();
                        // Reselecting by code runs the SelectedProvider setter and reloads every
                        // panel. If no provider on the reloaded page has that code, FirstOrDefault
                        // yields null, no panel reloads, and IndexOf returns -1.
                        SelectedProvider = Providers.FirstOrDefault(e => e.CodProv == codProv);
                        SelectedProviderIndex = Providers.IndexOf(SelectedProvider);
                    }
                }
                else
                {
                    System.Windows.Forms.MessageBox.Show($"Error al cargar los documentos pendientes: {message}", "ERROR", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// Credit notes and invoices share CreditNotesViewModel. This command passes 1 to
        /// Initialize and the invoice command passes 0. The exchange rate and provider code are
        /// assigned before Initialize in both.
        /// </summary>
        private async void ExecuteRegisterCreditNoteCommand(object obj)
        {
            CreditNotesViewModel viewModel = (CreditNotesViewModel)_scope.ResolveNamed<object>("CreditNotesViewModel");
            viewModel.ExchangeRate = await _saconfService.GetCurrentExchangedRate();
            viewModel.CodProv = SelectedProvider.CodProv;
            viewModel.Initialize(1);

            if (_navigationService.NavigateToDialog("CreditNotesView", viewModel) == true)
            {
                string codProv = SelectedProvider.CodProv;
                await SearchProviders();
                SelectedProvider = Providers.FirstOrDefault(e => e.CodProv == codProv);
                SelectedProviderIndex = Providers.IndexOf(SelectedProvider);
            }
        }

        /// <summary>
        /// Same flow as the credit-note command, except that Initialize receives 0. A true dialog
        /// result triggers the refresh-and-reselect sequence.
        /// </summary>
        private async void ExecuteRegisterInvoicesCommand(object obj)
        {
            CreditNotesViewModel viewModel = (CreditNotesViewModel)_scope.ResolveNamed<object>("CreditNotesViewModel");
            viewModel.ExchangeRate = await _saconfService.GetCurrentExchangedRate();
            viewModel.CodProv = SelectedProvider.CodProv;
            viewModel.Initialize(0);

            if (_navigationService.NavigateToDialog("CreditNotesView", viewModel) == true)
            {
                string codProv = SelectedProvider.CodProv;
                await SearchProviders();
                SelectedProvider = Providers.FirstOrDefault(e => e.CodProv == codProv);
                SelectedProviderIndex = Providers.IndexOf(SelectedProvider);
            }
        }

        private void ExecuteCopyCodeCommand(object obj)
        {
            // Copies the selected provider's code as plain text to the Windows clipboard.
            System.Windows.Clipboard.SetText(SelectedProvider.CodProv);
        }

        /// <summary>
        /// Opens the configuration dialog. Its result is ignored and nothing on this screen is
        /// reloaded.
        /// </summary>
        private void ExecuteOpenConfigurationCommand(object obj)
        {
            ConfiguratorViewModel viewModel = _scope.ResolveNamed<ConfiguratorViewModel>("ConfiguratorViewModel");
            _navigationService.NavigateToDialog("ConfiguratorView", viewModel);
        }

        /// <summary>
        /// Same balance gate and pending-documents dialog as the debit-note command, but this path
        /// opens the loaded view model without calling Initialize.
        /// </summary>
        private async void ExecuteRegisterPaysCommand(object obj)
        {
            if (_selectedProvider.Saldo > 0)
            {
                PendingDocumentsViewModel viewModel = (PendingDocumentsViewModel)_scope.ResolveNamed<object>("PendingDocumentsViewModel");
                string message = await viewModel.LoadPendingDocuments(SelectedProvider.CodProv);

                if (string.IsNullOrEmpty(message))
                {
                    if (_navigationService.NavigateToDialog("PendingDocumentsView", viewModel) == true)
                    {
                        string codProv = SelectedProvider.CodProv;
                        await SearchProviders();
                        SelectedProvider = Providers.FirstOrDefault(e => e.CodProv == codProv);
                        SelectedProviderIndex = Providers.IndexOf(SelectedProvider);
                    }
                }
                else
                {
                    System.Windows.Forms.MessageBox.Show($"Error al cargar los documentos pendientes: {message}", "ERROR", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// The view model's async Initialize for the provider completes before the exchange rate is
        /// assigned and the dialog opens. A true result refreshes and reselects the provider.
        /// </summary>
        private async void ExecuteRegisterAdvancesCommand(object obj)
        {
            await _saconfService.GetCurrentExchangedRate();
            CompleteAdvancePayViewModel viewModel = (CompleteAdvancePayViewModel)_scope.ResolveNamed<object>("CompleteAdvancePayViewModel");
            await viewModel.Initialize(SelectedProvider.CodProv);
            viewModel.ActualExchangeRate = await _saconfService.GetCurrentExchangedRate();

            if (_navigationService.NavigateToDialog("CompleteAdvancePayView", viewModel) == true)
            {
                string codProv = SelectedProvider.CodProv;
                await SearchProviders();
                SelectedProvider = Providers.FirstOrDefault(e => e.CodProv == codProv);
                SelectedProviderIndex = Providers.IndexOf(SelectedProvider);
            }
        }

        /// <summary>
        /// Asks for confirmation in a Yes/No box. Any answer other than Yes leaves the withholding
        /// untouched.
        /// </summary>
        private async void ExecuteDeleteIVAWithholdingCommand(object obj)
        {
            var resultMessageBox = System.Windows.Forms.MessageBox.Show($"¿Está seguro de eliminar la retención de IVA nro. {SelectedIVAWithholding.WithholdingNumber}?", "Confirmar eliminación", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Warning);

            if (resultMessageBox == System.Windows.Forms.DialogResult.Yes)
            {
                (bool success, string message) = await _saacxpService.ReverseIVAWithholding(SelectedIVAWithholding.WithholdingNumber);

                // After a successful reversal the user is told, then the provider list is searched
                // again and the provider reselected. That reloads the IVA withholding list along
                // with the other panels.
                if (success)
                {
                    System.Windows.Forms.MessageBox.Show($"Retención de IVA nro. {SelectedIVAWithholding.WithholdingNumber} eliminada correctamente.", "Operación exitosa", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
                    string codProv = SelectedProvider.CodProv;
                    await SearchProviders();
                    SelectedProvider = Providers.FirstOrDefault(e => e.CodProv == codProv);
                    SelectedProviderIndex = Providers.IndexOf(SelectedProvider);
                }
                else
                {
                    System.Windows.Forms.MessageBox.Show($"Error al eliminar la retención de IVA: {message}", "ERROR", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// Always prints the Comprobante_RetIVA template, with NumeroR set to the selected
        /// withholding's number. Exceptions thrown while loading, preparing or showing the report
        /// are caught and shown in a message box.
        /// </summary>
        private async void ExecuteReprintIVAWithholdingCommand(object obj)
        {
            (ReportEntity? report, bool success, string message) = await _reportService.GetReportByName("Comprobante_RetIVA");

            if (success)
            {
                if (report != null)
                {
                    try
                    {
                        Report fastReport = new Report();
                        fastReport.FileName = report.Name;
                        fastReport.LoadFromString(report.Report);
                        fastReport.Dictionary.Connections[0].ConnectionString = _databaseService.GetConnectionString();
                        fastReport.SetParameterValue("NumeroR", SelectedIVAWithholding.WithholdingNumber);
                        fastReport.Prepare();
                        fastReport.Show();
                    }
                    catch (Exception ex)
                    {
                        System.Windows.Forms.MessageBox.Show("Error al cargar el reporte: " + ex.Message, "ERROR", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                    }
                }
                else
                {
                    System.Windows.Forms.MessageBox.Show($"Reporte Comprobante_RetIVA no encontrado", "ERROR", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                }
            }
            else
            {
                System.Windows.Forms.MessageBox.Show($"Error al cargar el reporte: {message}", "ERROR", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Same confirm, reverse and refresh sequence as the IVA deletion, applied to the selected
        /// ISLR withholding through ReverseISLRWithholding.
        /// </summary>
        private async void ExecuteDeleteISLRWithholdingCommand(object obj)
        {
            var resultMessageBox = System.Windows.Forms.MessageBox.Show($"¿Está seguro de eliminar la retención de ISLR nro. {SelectedISLRWithholding.WithholdingNumber}?", "Confirmar eliminación", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Warning);

            if (resultMessageBox == System.Windows.Forms.DialogResult.Yes)
            {
                (bool success, string message) = await _saacxpService.ReverseISLRWithholding(SelectedISLRWithholding.WithholdingNumber);

                if (success)
                {
                    System.Windows.Forms.MessageBox.Show($"Retención de ISLR nro. {SelectedISLRWithholding.WithholdingNumber} eliminada correctamente.", "Operación exitosa", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
                    string codProv = SelectedProvider.CodProv;
                    await SearchProviders();
                    SelectedProvider = Providers.FirstOrDefault(e => e.CodProv == codProv);
                    SelectedProviderIndex = Providers.IndexOf(SelectedProvider);
                }
                else
                {
                    System.Windows.Forms.MessageBox.Show($"Error al eliminar la retención de ISLR: {message}", "ERROR", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// Prints the Comprobante_RetISLR template keyed by NumeroR, with the same lookup checks
        /// and exception handling as the IVA reprint.
        /// </summary>
        private async void ExecuteReprintISLRWithholdingCommand(object obj)
        {
            (ReportEntity? report, bool success, string message) = await _reportService.GetReportByName("Comprobante_RetISLR");

            if (success)
            {
                if (report != null)
                {
                    try
                    {
                        Report fastReport = new Report();
                        fastReport.FileName = report.Name;
                        fastReport.LoadFromString(report.Report);
                        fastReport.Dictionary.Connections[0].ConnectionString = _databaseService.GetConnectionString();
                        fastReport.SetParameterValue("NumeroR", SelectedISLRWithholding.WithholdingNumber);
                        fastReport.Prepare();
                        fastReport.Show();
                    }
                    catch (Exception ex)
                    {
                        System.Windows.Forms.MessageBox.Show("Error al cargar el reporte: " + ex.Message, "ERROR", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                    }
                }
                else
                {
                    System.Windows.Forms.MessageBox.Show($"Reporte Comprobante_RetISLR no encontrado", "ERROR", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                }
            }
            else
            {
                System.Windows.Forms.MessageBox.Show($"Error al cargar el reporte: {message}", "ERROR", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Fetches one page of 30 providers matching Filter and OnlyWithBalance, skipping
        /// _currentPageIndex * 30 rows. For example, page 3 skips 90 rows and asks for rows 91 to
        /// 120. It returns a Task so the refresh paths can await it before reselecting.
        /// </summary>
        public async Task SearchProviders()
        {
            (ObservableCollection<SAPROVEntity> providers, int quantity, bool success, string message) = await _saprovService.GetAllWithFilterAsync(Filter, OnlyWithBalance, (_currentPageIndex * 30), 30);

            if (success)
            {
                // Replacing the collection object raises a single Providers change. The record
                // count is stored only on success, so a failed search keeps both the old page and
                // the old count.
                Providers = providers;
                _recordsFound = quantity;
            }
            else
            {
                System.Windows.Forms.MessageBox.Show($"Error al cargar la lista de clientes: {message}", "ERROR", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Starts from midnight on the first day of the current month, moves back by the chosen
        /// range, and asks for the statement from there to now. For example, index 1 on any day of
        /// a month starts on the first day of the month three months earlier.
        /// </summary>
        public async void LoadProviderAccountState()
        {
            if (SelectedProvider != null)
            {
                DateTime desde = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1, 0, 0, 0, 0);

                switch (AccountStateDatesFilterValueIndex)
                {
                    case 1:
                        desde = desde.AddMonths(-3);
                        break;
                    case 2:
                        desde = desde.AddMonths(-6);
                        break;
                    case 3:
                        desde = desde.AddMonths(-9);
                        break;
                    case 4:
                        desde = desde.AddMonths(-12);
                        break;
                    case 5:
                        desde = desde.AddMonths(-500);
                        break;
                }

                (ICollection<AccountStateDto>? accountState, bool success, string message) = await _saacxpService.GetAccountState(SelectedProvider.CodProv, desde, DateTime.Now);

                if (success)
                {
                    // A successful call that returns a null collection leaves the previous
                    // statement on screen.
                    if (accountState != null)
                    {
                        AccountState = new ObservableCollection<AccountStateDto>(accountState);

                        // Only the false case is applied to new rows. When the flag is true, rows
                        // keep whatever MostrarEnDolares value the service gave them.
                        if (ShowAccountStateInDollars == false)
                        {
                            foreach (AccountStateDto d in AccountState)
                            {
                                d.MostrarEnDolares = false;
                            }
                        }
                    }
                }
                else
                {
                    System.Windows.Forms.MessageBox.Show($"Error al cargar el estado de cuenta del cliente: {message}", "ERROR", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                }
            }

            // Runs even when no provider is selected or the load failed.
            OnLoadedListViewData?.Invoke();
        }

        /// <summary>
        /// Replaces PendingDocumentsToPay, whose setter also announces PendingAmount and
        /// ReferentialPendingAmount. A failed load or a null result keeps the previous list and
        /// totals.
        /// </summary>
        public async void LoadPendingDocuments()
        {
            if (SelectedProvider != null)
            {
                (ICollection<PendingDocumentsDto>? documents, bool success, string message) = await _saacxpService.GetDocumentsPendingToPay(SelectedProvider.CodProv);

                if (success)
                {
                    if (documents != null)
                    {
                        PendingDocumentsToPay = new ObservableCollection<PendingDocumentsDto>(documents);
                    }
                }
                else
                {
                    System.Windows.Forms.MessageBox.Show($"Error al cargar los documentos por pagar del cliente: {message}", "ERROR", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                }
            }
        }
        /// <summary>
        /// Uses the same date rule as the account statement, driven by
        /// PendingAdvanceDatesFilterValueIndex. The result replaces PendingAdvancesToTake and so
        /// refreshes both advance totals.
        /// </summary>
        public async void LoadPendingAdvances()
        {
            if (SelectedProvider != null)
            {
                DateTime desde = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1, 0, 0, 0, 0);

                switch (PendingAdvanceDatesFilterValueIndex)
                {
                    case 1:
                        desde = desde.AddMonths(-3);
                        break;
                    case 2:
                        desde = desde.AddMonths(-6);
                        break;
                    case 3:
                        desde = desde.AddMonths(-9);
                        break;
                    case 4:
                        desde = desde.AddMonths(-12);
                        break;
                    case 5:
                        desde = desde.AddMonths(-500);
                        break;
                }

                (ICollection<PendingDocumentsDto>? documents, bool success, string message) = await _saacxpService.GetAdvancesPendingToTake(SelectedProvider.CodProv, desde, DateTime.Now);

                if (success)
                {
                    if (documents != null)
                    {
                        PendingAdvancesToTake = new ObservableCollection<PendingDocumentsDto>(documents);
                    }
                }
                else
                {
                    System.Windows.Forms.MessageBox.Show($"Error al cargar los adelantos del cliente: {message}", "ERROR", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// Replaces the IVA list, resets its index to 0 and selects the first row when there is
        /// one, so the delete and reprint commands have a target as soon as a provider is chosen.
        /// </summary>
        public async void LoadIVAWithholdings()
        {
            if (SelectedProvider != null)
            {
                (ICollection<WithholdingDto>? withholdings, bool success, string message) = await _saacxpService.GetIVAWithholdingsByCodProv(SelectedProvider.CodProv);

                if (success)
                {
                    if (withholdings != null)
                    {
                        IVAWithholdings = new ObservableCollection<WithholdingDto>(withholdings);
                        // With an empty list the index is still set to 0, and
                        // SelectedIVAWithholding keeps whatever value it had before.
                        SelectedIVAWithholdingIndex = 0;

                        if (IVAWithholdings.Count > 0)
                        {
                            SelectedIVAWithholding = IVAWithholdings[0];
                        }
                    }
                }
                else
                {
                    System.Windows.Forms.MessageBox.Show($"Error al cargar las retenciones de IVA del proveedor: {message}", "ERROR", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// Mirrors LoadIVAWithholdings for the ISLR list: it replaces the collection, resets the
        /// index and selects the first row when one exists.
        /// </summary>
        public async void LoadISLRWithholdings()
        {
            if (SelectedProvider != null)
            {
                (ICollection<WithholdingDto>? withholdings, bool success, string message) = await _saacxpService.GetISLRWithholdingsByCodProv(SelectedProvider.CodProv);

                if (success)
                {
                    if (withholdings != null)
                    {
                        ISLRWithholdings = new ObservableCollection<WithholdingDto>(withholdings);
                        // As with the IVA list, an empty result still sets the index to 0 and
                        // leaves SelectedISLRWithholding unchanged.
                        SelectedISLRWithholdingIndex = 0;

                        if (ISLRWithholdings.Count > 0)
                        {
                            SelectedISLRWithholding = ISLRWithholdings[0];
                        }
                    }
                }
                else
                {
                    System.Windows.Forms.MessageBox.Show($"Error al cargar las retenciones de IVA del proveedor: {message}", "ERROR", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                }
            }
        }
    }
}
