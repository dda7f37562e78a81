namespace Cuentas_por_pagar.NavigationService
{
    public interface INavigationService
    {
        bool? NavigateToDialog(string viewName, object viewModel);
        void NavigateToNewWindow(string viewName, object viewModel, bool closeCurrentWindow = true);
    }
}
