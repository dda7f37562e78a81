/*
 * Lists a supplier's pending documents so the user can enter per-invoice payment, withholding and
 * IVA withholding amounts, then hands the chosen lines to a follow-up dialog.
 * Initialize(operationType) selects payments (0) or debit notes (any other value), and
 * LoadPendingDocuments(codProv) fills InvoicesToPay. The totals, AmountInDollars and the commands
 * all read the loaded collection, so it must be loaded before they are used. The selected
 * invoice's events open the withholding dialog and show invalid-amount messages.
 * CompletePayCommand turns every line with a positive combined amount into a CxCPayDetailedDto,
 * resolves the matching dialog view model from the Autofac scope and raises CloseWindow when that
 * dialog returns true.
 */
using Cuentas_por_pagar.NavigationService;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Input;
using Autofac;
using Entities.APPDtos.CXC;
using Services.SAACXPService;
using Services.SACONFService;

namespace Cuentas_por_pagar.ViewModel
{
    public class PendingDocumentsViewModel : ViewModelBase
    {
        private int _internalOperationType;

        private ObservableCollection<InvoicesToPayDto> _invoicesToPay;

        /// <summary>
        /// Starts as an empty instance rather than null, so the first real selection detaches
        /// handlers from this placeholder harmlessly.
        /// </summary>
        private InvoicesToPayDto _selectedInvoiceToPay = new InvoicesToPayDto();

        private string _codProv;

        private bool _amountInDollars = true;

        private readonly ISAACXPService _saacxpService;

        private readonly INavigationService _navigationService;

        private readonly ILifetimeScope _scope;

        private readonly ISACONFService _saconfService;

        public ObservableCollection<InvoicesToPayDto> InvoicesToPay
        {
            get => _invoicesToPay;
            set
            {
                _invoicesToPay = value;
                OnPropertyChanged("InvoicesToPay");
            }
        }

        public InvoicesToPayDto SelectedInvoiceToPay
        {
            get => _selectedInvoiceToPay;
            set
            {

                // Detaching from the previous selection first means only the currently selected
                // invoice can open the withholding dialog or raise the invalid-amount message.
                if (_selectedInvoiceToPay != null)
                {
                    _selectedInvoiceToPay.WithholdingTaxAmountChanged -= WithholdingAmountChanged;
                    _selectedInvoiceToPay.OnIVAWithholdingAmountIsInvalid -= OnIVAWithholdingAmountIsInvalid;
                }
                
                _selectedInvoiceToPay = value;
                
                if (value != null)
                {
                    value.WithholdingTaxAmountChanged += WithholdingAmountChanged;
                    value.OnIVAWithholdingAmountIsInvalid += OnIVAWithholdingAmountIsInvalid;
                }
                
                OnPropertyChanged("SelectedInvoiceToPay");
            }
        }

        public bool AmountInDollars
        {
            get => _amountInDollars;
            set
            {
                _amountInDollars = value;
                OnPropertyChanged("AmountInDollars");
                // The flag is pushed onto every loaded invoice's MostrarEnDivisas, so this setter
                // needs InvoicesToPay to be non-null.
                foreach (InvoicesToPayDto i in InvoicesToPay)
                {
                    i.MostrarEnDivisas = value;
                }
            }
        }

        /// <summary>
        /// Withholding columns are shown only for operation type 0, the payment flow.
        /// </summary>
        public bool ShowWithholdingColumns => _internalOperationType == 0;

        public string OperationName
        {
            get
            {
                if (_internalOperationType != 0 )
                {
                    return "Notas de débito";
                }

                return "Pagos o abonos a cuentas";
            }
        }

        /// <summary>
        /// These sums are recomputed on every read. The view learns of changes only through the
        /// notifications raised in CanExecuteCompletePayCommand.
        /// </summary>
        public decimal TotalAmountPaid => _invoicesToPay.Sum(e => e.MontoAbonado);

        public decimal TotalWithholdingsAmount => _invoicesToPay.Sum(e => e.Retenciones);

        public decimal TotalIVAWithholdingAmount => _invoicesToPay.Sum(e => e.RetencionIVA);

        /// <summary>
        /// The getter always returns 0, so the bound field works as an entry box. The setter
        /// spreads the entered amount over the invoices in collection order.
        /// </summary>
        public decimal TotalAmountToPay
        {
            get
            {
                return 0m;
            }
            set
            {
                if (value > 0)
                {
                    foreach (InvoicesToPayDto item in InvoicesToPay)
                    {
                        // Each invoice gets the smaller of the remaining amount and its
                        // SaldoPendiente plus current MontoAbonado. For example, with 150
                        // remaining and an invoice with SaldoPendiente 100 and MontoAbonado 0, the
                        // invoice receives 100.
                        item.MontoAbonado = ((value > item.SaldoPendiente + item.MontoAbonado) ? (item.SaldoPendiente + item.MontoAbonado) : value);
                        // This expression is evaluated after MontoAbonado has been reassigned
                        // above, so it reads the invoice's updated values. Zero or negative input
                        // skips the loop and leaves every amount unchanged.
                        value -= ((value > item.SaldoPendiente + item.MontoAbonado) ? (item.SaldoPendiente + item.MontoAbonado) : value);
                    }
                }

                OnPropertyChanged("TotalAmountToPay");
            }
        }

