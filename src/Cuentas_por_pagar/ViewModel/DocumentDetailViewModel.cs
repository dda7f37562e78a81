/*
 * A view model that loads one payable document from a DocumentDetailedDto, exposes its header,
 * amounts, lines and payment instruments for editing, and sends the edited values back through the
 * SAACXP service. Initialize must run first: it copies the DTO into the properties in a set order,
 * because each amount setter recomputes other amounts. Amounts are stored in the document
 * currency, and each Ref property is the same amount divided by ExchangeRate. Exempt and taxable
 * amounts are kept summing to the net total, and the tax amount follows the current tax
 * percentage. Two dialog commands resolve child view models from the Autofac scope and copy back
 * their results only when the dialog reports completion.
 */
using Cuentas_por_pagar.NavigationService;
using Cuentas_por_pagar.ViewModel.Search;
using Entities.APPDtos.CXC.DocumentDetailed;
using Entities.SAINTEntities;
using Services;
using Services.DatabaseService;
using Services.ReportService;
using Services.SAACXPService;
using Services.SAOPERService;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Windows.Input;
using Autofac;

namespace Cuentas_por_pagar.ViewModel
{
    public class DocumentDetailViewModel : ViewModelBase
    {

        #region Delegates

        /// <summary>
        /// Raised only after UpdateInvoice reports success; a failed update shows an error box and
        /// does not raise it.
        /// </summary>
        public event Action? OnCompleteOperation;

        #endregion

        #region Commands Definition

        public ICommand UpdateInvoiceCommand { get; }
        public ICommand SearchOperationTypeCommand { get; }
        public ICommand EditNotesCommand { get; }

        #endregion

        #region Properties Definition

        /// <summary>
        /// Set by Initialize and sent back unchanged in the update DTO; no property exposes it, so
        /// the view cannot edit it.
        /// </summary>
        private int _nroUnico;

        private string _tipoDoc = default!;
        public string TipoDoc
        {
            get { return _tipoDoc; }
            set { _tipoDoc = value; OnPropertyChanged(nameof(TipoDoc)); }
        }

        private string _documentNumber = default!;
        public string DocumentNumber
        {
            get { return _documentNumber; }
            set { _documentNumber = value; OnPropertyChanged(nameof(DocumentNumber)); }
        }

        private string _controlNumber = default!;
        public string ControlNumber
        {
            get { return _controlNumber; }
            set { _controlNumber = value; OnPropertyChanged(nameof(ControlNumber)); }
        }

        private string _documentDetail = default!;
        public string DocumentDetail
        {
            get { return _documentDetail; }
            set { _documentDetail = value; OnPropertyChanged(nameof(DocumentDetail)); }
        }

        private string _id3 = default!;
        public string ID3
        {
            get { return _id3; }
            set { _id3 = value; OnPropertyChanged(nameof(ID3)); }
        }

        private string _supplierDescrip = default!;
        public string SupplierDescrip
        {
            get { return _supplierDescrip; }
            set { _supplierDescrip = value; OnPropertyChanged(nameof(SupplierDescrip)); }
        }

        private string _supplierRepresentative = default!;
        public string SupplierRepresentative
        {
            get { return _supplierRepresentative; }
            set { _supplierRepresentative = value; OnPropertyChanged(nameof(SupplierRepresentative)); }
        }

        /// <summary>
        /// The ten notes have no properties or change notifications; they change only through
        /// Initialize and the notes dialog, and are copied into the update DTO.
        /// </summary>
        private string _note1 = default!;
        private string _note2 = default!;
        private string _note3 = default!;
        private string _note4 = default!;
        private string _note5 = default!;
        private string _note6 = default!;
        private string _note7 = default!;
        private string _note8 = default!;
        private string _note9 = default!;
        private string _note10 = default!;

        private DateTime _postingDate;
        public DateTime PostingDate
        {
            get { return _postingDate; }
            set { _postingDate = value; OnPropertyChanged(nameof(PostingDate)); }
        }

