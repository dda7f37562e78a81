/*
 * Backs a paged search dialog for payment instruments. Changing Filter or SelectedPaymentTypeIndex
 * resets to the first page and starts a search. The next and previous commands move the page index
 * and search again. Each search asks ISATARJService for results at offset page times 10. On
 * success it replaces PaymentInstruments and stores the returned count; on failure it shows an
 * error box and leaves both as they were. Initialize may lock the instrument type before the first
 * search. SelectCommand sets OperationComplete and raises CloseWindow, so the window's owner can
 * tell a selection apart from a plain close.
 */
#region Using Directives

using Entities.SAINTEntities;
using Services.SATARJService;
using System.Collections.ObjectModel;
using System.Windows.Forms;
using System.Windows.Input;

#endregion

namespace Cuentas_por_pagar.ViewModel.Search
{
    public class PaymentInstrumentSearchViewModel : ViewModelBase
    {
        #region Private fields

        /// <summary>
        /// Count returned by the last successful search. Only CanExecuteNextPageCommand reads it.
        /// </summary>
        private int _recordsFound;
        /// <summary>
        /// Zero-based page number. The search offset is this value times 10, so page 2 asks for
        /// records from offset 20.
        /// </summary>
        private int _currentPageIndex;
        private string _filter;
        private int _selectedPaymentTypeIndex;
        private SATARJEntity _selectedPaymentInstrument;
        private int _selectedPaymentInstrumentIndex;

        private readonly ISATARJService _satarjService;

        #endregion

        #region Public properties

        /// <summary>
        /// Permite determinar si el usuario seleccionó un instrumento de pago o cerró la ventana
        /// </summary>
        public bool OperationComplete { get; set; }

        #endregion

        #region Filters

        public string Filter
        {
            get { return _filter; }
            set
            {
                _filter = value;
                OnPropertyChanged(nameof(Filter));

                // Goes back to the first page so a new filter does not keep an offset that may lie
                // beyond its smaller result set.
                _currentPageIndex = 0;

                // A setter cannot await, so the search task is discarded. Errors are reported
                // inside SearchPaymentInstrumentsByFilter through a message box.
                _ = SearchPaymentInstrumentsByFilter();
            }
        }
        /// <summary>
        /// Index 0 means no type filter. Any higher value is passed to the service minus one, so
        /// index 3 searches type 2.
        /// </summary>
        public int SelectedPaymentTypeIndex
        {
            get { return _selectedPaymentTypeIndex; }
            set
            {
                _selectedPaymentTypeIndex = value;
                OnPropertyChanged(nameof(SelectedPaymentTypeIndex));

                _currentPageIndex = 0;

                _ = SearchPaymentInstrumentsByFilter();
            }
        }

        #endregion

        #region Observable object

        private ObservableCollection<SATARJEntity> _paymentInstruments = [];
        public ObservableCollection<SATARJEntity> PaymentInstruments
        {
            get { return _paymentInstruments; }
            set
            {
                _paymentInstruments = value;
                OnPropertyChanged(nameof(PaymentInstruments));
            }
        }

        public SATARJEntity SelectedPaymentInstrument
        {
            get { return _selectedPaymentInstrument; }
            set
            {
                _selectedPaymentInstrument = value;
                OnPropertyChanged(nameof(SelectedPaymentInstrument));
            }
        }
        public int SelectedPaymentInstrumentIndex
        {
            get { return _selectedPaymentInstrumentIndex; }
            set
            {
                _selectedPaymentInstrumentIndex = value;
                OnPropertyChanged(nameof(SelectedPaymentInstrumentIndex));
            }
        }

        #endregion

        #region UI Control bindings

        private bool _userCanChangeInstrumentType = true;
        public bool UserCanChangeInstrumentType
        {
            get { return _userCanChangeInstrumentType; }
            set
            {
                _userCanChangeInstrumentType = value;
                OnPropertyChanged(nameof(UserCanChangeInstrumentType));
            }
        }

        #endregion

        #region Event handler for closing the window

        public event Action CloseWindow;

        #endregion

        #region Public commands

        public ICommand SelectCommand { get; }
        public ICommand NextPageCommand { get; }
        public ICommand PrevPageCommand { get; }

        #endregion

        #region Constructor method

        public PaymentInstrumentSearchViewModel(
            ISATARJService satarjService)
        {
            _satarjService = satarjService;

            NextPageCommand = new ViewModelCommand(ExecuteNextPageCommand, CanExecuteNextPageCommand);
            PrevPageCommand = new ViewModelCommand(ExecutePrevPageCommand, CanExecutePrevPageCommand);
            SelectCommand = new ViewModelCommand(ExecuteSelectCommand, CanExecuteSelectCommand);
        }

        private bool CanExecuteSelectCommand(object obj)
        {
            // Also rejects a negative index, which a list reports when nothing is selected.
            return SelectedPaymentInstrument is not null && SelectedPaymentInstrumentIndex >= 0;
        }

        private bool CanExecutePrevPageCommand(object obj)
        {
            return _currentPageIndex > 0;
        }

        private bool CanExecuteNextPageCommand(object obj)
        {
            // Enabled whenever the service reported more than 10 records, whatever the current
            // page. For example, 25 found enables it and 10 found does not.
            return _recordsFound > 10;
        }

        private void ExecuteSelectCommand(object obj)
        {
            // Set before raising CloseWindow so the owner sees true when the window closes.
            OperationComplete = true;
            CloseWindow?.Invoke();
        }

        private async void ExecutePrevPageCommand(object obj)
        {
            // CanExecutePrevPageCommand only allows this above page 0, so the index cannot go
            // negative through the command.
            _currentPageIndex--;
            await SearchPaymentInstrumentsByFilter();
        }

        private async void ExecuteNextPageCommand(object obj)
        {
            _currentPageIndex++;
            await SearchPaymentInstrumentsByFilter();
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Permite cargar el tipo de instrumento seleccionado para filtrarlo y que el usuario no pueda cambiarlo
        /// </summary>
        public async Task<bool> Initialize(int? instrumentTypeIndex)
        {
            if (instrumentTypeIndex.HasValue)
            {
                // Adds one because selector index 0 is reserved for all types. This setter also
                // starts its own search, so passing a value leads to two searches, counting the
                // one below.
                SelectedPaymentTypeIndex = instrumentTypeIndex.Value + 1;
                UserCanChangeInstrumentType = false;
            }

            return await SearchPaymentInstrumentsByFilter();
        }

        /// <summary>
        /// Returns false and keeps the current list and count when the service reports failure. A
        /// null type index sent to the service means no type filter.
        /// </summary>
        private async Task<bool> SearchPaymentInstrumentsByFilter()
        {
            (ObservableCollection<SATARJEntity> foundPaymentInstruments, int howManyFound, bool success, string errorMessage) = await _satarjService.SearchPaymentInstrumentsByFilter(Filter, _currentPageIndex * 10, SelectedPaymentTypeIndex != 0 ? SelectedPaymentTypeIndex - 1 : null);

            if (success == false)
            {
                MessageBox.Show("Error al cargar los instrumentos de pago: " + errorMessage, "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            // Replaces the whole collection, and the setter raises PropertyChanged so bound lists
            // refresh.
            PaymentInstruments = foundPaymentInstruments;
            _recordsFound = howManyFound;
            return true;
        }

        #endregion
    }
}
