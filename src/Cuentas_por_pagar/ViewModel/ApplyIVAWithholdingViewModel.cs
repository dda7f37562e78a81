/*
 * Holds a bindable collection of invoices to pay; assigning a new collection raises a change
 * notification so bound views rebind to it.
 */
using Entities.APPDtos.CXC;
using System.Collections.ObjectModel;

namespace Cuentas_por_pagar.ViewModel
{
    public class ApplyIVAWithholdingViewModel : ViewModelBase
    {
        private ObservableCollection<InvoicesToPayDto> _invoicesToPay = [];

        public ObservableCollection<InvoicesToPayDto> InvoicesToPay
        {
            get { return _invoicesToPay; }
            set
            {
                _invoicesToPay = value;
                OnPropertyChanged(nameof(InvoicesToPay));
            }
        }
    }
}