        private DateTime _issueDate;
        public DateTime IssueDate
        {
            get { return _issueDate; }
            set { _issueDate = value; OnPropertyChanged(nameof(IssueDate)); }
        }
        private DateTime _dueDate;
        public DateTime DueDate
        {
            get { return _dueDate; }
            set { _dueDate = value; OnPropertyChanged(nameof(DueDate)); }
        }

        private string _operationCode = default!;
        public string OperationCode
        {
            get { return _operationCode; }
            set { _operationCode = value; OnPropertyChanged(nameof(OperationCode)); }
        }

        private SAOPEREntity _operationType = default!;
        public SAOPEREntity OperationType
        {
            get { return _operationType; }
            set { _operationType = value; OnPropertyChanged(nameof(OperationType)); }
        }

        /// <summary>
        /// Stored amounts are not rescaled when the rate changes; only the Ref views are notified,
        /// because their getters divide by the new rate.
        /// </summary>
        private decimal _exchangeRate;
        public decimal ExchangeRate
        {
            get { return _exchangeRate; }
            set
            {
                _exchangeRate = value;

                OnPropertyChanged(nameof(ExchangeRate));

                OnPropertyChanged(nameof(RefSubtotal));
                OnPropertyChanged(nameof(RefFirstDiscount));
                OnPropertyChanged(nameof(RefSecondDiscount));
                OnPropertyChanged(nameof(RefFreight));
                OnPropertyChanged(nameof(RefExemptAmount));
                OnPropertyChanged(nameof(RefTaxableAmount));
                OnPropertyChanged(nameof(RefTaxAmount));
                OnPropertyChanged(nameof(RefTotalAmount));
            }
        }

        /// <summary>
        /// Assigning TaxableAmount = NetTotal - ExemptAmount goes through that setter, which sets
        /// exempt back to NetTotal - taxable, so exempt stays fixed and taxable absorbs the change.
        /// Example: exempt 20, taxable 80, tax 12 (15%); setting Subtotal to 120 with no discounts
        /// or freight gives taxable 100 and tax 15.
        /// </summary>
        private decimal _subtotal;
        public decimal Subtotal
        {
            get { return _subtotal; }
            set
            {
                _subtotal = value;

                TaxableAmount = NetTotal - ExemptAmount;

                OnPropertyChanged(nameof(Subtotal));
                OnPropertyChanged(nameof(RefSubtotal));

                OnPropertyChanged(nameof(NetTotal));
                OnPropertyChanged(nameof(RefNetTotal));
            }
        }

        /// <summary>
        /// The setter converts back to the document currency: at rate 40, setting 10 stores
        /// Subtotal 400, and the getter returns 400 / 40 = 10. At rate 0 the setter stores 0.
        /// </summary>
        public decimal RefSubtotal
        {
            get { return ToReferential(_subtotal); }
            set { Subtotal = ExchangeRate * value; }
        }

        /// <summary>
        /// Same flow as Subtotal: the change lands in the taxable amount, exempt stays fixed, and
        /// tax is rescaled at the old percentage.
        /// </summary>
        private decimal _firstDiscount;
        public decimal FirstDiscount
        {
            get { return _firstDiscount; }
            set
            {
                _firstDiscount = value;

                TaxableAmount = NetTotal - ExemptAmount;

                OnPropertyChanged(nameof(FirstDiscount));
                OnPropertyChanged(nameof(RefFirstDiscount));

                OnPropertyChanged(nameof(NetTotal));
                OnPropertyChanged(nameof(RefNetTotal));
            }
        }

        public decimal RefFirstDiscount
        {
            get { return ToReferential(_firstDiscount); }
            set { FirstDiscount = ExchangeRate * value; }
        }

