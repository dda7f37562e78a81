/*
 * Base for view models: subclasses call OnPropertyChanged with a property name to notify bindings
 * that it changed.
 */
using System.ComponentModel;

namespace Cuentas_por_pagar.ViewModel
{
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