        public decimal TotalPendingAmount => _invoicesToPay.Sum(e => e.SaldoPendiente);

        public ICommand CompletePayCommand { get; }
        public ICommand ApplyIVAWithholdingCommand { get; }

        public event Action CloseWindow;

        public PendingDocumentsViewModel(INavigationService navigationService, ILifetimeScope scope, ISACONFService saconfService, ISAACXPService saacxpService)
        {
            _navigationService = navigationService;
            _scope = scope;
            _saconfService = saconfService;
            _saacxpService = saacxpService;
            CompletePayCommand = new ViewModelCommand(ExecuteCompletePayCommand, CanExecuteCompletePayCommand);
            ApplyIVAWithholdingCommand = new ViewModelCommand(ExecuteApplyIVAWithholdingCommand);
        }

        public void Initialize(int operationType)
        {
            _internalOperationType = operationType;
        }

        /// <summary>
        /// Besides deciding enablement, this raises change notifications for the four totals, so
        /// the view's totals refresh whenever the command system re-queries. The command is enabled
        /// when payment plus both withholdings, summed over all lines, is positive. For example, a
        /// single line with only Retenciones 5 enables it.
        /// </summary>
        private bool CanExecuteCompletePayCommand(object obj)
        {
            OnPropertyChanged("TotalAmountPaid");
            OnPropertyChanged("TotalWithholdingsAmount");
            OnPropertyChanged("TotalIVAWithholdingAmount");
            OnPropertyChanged("TotalPendingAmount");
            return _invoicesToPay.Sum(e => e.MontoAbonado + e.Retenciones + e.RetencionIVA) > 0m;
        }

        private async void ExecuteCompletePayCommand(object obj)
        {
            // The current rate is fetched once and shared by every generated line as
            // ActualExchangeRate, alongside each invoice's own Factor.
            decimal actualExchangedRate = await _saconfService.GetCurrentExchangedRate();
            List<CxCPayDetailedDto> operations = new List<CxCPayDetailedDto>();

            // Only lines with a positive combined amount are sent. ToList takes a snapshot before
            // the DTOs are built.
            foreach (InvoicesToPayDto i in InvoicesToPay.Where(e => e.MontoAbonado + e.Retenciones + e.RetencionIVA > 0m).ToList())
            {
                // NumeroD drops its first four characters, so a 10-character number becomes its
                // last 6, and a value shorter than four characters makes Substring throw.
                operations.Add(new CxCPayDetailedDto
                {
                    TipoDoc = i.TipoDoc,
                    NroUnico = i.NroUnico,
                    NumeroD = i.NumeroD.Substring(4, i.NumeroD.Length - 4),
                    ExemptAmount = i.TExento,
                    TaxBase = i.BaseImpo,
                    DocumentAmount = i.ToBs(i.Saldo),
                    AmountToPay = i.ToBs(i.MontoAbonado + i.Retenciones + i.RetencionIVA),
                    WithholdingAmount = i.ToBs(i.Retenciones),
                    IVAWithholdingAmount = i.ToBs(i.RetencionIVA),
                    OriginalExchangeRate = i.Factor,
                    ActualExchangeRate = actualExchangedRate,
                    ApplyExchangeDifference = true,
                    Withholdings = i.Withholdings
                });
            }

            // Operation type 0 goes to the invoice payment dialog, and every other type goes to
            // the debit notes dialog. Both view models are resolved by name as object and cast, so
            // the registration must produce exactly that type.
            if (_internalOperationType == 0)    // Abono o pago a facturas
            {
                CompleteInvoicesPayViewModel vm = (CompleteInvoicesPayViewModel)_scope.ResolveNamed<object>("CompleteInvoicesPayViewModel");
                
                vm.InvoicesToPay = new ObservableCollection<CxCPayDetailedDto>(operations);
                
                // Initialize is awaited so it finishes before the dialog opens.
                await vm.Initialize(_codProv);

                var result = _navigationService.NavigateToDialog("CompleteInvoicesPayView", vm);
                
                // Only a true result closes this window. Any other result leaves it open so
                // amounts can be adjusted.
                if (result == true)
                {
                    CloseWindow?.Invoke();
                }
            }
            else // Notas de débito
            {
                DebitNotesViewModel vm = (DebitNotesViewModel)_scope.ResolveNamed<object>("DebitNotesViewModel");

                vm.InvoicesToPay = new ObservableCollection<CxCPayDetailedDto>(operations);

                await vm.Initialize(_codProv);

                var result = _navigationService.NavigateToDialog("DebitNotesView", vm);

                if (result == true)
                {
                    CloseWindow?.Invoke();
                }
            }


        }

