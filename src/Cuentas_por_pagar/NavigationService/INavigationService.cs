/*
 * Contract for opening views by name, either as a modal dialog that returns its result or as a new
 * window.
 */
namespace Cuentas_por_pagar.NavigationService
{
    public interface INavigationService
    {
        bool? NavigateToDialog(string viewName, object viewModel);
        void NavigateToNewWindow(string viewName, object viewModel = null, bool closeCurrentWindow = true, bool showMaximized = false);
    }
}
