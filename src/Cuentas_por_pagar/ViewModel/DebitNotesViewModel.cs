/*
 * Backs a WPF window that registers a debit note against a supplier's invoices, then optionally
 * previews the printed vouchers. The window binds to the document fields and to InvoicesToPay, and
 * the totals and exchange figures are summed from that collection on each read. Initialize must be
 * called first so the supplier code is known. The complete command builds a CxCPayDto, sends it to
 * the payables service, and on success loads one to three FastReport templates into a single
 * combined preview. Notes and the operation type are picked in child dialogs resolved from the
 * Autofac scope, and their results are copied back only when the dialog reports OperationComplete.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Autofac;
using Cuentas_por_pagar.NavigationService;
using Cuentas_por_pagar.ViewModel.Search;
using Entities.APPDtos.CXC;
using Entities.SAINTEntities;
using FastReport;
using MessageBox = System.Windows.Forms.MessageBox;
using MessageBoxButtons = System.Windows.Forms.MessageBoxButtons;
using MessageBoxIcon = System.Windows.Forms.MessageBoxIcon;
using Services.SACONFService;
using Services.SAACXPService;
using Services.SAESTAService;
using Services.SSUSRSService;
using Services.SAOPERService;
using Services.DatabaseService;
using Services.ReportService;

namespace Cuentas_por_pagar.ViewModel
{
    class DebitNotesViewModel : ViewModelBase
    {
        public string NumeroD
        {
            get => _numeroD;
            set
            {
                _numeroD = value;
                OnPropertyChanged(nameof(NumeroD));
            }
        }
        public string NroCtrol
        {
            get => _nroCtrol;
            set
            {
                _nroCtrol = value;
                OnPropertyChanged(nameof(NroCtrol));
            }
        }

        public string DocumentDetail
        {
            get => _documentDetail;
            set
            {
                _documentDetail = value;
                OnPropertyChanged(nameof(DocumentDetail));
            }
        }

        public DateTime OperationDate
        {
            get => _operationDate;
            set
            {
                _operationDate = value;
                OnPropertyChanged(nameof(OperationDate));
            }
        }
        public ObservableCollection<CxCPayDetailedDto> InvoicesToPay
        {
            get => _invoicesToPay;
            set
            {
                _invoicesToPay = value;
                OnPropertyChanged(nameof(InvoicesToPay));
            }
        }

        /// <summary>
        /// Changing this flag also overwrites the flag on every invoice currently in InvoicesToPay,
        /// so all invoices follow the window-level choice. Invoices added later keep their own
        /// value until the flag is set again.
        /// </summary>
        public bool ApplyExchangeDifference
        {
            get => _applyExchangeDifference;
            set
            {
                _applyExchangeDifference = value;

                //actualizamos el ApplyExchangeDifference de cada factura que se esta pagando
                foreach (var invoiceToPay in InvoicesToPay)
                {
                    invoiceToPay.ApplyExchangeDifference = value;
                }

                // TotalAmountToPay is also raised here because the per-invoice totals depend on
                // the flag, and a bound total would otherwise show the old value.
                OnPropertyChanged(nameof(ApplyExchangeDifference));
                OnPropertyChanged(nameof(TotalAmountToPay));
            }
        }

        public decimal AmountToPay => InvoicesToPay.Sum(e => e.AmountToPay);
        public decimal ReferentialAmountToPay => InvoicesToPay.Sum(e => e.ReferentialAmountToPay);

        /// <summary>
        /// This is a weighted average rate, because it divides summed amounts rather than averaging
        /// per-invoice rates. For example, invoices of 600 and 400 with referential amounts of 20
        /// and 5 give 1000 / 25 = 40.
        /// </summary>
        public decimal ExchangeRate => AmountToPay / ReferentialAmountToPay;

        public decimal ExchangeDifference => InvoicesToPay.Sum(e => e.ExchangeDifference);

        public decimal ActualExchangeRate
        {
            // Returns the first invoice's rate, or 0 when there are no invoices. This stands for
            // the whole list because the setter writes the same value to every invoice.
            get => InvoicesToPay.Select(e => e.ActualExchangeRate).FirstOrDefault();
            set
            {
                foreach (var invoiceToPay in InvoicesToPay)
                {
                    invoiceToPay.ActualExchangeRate = value;
                }

                // The setter raises the derived totals rather than ActualExchangeRate itself,
                // since the difference and the total are what change on the invoices.
                OnPropertyChanged(nameof(ExchangeDifference));
                OnPropertyChanged(nameof(TotalAmountToPay));
            }
        }

        public decimal TotalAmountToPay => InvoicesToPay.Sum(e => e.TotalAmountToPay);

        public SAOPEREntity OperationType
        {
            get => _operationType;
            set
            {
                _operationType = value;
                OnPropertyChanged(nameof(OperationType));
            }
        }

        public string CodOper
        {
            get => _codOper;
            set
            {
                _codOper = value;
                OnPropertyChanged(nameof(CodOper));
            }
        }
        public bool OperationTypeAreRequired
        {
            get => _operationTypeAreRequired;
            set
            {
                _operationTypeAreRequired = value;
                OnPropertyChanged(nameof(OperationTypeAreRequired));
            }
        }

        public bool PrintVoucher
        {
            get => _printVoucher;
            set
            {
                _printVoucher = value;
                OnPropertyChanged(nameof(PrintVoucher));
                // The visibility of the differential button depends on PrintVoucher, so it has to
                // be re-raised whenever PrintVoucher changes.
                OnPropertyChanged(nameof(ShowPrintExchangeRateDifferentialButton));
            }
        }
        public bool PrintExchangeRateDifferential
        {
            get => _printExchangeRateDifferential;
            set
            {
                _printExchangeRateDifferential = value;
                OnPropertyChanged(nameof(PrintExchangeRateDifferential));
            }
        }

        /// <summary>
        /// The button is shown only when vouchers will be printed and the invoices carry a non-zero
        /// exchange difference, whether positive or negative.
        /// </summary>
        public bool ShowPrintExchangeRateDifferentialButton => PrintVoucher && ExchangeDifference != decimal.Zero;

        /// <summary>
        /// Raised after a debit note is registered successfully, so the view can close itself.
        /// Nothing subscribes to it from this class.
        /// </summary>
        public event Action CloseWindow;

        //commands
        public ICommand SearchVendorCommand { get; }
        public ICommand SearchOperationTypeCommand { get; }
        public ICommand CompleteOperationCommand { get; }
        public ICommand EditNotesCommand { get; }

        /// <summary>
        /// Set by Initialize and sent as CodBene, the beneficiary of the debit note.
        /// </summary>
        private string _codProv;
        private string _numeroD;
        private string _nroCtrol;
        private string _documentDetail;
        /// <summary>
        /// New notes default to the moment the view model is created, not to the moment the note is
        /// completed.
        /// </summary>
        private DateTime _operationDate = DateTime.Now;
        private ObservableCollection<CxCPayDetailedDto> _invoicesToPay = new ObservableCollection<CxCPayDetailedDto>();
        private bool _applyExchangeDifference = true;
        private SAOPEREntity _operationType;
        private string _codOper;
        private bool _operationTypeAreRequired;
        /// <summary>
        /// The ten note fields are kept privately and are only changed through the notes dialog in
        /// ExecuteEditNotesCommand.
        /// </summary>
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
        private bool _printVoucher;
        private bool _printExchangeRateDifferential;

        private readonly ILifetimeScope _scope;
        private readonly ISACONFService _saconfService;
        private readonly INavigationService _navigationService;
        private readonly ISAACXPService _saacxpService;
        private readonly ISAESTAService _saestaService;
        private readonly ISSUSRSService _ssusrsService;
        private readonly ISAOPERService _saoperService;
        private readonly IDatabaseService _databaseService;
        private readonly IReportService _reportService;


        public DebitNotesViewModel(ILifetimeScope scope, ISACONFService saconfService, INavigationService navigationService, ISAOPERService saoperService, ISAESTAService saestaService, ISSUSRSService ssusrsService, ISAACXPService saacxpService, IDatabaseService databaseService, IReportService reportService)
        {
            _scope = scope;
            _saconfService = saconfService;
            _navigationService = navigationService;
            _saoperService = saoperService;
            _saestaService = saestaService;
            _ssusrsService = ssusrsService;
            _saacxpService = saacxpService;
            _databaseService = databaseService;
            _reportService = reportService;

            SearchOperationTypeCommand = new ViewModelCommand(ExecuteSearchOperationTypeCommand);
            // The complete command is gated by CanExecuteCompleteOperationCommand, which also
            // checks the in-progress flag declared below.
            CompleteOperationCommand = new ViewModelCommand(ExecuteCompleteOperationCommand, CanExecuteCompleteOperationCommand);
            EditNotesCommand = new ViewModelCommand(ExecuteEditNotesCommand);
        }

        /// <summary>
        /// Only stores the supplier code. It must run before the complete command, or CodBene is
        /// sent as null.
        /// </summary>
        public async Task Initialize(string codProv)
        {
            _codProv = codProv;
        }

        /// <summary>
        /// Cleared while a registration is running, so the complete command cannot be fired twice
        /// during the await.
        /// </summary>
        private bool _canPressCompleteButton = true;
        /// <summary>
        /// Requires NumeroD, DocumentDetail and NroCtrol to be non-empty and no registration to be
        /// in progress. An operation type is then needed only when OperationTypeAreRequired is
        /// true. For example, with all three texts filled in, no type chosen and the flag false,
        /// the command is enabled.
        /// </summary>
        private bool CanExecuteCompleteOperationCommand(object obj)
        {
            if (!string.IsNullOrEmpty(NumeroD) && !string.IsNullOrEmpty(DocumentDetail) && !string.IsNullOrEmpty(NroCtrol) && _canPressCompleteButton)
            {
                if (OperationType != null || !OperationTypeAreRequired)
                {
                    return true;
                }
            }

            return false;
        }

        private async void ExecuteCompleteOperationCommand(object obj)
        {
            // Disables the command before the first await. It is restored at the end whether the
            // registration succeeded or failed.
            _canPressCompleteButton = false;

            //Creamos un objeto con los datos para registrar la nota de débito
            CxCPayDto payData = new CxCPayDto()
            {
                CodBene = _codProv,
                CodEsta = _saestaService.GetCurrentCodEsta(),
                CodOper = OperationType?.CodOper,
                CodUsua = _ssusrsService.GetCurrentUser().CodUsua,
                CodVend = null,
                Document = DocumentDetail,
                IVAWithholdingNumber = string.Empty,
                IVAWithholdingDate = DateTime.Now,
                ExchangeRate = ActualExchangeRate,
                FechaE = OperationDate,
                NumeroD = NumeroD,
                NroCtrol = NroCtrol,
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
                PaymentDetailed = InvoicesToPay
            };

            (int debitNoteOperationNroUnico, int? exchangeRateOperationNroUnico, bool debitNoteOperationSucceeded, string message) = await _saacxpService.RegisterDebitNote(payData);

            // The service returns the debit note's NroUnico and, when a second exchange-difference
            // operation was created, that operation's NroUnico. It also returns a success flag and
            // an error message.
            if (debitNoteOperationSucceeded)
            {
                MessageBox.Show("Nota de débito registrada!", "Operación completada", MessageBoxButtons.OK, MessageBoxIcon.Information);

                // Crear un nuevo reporte maestro
                Report reportMaster = new Report();

                // Each loaded template is later prepared with append set to true, so their pages
                // build up in this one report and appear together in a single preview.
                reportMaster.Prepare();

                // Definir los reportes a cargar y sus respectivas condiciones de carga
                var reportsToLoad = new List<(string ReportName, bool ShouldLoad, int ParameterIndex)>
                {
                    ("CXP_Comprobante_ND", PrintVoucher, 0),
                    ("CXP_Comprobante_NC", PrintVoucher && exchangeRateOperationNroUnico.HasValue && payData.ExchangeDifference > decimal.Zero, 1),
                    ("CXP_Comprobante_ND", PrintVoucher && exchangeRateOperationNroUnico.HasValue && payData.ExchangeDifference < decimal.Zero, 2)
                };

                // The entries run in list order. The debit note voucher comes first whenever
                // PrintVoucher is set. The exchange-difference voucher is added only when the
                // service returned its NroUnico, as a credit-note template for a positive
                // payData.ExchangeDifference or a debit-note template for a negative one. A zero
                // difference adds no second voucher.
                foreach (var report in reportsToLoad)
                {
                    if (!report.ShouldLoad)
                    {
                        continue;
                    }

                    (var reportEntity, var success, var errorMessage) = await _reportService.GetReportByName(report.ReportName);

                    // A failed lookup and a missing template each show an error and skip only that
                    // report. The remaining reports still load, and the note stays registered.
                    if (success)
                    {
                        if (reportEntity != null)
                        {
                            // Configurar el reporte maestro con los datos del reporte actual
                            reportMaster.FileName = reportEntity.Name;
                            // Loading a new template replaces the report definition, but the pages
                            // already prepared are kept because of the append flag used below.
                            reportMaster.LoadFromString(reportEntity.Report);

                            // The template must define at least one connection. Its stored
                            // connection string is replaced with the application's current one
                            // before the data is prepared.
                            reportMaster.Dictionary.Connections[0].ConnectionString = _databaseService.GetConnectionString();

                            //pasamos el nrounico para que salga correctamente el voucher
                            int? nroUnico = report.ParameterIndex == 0 ? debitNoteOperationNroUnico : exchangeRateOperationNroUnico;
                            // ParameterIndex 0 selects the debit note's own NroUnico. Indices 1
                            // and 2 select the exchange-difference operation's NroUnico.
                            reportMaster.SetParameterValue("NroUnico", nroUnico);

                            reportMaster.Prepare(true);
                        }
                        else
                        {
                            MessageBox.Show($"Reporte {report.ReportName} no encontrado", "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                    }
                    else
                    {
                        MessageBox.Show($"Error al cargar el reporte {report.ReportName}: {errorMessage}", "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }

                // Mostrar el reporte maestro
                if (reportMaster.Pages.Count > 0)
                {
                    // No preview opens when PrintVoucher is false or no template loaded, because
                    // no pages were prepared.
                    reportMaster.ShowPrepared();
                }
                // The window closes only after a successful registration. On failure it stays open
                // so the user can correct the data and retry.
                CloseWindow?.Invoke();
            }
            else
            {
                MessageBox.Show("Error al registrar la nota de débito " + message, "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            _canPressCompleteButton = true;
        }

        private void ExecuteEditNotesCommand(object obj)
        {
            // The notes dialog is seeded with the current notes, so an edit starts from what was
            // entered before.
            NotesViewModel notesViewModel = _scope.ResolveNamed<NotesViewModel>("NotesViewModel");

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

            // Results are read after NavigateToDialog returns. If the dialog did not report
            // OperationComplete, the earlier notes are left unchanged.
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
            OperationTypeSearchViewModel operationTypeSearchViewModel = _scope.ResolveNamed<OperationTypeSearchViewModel>("OperationTypeSearchViewModel");
            // The dialog opens only if its Initialize call returns true. The same two numeric
            // arguments are passed to GetByCodOper below.
            if (await operationTypeSearchViewModel.Initialize(10,1))
            {
                _navigationService.NavigateToDialog("OperationTypeSearchView", operationTypeSearchViewModel);

                if (operationTypeSearchViewModel.OperationComplete)
                {
                    // CodOper is copied from the selection so the typed-code field shows the
                    // chosen type.
                    CodOper = operationTypeSearchViewModel.SelectedOperationType.CodOper;
                    OperationType = operationTypeSearchViewModel.SelectedOperationType;
                }
            }
        }

        /// <summary>
        /// Resolves the typed CodOper to an operation type, for example when the user types a code
        /// instead of using the search dialog.
        /// </summary>
        public async Task SearchOperationTypeByCodOper()
        {
            if (!string.IsNullOrEmpty(CodOper))
            {
                (SAOPEREntity operationType, bool success, string message) = await _saoperService.GetByCodOper(10, 1, CodOper);

                // A successful lookup that finds nothing clears both the code and the type. A
                // failed call shows the message and leaves the current selection as it was.
                if (success)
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
                    MessageBox.Show("Error al cargar el tipo de operación: " + message);
                }

            }
            else
            {
                // An empty code clears the selection. If a type is required, this disables the
                // complete command.
                OperationType = null;
            }
        }
    }
}