        /// <summary>
        /// AmountInDollars is switched off while the IVA withholding dialog is open and restored to
        /// its earlier value on both exit paths.
        /// </summary>
        private void ExecuteApplyIVAWithholdingCommand(object obj)
        {
            bool previousAmountInDollars = AmountInDollars;

            AmountInDollars = false;

            ApplyIVAWithholdingViewModel vm = _scope.ResolveNamed<ApplyIVAWithholdingViewModel>("ApplyIVAWithholdingViewModel");
            // Candidates are invoices with no IVA withholding yet (RetenIVA 0) and a positive tax
            // amount (MtoTax).
            vm.InvoicesToPay =
                new ObservableCollection<InvoicesToPayDto>(InvoicesToPay.Where(e =>
                    e.RetenIVA == 0 && e.MtoTax > 0).ToList());

            if (vm.InvoicesToPay.Count == 0)
            {
                AmountInDollars = previousAmountInDollars;
                System.Windows.Forms.MessageBox.Show("No hay documentos pendientes que cumplan con los requisitos para aplicar retención de IVA.\n\n- El documento no debe tener retención de IVA aplicada.\n- El monto del IVA debe ser mayor a cero.", "Información", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
                return;
            }

            _navigationService.NavigateToDialog("ApplyIVAWithholdingView", vm);

            AmountInDollars = previousAmountInDollars;
        }

        /// <summary>
        /// The supplier code is kept because the completion dialogs are initialised with it later.
        /// On failure InvoicesToPay keeps its previous value, which is null before the first
        /// successful load. The service message is returned either way.
        /// </summary>
        public async Task<string> LoadPendingDocuments(string codProv)
        {
            _codProv = codProv;

            (ICollection<InvoicesToPayDto> operations, bool successful, string message) = await _saacxpService.GetInvoicesToPayByCodProv(codProv);

            if (successful)
            {
                InvoicesToPay = new ObservableCollection<InvoicesToPayDto>(operations);
            }

            return message;
        }

        /// <summary>
        /// Runs when the selected invoice reports a withholding change. The invoice is looked up by
        /// NroUnico in the loaded list.
        /// </summary>
        private void WithholdingAmountChanged(int nrounico)
        {
            InvoicesToPayDto invoice = _invoicesToPay.FirstOrDefault(e => e.NroUnico == nrounico);

            // The dialog opens only when the service tax base is positive. Otherwise a message is
            // shown and Retenciones is reset to 0.
            if (invoice.BaseImpoServicios > 0m)
            {

                WithholdingViewModel vm = _scope.ResolveNamed<WithholdingViewModel>("WithholdingViewModel");
                // Wrapping in a new collection means additions or removals in the dialog reach
                // invoice.Withholdings only when the dialog is accepted below.
                vm.Withholdings = new ObservableCollection<OperationWithholdingsDto>(invoice.Withholdings ?? new List<OperationWithholdingsDto>());
                vm.TaxBase = invoice.BaseImpoServicios;
                // The dialog's cap is the pending balance plus the withholding already entered,
                // passed through ToBs.
                vm.MaxAmount = invoice.ToBs(invoice.SaldoPendiente + invoice.Retenciones);

                var result = _navigationService.NavigateToDialog("WithholdingView", vm);
                // The handler is detached before Retenciones is set and reattached afterwards, so
                // that assignment cannot call this method again and reopen the dialog.
                invoice.WithholdingTaxAmountChanged -= WithholdingAmountChanged;

                if (result == true)
                {
                    invoice.Withholdings = vm.Withholdings;
                }
                // Retenciones is recomputed from the withholding list whether or not the dialog
                // was accepted. On cancel, the earlier list is summed again, or 0 if there is
                // none.
                decimal withholdingAmount = invoice.Withholdings != null
                    ? invoice.Withholdings.Sum(e => e.Retencion)
                    : 0m;

                invoice.Retenciones = invoice.Show(withholdingAmount);
                invoice.WithholdingTaxAmountChanged += WithholdingAmountChanged;

            }
            else
            {
                System.Windows.Forms.MessageBox.Show("El monto base imponible debe ser mayor a cero para aplicar una retención.", "Información", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
                invoice.Retenciones = 0m;
            }

        }

        private void OnIVAWithholdingAmountIsInvalid(string message)
        {
            System.Windows.Forms.MessageBox.Show(message, "Monto inválido", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
        }
    }
}