        private decimal _secondDiscount;
        public decimal SecondDiscount
        {
            get { return _secondDiscount; }
            set
            {
                _secondDiscount = value;

                TaxableAmount = NetTotal - ExemptAmount;

                OnPropertyChanged(nameof(SecondDiscount));
                OnPropertyChanged(nameof(RefSecondDiscount));

                OnPropertyChanged(nameof(NetTotal));
                OnPropertyChanged(nameof(RefNetTotal));
            }
        }

        public decimal RefSecondDiscount
        {
            get { return ToReferential(_secondDiscount); }
            set { SecondDiscount = ExchangeRate * value; }
        }

        /// <summary>
        /// Freight is added to NetTotal, so raising it raises the taxable amount by the same
        /// amount.
        /// </summary>
        private decimal _freight;
        public decimal Freight
        {
            get { return _freight; }
            set
            {
                _freight = value;

                TaxableAmount = NetTotal - ExemptAmount;

                OnPropertyChanged(nameof(Freight));
                OnPropertyChanged(nameof(RefFreight));

                OnPropertyChanged(nameof(NetTotal));
                OnPropertyChanged(nameof(RefNetTotal));
            }
        }

        public decimal RefFreight
        {
            get { return ToReferential(_freight); }
            set { Freight = ExchangeRate * value; }
        }

        /// <summary>
        /// Computed on each read, never stored. Example: subtotal 100, discounts 5 and 3, freight
        /// 10 gives 100 - 8 + 10 = 102.
        /// </summary>
        public decimal NetTotal
        {
            get { return Subtotal - (FirstDiscount + SecondDiscount) + Freight; }
        }

        public decimal RefNetTotal
        {
            get { return ToReferential(NetTotal); }
        }

        /// <summary>
        /// The percentage is captured before any field changes, because TaxPercentage is derived
        /// from the current taxable and tax amounts. The taxable field is written directly, so
        /// TaxableAmount's setter does not run; its notifications are raised here instead. Example:
        /// net 100, taxable 80, tax 12 (15%); setting exempt to 30 gives taxable 70 and tax 10.5.
        /// </summary>
        private decimal _exemptAmount;
        public decimal ExemptAmount
        {
            get { return _exemptAmount; }
            set
            {
                var tempTaxPercentage = TaxPercentage;

                _exemptAmount = value;
                _taxableAmount = NetTotal - value;

                OnPropertyChanged(nameof(ExemptAmount));
                OnPropertyChanged(nameof(RefExemptAmount));

                OnPropertyChanged(nameof(TaxableAmount));
                OnPropertyChanged(nameof(RefTaxableAmount));

                OnPropertyChanged(nameof(TotalAmount));
                OnPropertyChanged(nameof(RefTotalAmount));

                // A percentage of 0 means there was no tax or the taxable amount was 0.01 or less;
                // TaxAmount is then left as it was.
                if (tempTaxPercentage > 0)
                {
                    TaxAmount = _taxableAmount * (tempTaxPercentage / 100);
                }
            }
        }

        public decimal RefExemptAmount
        {
            get { return ToReferential(_exemptAmount); }
            set { ExemptAmount = ExchangeRate * value; }
        }


        /// <summary>
        /// This mirrors ExemptAmount: exempt becomes NetTotal minus the new value, so the two
        /// always sum to NetTotal after this setter runs. Example: net 100, set taxable 60, giving
        /// exempt 40; with an old 15% rate, tax becomes 9.
        /// </summary>
        private decimal _taxableAmount;
        public decimal TaxableAmount
        {
            get { return _taxableAmount; }
            set
            {
                var tempTaxPercentage = TaxPercentage;

                _taxableAmount = value;
                _exemptAmount = NetTotal - value;

                OnPropertyChanged(nameof(TaxableAmount));
                OnPropertyChanged(nameof(RefTaxableAmount));

                OnPropertyChanged(nameof(ExemptAmount));
                OnPropertyChanged(nameof(RefExemptAmount));

                OnPropertyChanged(nameof(TotalAmount));
                OnPropertyChanged(nameof(RefTotalAmount));

                if (tempTaxPercentage > 0)
                {
                    TaxAmount = _taxableAmount * (tempTaxPercentage / 100);
                }
            }
        }

