/*
 * Holds ten free-text note strings for a view to bind to, with each setter storing the value and
 * raising a change notification carrying that property's name. OperationComplete is a plain
 * auto-property and raises no notification when it is set.
 */
namespace Cuentas_por_pagar.ViewModel
{
    public class NotesViewModel : ViewModelBase
    {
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
        /// Each setter raises the notification even when the new value equals the old one, and the
        /// literal passed to OnPropertyChanged must match the property name exactly or bound
        /// controls will not refresh.
        /// </summary>
        public string Note1
        {
            get => _note1;
            set
            {
                _note1 = value;
                OnPropertyChanged("Note1");
            }
        }

        public string Note2
        {
            get => _note2;
            set
            {
                _note2 = value;
                OnPropertyChanged("Note2");
            }
        }

        public string Note3
        {
            get => _note3;
            set
            {
                _note3 = value;
                OnPropertyChanged("Note3");
            }
        }

        public string Note4
        {
            get => _note4;
            set
            {
                _note4 = value;
                OnPropertyChanged("Note4");
            }
        }

        public string Note5
        {
            get => _note5;
            set
            {
                _note5 = value;
                OnPropertyChanged("Note5");
            }
        }

        public string Note6
        {
            get => _note6;
            set
            {
                _note6 = value;
                OnPropertyChanged("Note6");
            }
        }

        public string Note7
        {
            get => _note7;
            set
            {
                _note7 = value;
                OnPropertyChanged("Note7");
            }
        }

        public string Note8
        {
            get => _note8;
            set
            {
                _note8 = value;
                OnPropertyChanged("Note8");
            }
        }

        public string Note9
        {
            get => _note9;
            set
            {
                _note9 = value;
                OnPropertyChanged("Note9");
            }
        }

        public string Note10
        {
            get => _note10;
            set
            {
                _note10 = value;
                OnPropertyChanged("Note10");
            }
        }
        /// <summary>
        /// A change to this flag is not announced, so a binding to it only reads it when the
        /// binding is first evaluated.
        /// </summary>
        public bool OperationComplete { get; set; }

        /// <summary>
        /// Nothing is initialised here, so all ten notes start as null until something assigns
        /// them.
        /// </summary>
        public NotesViewModel()
        {

        }
    }
}
