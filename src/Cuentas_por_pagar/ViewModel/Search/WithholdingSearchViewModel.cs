/*
 * View model for a withholding search window: every change to FilterText starts a service query,
 * and a successful result replaces the bound Withholdings collection. The selected item and its
 * index are only stored and announced for the view. A failed query leaves the current list
 * unchanged and shows an error box.
 */
using Entities.SAINTEntities;
using Services.SATAXESService;
using System.Collections.ObjectModel;
using System.Windows;

namespace Cuentas_por_pagar.ViewModel.Search
{
    /// <summary>
    /// Logica para la vista de busqueda de retenciones
    /// </summary>
    internal class WithholdingSearchViewModel : ViewModelBase
    {
        private string _filterText;
        private SATAXESEntity _selectedWithholding;
        private int _selectedWithholdingIndex;

        private readonly ISATAXESService _sataxesService;
        
        public string FilterText
        {
            get { return _filterText; }
            set 
            { 
                _filterText = value;
                OnPropertyChanged(nameof(FilterText));
                // The search is started but not awaited, so the setter returns before any results
                // arrive.
                SearchWithholdings();
            }
        }

        /// <summary>
        /// Starts empty so that the list binding has a collection before the first search.
        /// </summary>
        private ObservableCollection<SATAXESEntity> _withholdings = [];
        public ObservableCollection<SATAXESEntity> Withholdings
        {
            get { return _withholdings; }
            set
            {
                _withholdings = value;
                OnPropertyChanged(nameof(Withholdings));
            }
        }
        public SATAXESEntity SelectedWithholding
        {
            get { return _selectedWithholding; }
            set
            {

                _selectedWithholding = value;
                OnPropertyChanged(nameof(SelectedWithholding));
            }
        }
        public int SelectedWithholdingIndex
        {
            get { return _selectedWithholdingIndex; }
            set
            {
                _selectedWithholdingIndex = value;
                OnPropertyChanged(nameof(SelectedWithholdingIndex));
            }
        }

        /// <summary>
        /// Logica para la vista de busqueda de retenciones
        /// </summary>
        public WithholdingSearchViewModel(ISATAXESService sataxesService)
        {
            _sataxesService = sataxesService;
        }

        /// <summary>
        /// Intenta buscar retenciones filtrando en los codigos sin paginacion
        /// </summary>
        public async void SearchWithholdings()
        {
            (ICollection<SATAXESEntity> foundWithholdings, bool success, string errMessage)
                = await _sataxesService.GetAllWithFilter(FilterText, 0, 1);

            // On success the found items are shown even when none match; on failure Withholdings
            // keeps its previous contents.
            if (success)
            {
                // A new collection replaces the old one rather than being filled in place, and the
                // setter raises the change notification the view needs.
                Withholdings = new ObservableCollection<SATAXESEntity>(foundWithholdings);
                return;
            }

            MessageBox.Show("Error al buscar retenciones: " + errMessage, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
}