        public decimal RefTaxableAmount
        {
            get { return ToReferential(TaxableAmount); }
            set { TaxableAmount = ExchangeRate * value; }
        }

        private decimal _taxAmount;
        /// <summary>
        /// TaxPercentage is also notified because its getter divides this amount by the taxable
        /// amount.
        /// </summary>
        public decimal TaxAmount
        {
            get { return _taxAmount; }
            set
            {
                _taxAmount = value;

                OnPropertyChanged(nameof(TaxAmount));
                OnPropertyChanged(nameof(RefTaxAmount));
                OnPropertyChanged(nameof(TaxPercentage));

                OnPropertyChanged(nameof(TotalAmount));
                OnPropertyChanged(nameof(RefTotalAmount));
            }
        }

        public decimal RefTaxAmount 
        {
            get { return ToReferential(_taxAmount); }
            set { TaxAmount = ExchangeRate * value; }
        }

        /// <summary>
        /// The getter derives the rate from the amounts and returns 0 when the taxable amount is
        /// 0.01 or less, so it never divides by zero; tax 12 on taxable 80 reads 15. The setter
        /// converts a rate into an amount: 16 on taxable 80 stores tax 12.8, and any rate on
        /// taxable 0 stores 0.
        /// </summary>
        public decimal TaxPercentage
        {
            get
            {
                if (TaxableAmount > 0.01m)
                {
                    return (TaxAmount * 100) / TaxableAmount;
                }
                return 0;
            }
            set
            {
                TaxAmount = _taxableAmount * (value / 100);
            }
        }

        /// <summary>
        /// Exempt plus taxable equals NetTotal after any of the amount setters, so this equals
        /// NetTotal plus tax.
        /// </summary>
        public decimal TotalAmount
        {
            get { return ExemptAmount + TaxableAmount + TaxAmount; }
        }

        public decimal RefTotalAmount
        {
            get { return ToReferential(TotalAmount); }
        }

        /// <summary>
        /// Returns 0 instead of dividing when the rate is 0, so every Ref getter reads 0 until a
        /// rate is set. Example: 400 at rate 40 gives 10.
        /// </summary>
        private decimal ToReferential(decimal amount) => ExchangeRate != 0 ? amount / ExchangeRate : 0;

        //Detalles
        private List<DocumentDetailedItemDto> _items = default!;
        public List<DocumentDetailedItemDto> Items
        {
            get { return _items; }
            set { _items = value; OnPropertyChanged(nameof(Items)); }
        }

        private List<DocumentDetailedPaymentInstrumentDto> _paymentInstruments = default!;
        public List<DocumentDetailedPaymentInstrumentDto> PaymentInstruments
        {
            get { return _paymentInstruments; }
            set { _paymentInstruments = value; OnPropertyChanged(nameof(PaymentInstruments)); }
        }

        #endregion

        #region Services

        /// <summary>
        /// Used only to resolve the named dialog view models for the search and notes commands.
        /// </summary>
        private readonly ILifetimeScope _scope;
        private readonly INavigationService _navigationService;
        private readonly ISAACXPService _saacxpService;
        private readonly ISAOPERService _saoperService;
        private readonly IReportService _reportService;
        private readonly IDatabaseService _databaseService;

        #endregion

        public DocumentDetailViewModel(ISAACXPService saacxpService, ILifetimeScope scope, INavigationService navigationService, ISAOPERService saoperService, IReportService reportService, IDatabaseService databaseService)
        {
            _scope = scope;
            _saacxpService = saacxpService;
            _navigationService = navigationService;
            _saoperService = saoperService;
            _reportService = reportService;
            _databaseService = databaseService;

            //Commands
            UpdateInvoiceCommand = new ViewModelCommand(ExecuteUpdateInvoiceCommand, CanExecuteUpdateInvoiceCommand);
            SearchOperationTypeCommand = new ViewModelCommand(ExecuteSearchOperationTypeCommand);
            EditNotesCommand = new ViewModelCommand(ExecuteEditNotesCommand);
        }

