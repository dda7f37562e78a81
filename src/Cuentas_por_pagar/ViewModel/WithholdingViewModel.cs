/*
 * Maintains the withholdings of one document: a search dialog supplies the tax, its amount is
 * derived from TaxBase and the tax definition, and the result is clipped to what MaxAmount leaves
 * after the lines already present. TaxBase and MaxAmount raise no notifications and must be set by
 * the caller before searching.
 */
using Autofac;
using Cuentas_por_pagar.NavigationService;
using Cuentas_por_pagar.ViewModel.Search;
using Entities.APPDtos.CXC;
using Entities.SAINTEntities;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace Cuentas_por_pagar.ViewModel
{
    /// <summary>
    /// Retenciones de ISLR de un documento: su suma nunca pasa de MaxAmount
    /// </summary>
    public class WithholdingViewModel : ViewModelBase
    {
        private ObservableCollection<OperationWithholdingsDto> _withholdings = [];
        private OperationWithholdingsDto? _selectedWithholding;

        private readonly ILifetimeScope _scope;
        private readonly INavigationService _navigationService;

        public ObservableCollection<OperationWithholdingsDto> Withholdings
        {
            get { return _withholdings; }
            set
            {
                _withholdings = value;
                OnPropertyChanged(nameof(Withholdings));
            }
        }

        public OperationWithholdingsDto? SelectedWithholding
        {
            get { return _selectedWithholding; }
            set
            {
                _selectedWithholding = value;
                OnPropertyChanged(nameof(SelectedWithholding));
            }
        }

        public decimal TaxBase { get; set; }
        public decimal MaxAmount { get; set; }

        public ICommand SearchCommand { get; }
        public ICommand RemoveCommand { get; }

        public WithholdingViewModel(ILifetimeScope scope, INavigationService navigationService)
        {
            _scope = scope;
            _navigationService = navigationService;

            SearchCommand = new ViewModelCommand(ExecuteSearchCommand);
            RemoveCommand = new ViewModelCommand(ExecuteRemoveCommand, obj => SelectedWithholding != null);
        }

        private void ExecuteSearchCommand(object obj)
        {
            WithholdingSearchViewModel viewModel = _scope.ResolveNamed<WithholdingSearchViewModel>("WithholdingSearchViewModel");
            viewModel.SearchWithholdings();

            // Continues only when the dialog result is true; false or null adds nothing.
            if (_navigationService.NavigateToDialog("WithholdingSearchView", viewModel) == true)
            {
                SATAXESEntity tax = viewModel.SelectedWithholding;
                // With EsPorct 1 the amount is a percentage of TaxBase minus Sustraendo: a base of
                // 1000, MtoTax 3 and Sustraendo 10 give 20. Any other EsPorct uses MtoTax as is.
                decimal amount = tax.EsPorct == 1 ? TaxBase * tax.MtoTax / 100 - tax.Sustraendo : tax.MtoTax;

                // The existing sum is taken before Add runs, so with MaxAmount 50 and 40 already
                // withheld, a computed 20 becomes 10; results below zero, for example when
                // Sustraendo exceeds the percentage, become 0.
                Withholdings.Add(new OperationWithholdingsDto
                {
                    CodRete = tax.CodTaxs,
                    Descrip = tax.Descrip,
                    BaseReten = TaxBase,
                    Porcentaje = tax.MtoTax,
                    Sustraendo = tax.Sustraendo,
                    Retencion = Math.Max(0, Math.Min(amount, MaxAmount - Withholdings.Sum(e => e.Retencion)))
                });
            }
        }

        private void ExecuteRemoveCommand(object obj)
        {
            // Removal frees room under MaxAmount but does not recompute the remaining lines.
            Withholdings.Remove(SelectedWithholding!);
        }
    }
}
