/*
 * Backs a bank-account picker dialog. Initialize loads the accounts through the service's GetAll
 * and replaces BankAccounts; if the load fails, it shows an error box and returns false so the
 * caller skips the dialog. Nothing here sets SelectedBankAccount or OperationComplete; the opener
 * reads both after the dialog returns.
 */
using Entities.SAINTEntities;
using Services.SBCTASService;
using System.Collections.ObjectModel;
using System.Windows.Forms;

namespace Cuentas_por_pagar.ViewModel.Search
{
    public class BankAccountSearchViewModel : ViewModelBase
    {
        private ObservableCollection<SBCTASEntity> _bankAccounts = [];
        /// <summary>
        /// Null until a selection is made; callers read it only when OperationComplete is true.
        /// </summary>
        private SBCTASEntity _selectedBankAccount;

        private readonly ISBCTASService _sbctasService;

        public ObservableCollection<SBCTASEntity> BankAccounts
        {
            get { return _bankAccounts; }
            set
            {
                _bankAccounts = value;
                OnPropertyChanged(nameof(BankAccounts));
            }
        }

        public SBCTASEntity SelectedBankAccount
        {
            get { return _selectedBankAccount; }
            set
            {
                _selectedBankAccount = value;
                OnPropertyChanged(nameof(SelectedBankAccount));
            }
        }

        /// <summary>
        /// Permite determinar si el usuario seleccionó una cuenta o cerró la ventana
        /// </summary>
        public bool OperationComplete { get; set; }

        public BankAccountSearchViewModel(ISBCTASService sbctasService)
        {
            _sbctasService = sbctasService;
        }

        /// <summary>
        /// skip goes straight to GetAll; on failure BankAccounts keeps its previous contents.
        /// </summary>
        public async Task<bool> Initialize(int skip)
        {
            (ICollection<SBCTASEntity> bankAccounts, bool success, string message) = await _sbctasService.GetAll(skip);

            if (!success)
            {
                MessageBox.Show("Error al cargar las cuentas bancarias: " + message, "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            BankAccounts = new ObservableCollection<SBCTASEntity>(bankAccounts);
            return true;
        }
    }
}