        #region Commands Methods

        /// <summary>
        /// The update stays disabled while the control number, detail, ID3 or supplier description
        /// is null or empty, or while TotalAmount is 0 or negative.
        /// </summary>
        private bool CanExecuteUpdateInvoiceCommand(object? obj)
        {
            if (string.IsNullOrEmpty(ControlNumber) || string.IsNullOrEmpty(DocumentDetail) || string.IsNullOrEmpty(ID3) || string.IsNullOrEmpty(SupplierDescrip) || TotalAmount <= 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Builds a new DTO from the current properties and note fields; _nroUnico carries the
        /// record key taken from Initialize.
        /// </summary>
        private async void ExecuteUpdateInvoiceCommand(object? obj)
        {

            var document = new DocumentDetailedDto
            {
                CodOper = OperationCode,
                DescripProveedor = SupplierDescrip,
                Detalle = DocumentDetail,
                Emision = IssueDate,
                Factor = ExchangeRate,
                Fletes = Freight,
                ID3 = ID3,
                MtoTax = TaxAmount,
                Nota1 = _note1,
                Nota2 = _note2,
                Nota3 = _note3,
                Nota4 = _note4,
                Nota5 = _note5,
                Nota6 = _note6,
                Nota7 = _note7,
                Nota8 = _note8,
                Nota9 = _note9,
                Nota10 = _note10,
                NroCtrol = ControlNumber,
                NroUnico = _nroUnico,
                NumeroD = DocumentNumber,
                Posteo = PostingDate,
                PrimerDescto = FirstDiscount,
                SegundoDescto = SecondDiscount,
                RepresentateProveedor = SupplierRepresentative,
                Subtotal = Subtotal,
                TExento = ExemptAmount,
                TGravable = TaxableAmount,
                TipoDoc = TipoDoc,
                Vence = DueDate
            };

            // The service returns a success flag and a message; the message is only shown when the
            // update fails.
            var (finished, msg) = await _saacxpService.UpdateInvoice(document);

            if (finished)
            {
                MessageBox.Show("Datos actualizados satisfactoriamente!", "Operación completada", MessageBoxButtons.OK, MessageBoxIcon.Information);

                OnCompleteOperation?.Invoke();
            }
            else
            {
                MessageBox.Show("Error al actualizar los datos: " + msg, "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private async void ExecuteSearchOperationTypeCommand(object? obj)
        {
            // A new search view model is resolved by name. Initialize(10, 1) passes the same
            // values that SearchOperationTypeByCodOper passes to GetByCodOper as target and
            // transactionType.
            var vm = _scope.ResolveNamed<OperationTypeSearchViewModel>("OperationTypeSearchViewModel");

            if (await vm.Initialize(10, 1))
            {
                // The dialog opens only if Initialize returned true. OperationComplete is read
                // after NavigateToDialog returns, and the code and entity are copied only when a
                // selection was completed.
                _navigationService.NavigateToDialog("OperationTypeSearchView", vm);

                if (vm.OperationComplete)
                {
                    OperationCode = vm.SelectedOperationType.CodOper;
                    OperationType = vm.SelectedOperationType;
                }
            }
        }

        private void ExecuteEditNotesCommand(object? obj)
        {
            // The current notes are copied into the dialog first, so it opens showing them. They
            // are copied back only when OperationComplete is set, so a dialog closed without
            // completing leaves the notes unchanged.
            var vm = _scope.ResolveNamed<NotesViewModel>("NotesViewModel");

            vm.Note1 = _note1;
            vm.Note2 = _note2;
            vm.Note3 = _note3;
            vm.Note4 = _note4;
            vm.Note5 = _note5;
            vm.Note6 = _note6;
            vm.Note7 = _note7;
            vm.Note8 = _note8;
            vm.Note9 = _note9;
            vm.Note10 = _note10;

            _navigationService.NavigateToDialog("NotesView", vm);

            if (vm.OperationComplete)
            {
                _note1 = vm.Note1;
                _note2 = vm.Note2;
                _note3 = vm.Note3;
                _note4 = vm.Note4;
                _note5 = vm.Note5;
                _note6 = vm.Note6;
                _note7 = vm.Note7;
                _note8 = vm.Note8;
                _note9 = vm.Note9;
                _note10 = vm.Note10;
            }
        }

        #endregion

        /// <summary>
        /// Must run before the view is used. The assignment order matters: each amount setter
        /// recomputes the taxable or exempt split and may rescale tax.
        /// </summary>
        public void Initialize(DocumentDetailedDto document)
        {
            _nroUnico = document.NroUnico;

            TipoDoc = document.TipoDoc;

            ControlNumber = document.NroCtrol;
            DocumentNumber = document.NumeroD;
            DocumentDetail = document.Detalle;

            ID3 = document.ID3;

            SupplierDescrip = document.DescripProveedor;
            SupplierRepresentative = document.RepresentateProveedor;

            _note1 = document.Nota1;
            _note2 = document.Nota2;
            _note3 = document.Nota3;
            _note4 = document.Nota4;
            _note5 = document.Nota5;
            _note6 = document.Nota6;
            _note7 = document.Nota7;
            _note8 = document.Nota8;
            _note9 = document.Nota9;
            _note10 = document.Nota10;

            PostingDate = document.Posteo;
            IssueDate = document.Emision;
            DueDate = document.Vence;

            OperationCode = document.CodOper;

            // The lookup is started but not awaited, so Initialize returns before OperationType is
            // filled; the lookup sets OperationType, and may clear OperationCode, when it
            // finishes.
            if (!string.IsNullOrEmpty(OperationCode))
            {
                SearchOperationTypeByCodOper();
            }

            ExchangeRate = document.Factor;

            // Each of these four setters rewrites the taxable amount from the current exempt
            // value, so their intermediate results are overwritten below.
            Subtotal = document.Subtotal;
            FirstDiscount = document.PrimerDescto;
            SecondDiscount = document.SegundoDescto;
            Freight = document.Fletes;
            // ExemptAmount sets taxable to NetTotal - TExento. TaxableAmount then sets exempt to
            // NetTotal - TGravable, so the final exempt value is derived from TGravable and the
            // net total.
            ExemptAmount = document.TExento;
            TaxableAmount = document.TGravable;

            // Set last, so the stored tax from the DTO replaces any tax the amount setters
            // recomputed from intermediate percentages.
            TaxAmount = document.MtoTax;

            Items = document.Items;
            PaymentInstruments = document.PaymentInstruments;
        }

        /// <summary>
        /// When the service call succeeds but finds no match, the code is cleared and an empty
        /// entity is assigned. When the call fails, only a message box is shown, and the code and
        /// entity keep their values. With no code, an empty entity is assigned.
        /// </summary>
        public async Task SearchOperationTypeByCodOper()
        {
            if (!string.IsNullOrEmpty(OperationCode))
            {
                var (operationType, finished, msg) = await _saoperService.GetByCodOper(target: 10, transactionType: 1, OperationCode);
                if (finished)
                {
                    if (operationType is not null)
                    {
                        OperationType = operationType;
                    }
                    else
                    {
                        OperationCode = string.Empty;
                        OperationType = new SAOPEREntity();
                    }
                }
                else
                {
                    MessageBox.Show("Error al cargar el tipo de operación: " + msg);
                }
            }
            else
            {
                OperationType = new SAOPEREntity();
            }
        }
    }
}
