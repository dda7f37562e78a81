/*
 * Backs an operation-type picker dialog. Initialize loads the types through the service's GetAll
 * and replaces OperationTypes; if the load fails, it shows an error box and returns false so the
 * caller skips the dialog. Nothing here sets SelectedOperationType or OperationComplete; the
 * opener reads both after the dialog returns.
 */
using Entities.SAINTEntities;
using Services.SAOPERService;
using System.Collections.ObjectModel;
using System.Windows.Forms;

namespace Cuentas_por_pagar.ViewModel.Search
{
    public class OperationTypeSearchViewModel : ViewModelBase
    {
        private ObservableCollection<SAOPEREntity> _operationTypes = [];
        /// <summary>
        /// Null until a selection is made; callers read it only when OperationComplete is true.
        /// </summary>
        private SAOPEREntity _selectedOperationType;

        private readonly ISAOPERService _saoperService;

        public ObservableCollection<SAOPEREntity> OperationTypes
        {
            get { return _operationTypes; }
            set
            {
                _operationTypes = value;
                OnPropertyChanged(nameof(OperationTypes));
            }
        }

        public SAOPEREntity SelectedOperationType
        {
            get { return _selectedOperationType; }
            set
            {
                _selectedOperationType = value;
                OnPropertyChanged(nameof(SelectedOperationType));
            }
        }

        /// <summary>
        /// Permite determinar si el usuario seleccionó un tipo de operación o cerró la ventana
        /// </summary>
        public bool OperationComplete { get; set; }

        public OperationTypeSearchViewModel(ISAOPERService saoperService)
        {
            _saoperService = saoperService;
        }

        /// <summary>
        /// target and transactionType pass unchanged to GetAll; on failure OperationTypes keeps its
        /// previous contents.
        /// </summary>
        public async Task<bool> Initialize(int target, int transactionType)
        {
            (ICollection<SAOPEREntity> operationTypes, bool success, string message) = await _saoperService.GetAll(target, transactionType);

            if (!success)
            {
                MessageBox.Show("Error al cargar los tipos de operación: " + message, "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            OperationTypes = new ObservableCollection<SAOPEREntity>(operationTypes);
            return true;
        }
    }
}
