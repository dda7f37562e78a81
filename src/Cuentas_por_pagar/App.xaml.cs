/*
 * Starts the WPF accounts-payable application: it sets FastReport's global options, builds an
 * Autofac container and opens the splash window. The container is filled from a Microsoft DI
 * collection and then from the Register* methods, which wire the database context, repositories,
 * services, utilities, named view models and named windows. FastReport designer open and save
 * events are routed to dialogs shown through the navigation service, so reports are loaded from
 * and stored to the database by name rather than as disk files. Those handlers depend on _scope,
 * _navigationService and _reportService, all assigned in OnStartup before any designer can be
 * opened.
 */
using Autofac;
using Autofac.Extensions.DependencyInjection;
using Cuentas_por_pagar.NavigationService;
using Cuentas_por_pagar.View;
using Cuentas_por_pagar.View.ReportControls;
using Cuentas_por_pagar.View.Search;
using Cuentas_por_pagar.ViewModel;
using Cuentas_por_pagar.ViewModel.ReportControls;
using Cuentas_por_pagar.ViewModel.Search;
using Entities.APPEntities;
using FastReport.Design;
using FastReport.Utils;
using Microsoft.Extensions.DependencyInjection;
using Repository.BankRepository;
using Repository.CXPConfiguratorRepository;
using Repository.DBContextFolder;
using Repository.LicenseRepository;
using Repository.ReportRepository;
using Repository.SAACXPRepository;
using Repository.SACONFRepository;
using Repository.SACORRELSISRepository;
using Repository.SAESTARepository;
using Repository.SAOPERRepository;
using Repository.SAPROVRepository;
using Repository.SATARJRepository;
using Repository.SATAXESRepository;
using Repository.SAVENDRepository;
using Repository.SBBANCRepository;
using Repository.SBCTASRepository;
using Repository.SSUSRSRepository;
using Services.CXPConfiguratorService;
using Services.DatabaseService;
using Services.LicenseService;
using Services.ReportService;
using Services.SAACXPService;
using Services.SACONFService;
using Services.SACORRELSISService;
using Services.SAESTAService;
using Services.SAOPERService;
using Services.SAPROVService;
using Services.SATARJService;
using Services.SATAXESService;
using Services.SAVENDService;
using Services.SBCTASService;
using Services.SSUSRSService;
using System.Windows;
using System.Windows.Forms;
using Utilities.CryptographyUtility;

namespace Cuentas_por_pagar
{
    /// <summary>
    /// Lógica de interacción para App.xaml
    /// </summary>
    public partial class App : System.Windows.Application
    {
        /// <summary>
        /// Root container built once in OnStartup; _navigationService and _reportService are
        /// resolved directly from it.
        /// </summary>
        private IContainer _container;
        /// <summary>
        /// Single child scope opened at startup; the report handlers resolve their dialog view
        /// models from it, so lifetime-scoped dependencies of those view models are shared for the
        /// rest of the run.
        /// </summary>
        private ILifetimeScope _scope;
        /// <summary>
        /// Used by the startup code and both dialog handlers to show windows by their registered
        /// names.
        /// </summary>
        private INavigationService _navigationService;
        /// <summary>
        /// Report lookup, insert and update used by CustomSaveReport_Handler.
        /// </summary>
        private IReportService _reportService;

        /// <summary>
        /// Sets FastReport options, builds the container and opens the first window. The container
        /// must exist before NavigateToNewWindow, because windows are resolved from it by name.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            // Runs the base startup first, which raises the Application.Startup event before any
            // of this setup.
            base.OnStartup(e);

            // These Config settings are static, so they apply to every report and designer opened
            // anywhere in the process.
            FastReport.Utils.Config.ReportSettings.ShowProgress = true;

            FastReport.Utils.Config.DesignerSettings.ShowInTaskbar = true;
            // New reports created in the designer use C# for their script code.
            FastReport.Utils.Config.ReportSettings.DefaultLanguage = FastReport.Language.CSharp;

            // Subscribing to the four Custom* events makes the designer's open and save dialogs
            // and file reads and writes go through the handlers below. They are subscribed before
            // the container exists, which is fine only because no designer can be opened until
            // startup has finished.
            FastReport.Utils.Config.DesignerSettings.CustomOpenDialog += (sender, e) => { CustomOpenDialog_Handler(sender, e); };
            FastReport.Utils.Config.DesignerSettings.CustomOpenReport += (sender, e) => { CustomOpenReport_Handler(sender, e); };
            FastReport.Utils.Config.DesignerSettings.CustomSaveDialog += (sender, e) => { CustomSaveDialog_Handler(sender, e); };
            FastReport.Utils.Config.DesignerSettings.CustomSaveReport += (sender, e) => { CustomSaveReport_Handler(sender, e); };

            // Configuración de servicios (inyección de dependencias)
            ServiceCollection services = new ServiceCollection();
            // Runs before builder.Populate copies the collection into Autofac, so anything added
            // there is visible to the container.
            ConfigureServices(services);

            // Configurar Autofac
            ContainerBuilder builder = new ContainerBuilder();
            // Populate runs before RegisterTypes; in Autofac the last registration for a service
            // becomes its default, so an Autofac registration here overrides one from the
            // ServiceCollection for the same service.
            builder.Populate(services); // Añade servicios de Microsoft.Extensions.DependencyInjection a Autofac
            RegisterTypes(builder);    // Añade tu registro de Autofac

            _container = builder.Build();
            // The scope is created from the finished container, so it sees every registration made
            // above.
            _scope = _container.BeginLifetimeScope(); // Usar LifetimeScope para servicios no singleton.
            _navigationService = _container.Resolve<INavigationService>();
            _reportService = _container.Resolve<IReportService>();

            // The name must match a window registered in RegisterViews; SplashScreenView is
            // lifetime-scoped, so repeated resolves from the same scope return one instance.
            _navigationService.NavigateToNewWindow("SplashScreenView");
        }

        /// <summary>
        /// Replaces the designer's file-open dialog with a report picker. On success it hands the
        /// chosen report's name and serialized content to the designer, which then raises
        /// CustomOpenReport with the same values.
        /// </summary>
        private async void CustomOpenDialog_Handler(object sender, OpenSaveDialogEventArgs e)
        {
            // The view model is registered per dependency, so every open gets a fresh instance
            // with no selection carried over from an earlier open.
            ReportsConfiguratorViewModel viewModel = _scope.ResolveNamed<ReportsConfiguratorViewModel>("ReportsConfiguratorViewModel");

            // Initialize runs before OperationType is set and before the dialog is shown.
            viewModel.Initialize();
            viewModel.OperationType = 1;
            
            // OperationComplete is read on the next line, so this call has to return only after
            // the dialog closes.
            _navigationService.NavigateToDialog("ReportsConfiguratorView", viewModel);

            if (viewModel.OperationComplete)
            {
                // Clearing Cancel lets the designer go on to CustomOpenReport with the FileName
                // and Data set here.
                e.Cancel = false;
                // This name becomes the report's FileName in CustomOpenReport, and a later save
                // uses it as the lookup key, so reopening and saving a report updates its stored
                // row instead of adding a new one.
                e.FileName = viewModel.SelectedReport.Name;
                e.Data = viewModel.SelectedReport.Report;
            }
            else
            {
                // If the dialog is closed without a selection, the designer stops and nothing is
                // loaded.
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Loads the report chosen by CustomOpenDialog_Handler; e.Data carries the serialized
        /// report text set there.
        /// </summary>
        private void CustomOpenReport_Handler(object sender, OpenSaveReportEventArgs e)
        {
            // Set before loading so the designer shows the stored name and offers it again when
            // saving.
            e.Report.FileName = e.FileName;

            e.Report.LoadFromString(e.Data.ToString());
        }

        /// <summary>
        /// Replaces the designer's save dialog with a prompt for the report name under which it
        /// will be stored.
        /// </summary>
        private void CustomSaveDialog_Handler(object sender, OpenSaveDialogEventArgs e)
        {
            // Per-dependency registration, so each save prompt starts with its own instance.
            RequestReportNameViewModel viewModel = _scope.ResolveNamed<RequestReportNameViewModel>("RequestReportNameViewModel");

            // Prefilling with the current name means that accepting the default keeps the same
            // key; for example, a report opened as "Ventas" is saved again as "Ventas" and takes
            // the update branch in CustomSaveReport_Handler.
            viewModel.ReportName = e.FileName;

            _navigationService.NavigateToDialog("RequestReportNameView", viewModel);

            // As with the open dialog, this result is read after NavigateToDialog returns.
            if (viewModel.OperationCompleted)
            {
                e.Cancel = false;
                e.FileName = viewModel.ReportName;                
            }
            else
            {
                // A cancelled prompt stops the save, so CustomSaveReport is not raised.
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Saves the designer's report as an upsert keyed by name. It serializes the report, looks
        /// the name up, then updates the existing row or adds a new one, and reports each outcome
        /// in a message box. Because the handler is async void, the designer regains control at the
        /// first await while the lookup and write carry on.
        /// </summary>
        private async void CustomSaveReport_Handler(object sender, OpenSaveReportEventArgs e)
        {
            // SaveToString produces the same text format that CustomOpenReport_Handler later
            // passes to LoadFromString.
            ReportEntity newReport = new ReportEntity()
            {
                Name = e.FileName,
                Report = e.Report.SaveToString()
            };
            (ReportEntity? existingReport, bool operationCompleted, string errorMessage) = await _reportService.GetReportByName(e.FileName);

            // When the lookup itself fails, neither update nor insert is tried and only
            // errorMessage is shown.
            if (operationCompleted)
            {
                // A non-null result means the name is already stored. For example, if "Ventas"
                // exists with ID 7, newReport takes ID 7 and UpdateReport replaces that row; a
                // null result sends the report to AddReport as a new row.
                if (existingReport != null)
                {
                    // Copying the ID tells UpdateReport which row to overwrite.
                    newReport.ID = existingReport.ID;

                    (bool UpdatedSuccessfully, string errorMessageOperation) = await _reportService.UpdateReport(newReport);

                    // Update failures show the service's error text; success shows a confirmation
                    // message.
                    if (!UpdatedSuccessfully)
                    {
                        System.Windows.Forms.MessageBox.Show("Error al guardar el reporte: " + errorMessageOperation + ".",
                            "ERROR",
                             MessageBoxButtons.OK,
                             MessageBoxIcon.Error);
                    }
                    else
                    {
                        System.Windows.Forms.MessageBox.Show("Reporte " + newReport.Name + " actualizado correctamente.",
                            "INFORMACION",
                             MessageBoxButtons.OK,
                             MessageBoxIcon.Information);
                    }
                }
                else
                {
                    (bool InsertedSuccessfully, string errorMessageOperation) = await _reportService.AddReport(newReport);

                    // The insert branch reports its outcome the same way, with "guardado" in place
                    // of "actualizado".
                    if (!InsertedSuccessfully)
                    {
                        System.Windows.Forms.MessageBox.Show("Error al guardar el reporte: " + errorMessageOperation + ".",
                            "ERROR",
                             MessageBoxButtons.OK,
                             MessageBoxIcon.Error);
                    }
                    else
                    {
                        System.Windows.Forms.MessageBox.Show("Reporte " + newReport.Name + " guardado correctamente.",
                            "INFORMACION",
                             MessageBoxButtons.OK,
                             MessageBoxIcon.Information);
                    }
                }
            }
            else
            {
                // Reached only when GetReportByName reports that it did not complete.
                System.Windows.Forms.MessageBox.Show("Error al guardar el reporte: " + errorMessage + ".",
                            "ERROR",
                             MessageBoxButtons.OK,
                             MessageBoxIcon.Error);
            }
        }

        // Configure services for dependency injection
        private void ConfigureServices(IServiceCollection services)
        {
            // Cuando necesitemos algo adicional del Microsoft.Extensions, se hace su configuración aquí
        }

        /// <summary>
        /// The order of these calls only affects which registration wins if the same service is
        /// registered more than once; resolution itself happens later.
        /// </summary>
        private void RegisterTypes(ContainerBuilder builder)
        {
            // ApplicationDbContext is per dependency, so each repository that asks for one gets
            // its own context, even inside a single scope.
            RegisterDBContext(builder);
            RegisterRepositories(builder);
            RegisterServices(builder);
            RegisterUtilities(builder);
            RegisterViewModels(builder);
            RegisterViews(builder);
        }

        private void RegisterDBContext(ContainerBuilder builder)
        {
            builder.RegisterType<ApplicationDbContext>().AsSelf().InstancePerDependency();
        }

        private void RegisterRepositories(ContainerBuilder builder)
        {
            // Repositories are per lifetime scope: within _scope each interface resolves to one
            // shared instance.
            builder.RegisterType<ReportRepository>().As<IReportRepository>().InstancePerLifetimeScope();
            builder.RegisterType<SBBANCRepository>().As<ISBBANCRepository>().InstancePerLifetimeScope();
            builder.RegisterType<BankRepository>().As<IBankRepository>().InstancePerLifetimeScope();
            builder.RegisterType<SBCTASRepository>().As<ISBCTASRepository>().InstancePerLifetimeScope();
            builder.RegisterType<CXPConfiguratorRepository>().As<ICXPConfiguratorRepository>().InstancePerLifetimeScope();
            builder.RegisterType<SATAXESRepository>().As<ISATAXESRepository>().InstancePerLifetimeScope();
            builder.RegisterType<SAACXPRepository>().As<ISAACXPRepository>().InstancePerLifetimeScope();
            builder.RegisterType<SAESTARepository>().As<ISAESTARepository>().InstancePerLifetimeScope();
            builder.RegisterType<SAPROVRepository>().As<ISAPROVRepository>().InstancePerLifetimeScope();
            builder.RegisterType<SAOPERRepository>().As<ISAOPERRepository>().InstancePerLifetimeScope();
            builder.RegisterType<SAVENDRepository>().As<ISAVENDRepository>().InstancePerLifetimeScope();
            builder.RegisterType<SACORRELSISRepository>().As<ISACORRELSISRepository>().InstancePerLifetimeScope();
            builder.RegisterType<SATARJRepository>().As<ISATARJRepository>().InstancePerLifetimeScope();
            builder.RegisterType<SSUSRSRepository>().As<ISSUSRSRepository>().InstancePerLifetimeScope();
            builder.RegisterType<SACONFRepository>().As<ISACONFRepository>().InstancePerLifetimeScope();
            builder.RegisterType<LicenseRepository>().As<ILicenseRepository>().InstancePerLifetimeScope();
        }

        private void RegisterServices(ContainerBuilder builder)
        {
            // Services share the repositories of the scope they are resolved from.
            builder.RegisterType<ReportService>().As<IReportService>().InstancePerLifetimeScope();
            builder.RegisterType<CXPConfiguratorService>().As<ICXPConfiguratorService>().InstancePerLifetimeScope();
            builder.RegisterType<SBCTASService>().As<ISBCTASService>().InstancePerLifetimeScope();
            builder.RegisterType<SAOPERService>().As<ISAOPERService>().InstancePerLifetimeScope();
            builder.RegisterType<SATAXESService>().As<ISATAXESService>().InstancePerLifetimeScope();
            builder.RegisterType<SATARJService>().As<ISATARJService>().InstancePerLifetimeScope();
            builder.RegisterType<SAACXPService>().As<ISAACXPService>().InstancePerLifetimeScope();
            builder.RegisterType<SAESTAService>().As<ISAESTAService>().InstancePerLifetimeScope();
            builder.RegisterType<SAPROVService>().As<ISAPROVService>().InstancePerLifetimeScope();
            builder.RegisterType<SAOPERService>().As<ISAOPERService>().InstancePerLifetimeScope();
            builder.RegisterType<SAVENDService>().As<ISAVENDService>().InstancePerLifetimeScope();
            builder.RegisterType<SACORRELSISService>().As<ISACORRELSISService>().InstancePerLifetimeScope();
            builder.RegisterType<SATARJService>().As<ISATARJService>().InstancePerLifetimeScope();
            builder.RegisterType<SACONFService>().As<ISACONFService>().InstancePerLifetimeScope();
            builder.RegisterType<SSUSRSService>().As<ISSUSRSService>().InstancePerLifetimeScope();
            builder.RegisterType<DatabaseService>().As<IDatabaseService>().InstancePerLifetimeScope();
            builder.RegisterType<LicenseService>().As<ILicenseService>().InstancePerLifetimeScope();
            // NavigationService is registered as a service and resolved in OnStartup; its lifetime
            // is per scope, like the other services.
            builder.RegisterType<NavigationService.NavigationService>().As<INavigationService>().InstancePerLifetimeScope();
        }

        private void RegisterUtilities(ContainerBuilder builder)
        {
            // CryptographyUtility is available to any component that depends on
            // ICryptographyUtility.
            builder.RegisterType<CryptographyUtility>().As<ICryptographyUtility>().InstancePerLifetimeScope();
        }

        private void RegisterViewModels(ContainerBuilder builder)
        {
            // Dialog view models are registered under their concrete type and a name, so callers
            // must use ResolveNamed with that type and name, as the report handlers do.
            builder.RegisterType<RequestReportNameViewModel>().Named<RequestReportNameViewModel>("RequestReportNameViewModel").InstancePerDependency();
            builder.RegisterType<ReportsConfiguratorViewModel>().Named<ReportsConfiguratorViewModel>("ReportsConfiguratorViewModel").InstancePerDependency();
            builder.RegisterType<DocumentDetailViewModel>().Named<DocumentDetailViewModel>("DocumentDetailViewModel").InstancePerDependency();
            builder.RegisterType<NotesViewModel>().Named<NotesViewModel>("NotesViewModel").InstancePerDependency();
            builder.RegisterType<WithholdingViewModel>().Named<WithholdingViewModel>("WithholdingViewModel").InstancePerDependency();
            builder.RegisterType<ApplyIVAWithholdingViewModel>().Named<ApplyIVAWithholdingViewModel>("ApplyIVAWithholdingViewModel").InstancePerDependency();
            builder.RegisterType<ConfiguratorViewModel>().Named<ConfiguratorViewModel>("ConfiguratorViewModel").InstancePerDependency();

            builder.RegisterType<BankAccountSearchViewModel>().Named<BankAccountSearchViewModel>("BankAccountSearchViewModel").InstancePerDependency();
            builder.RegisterType<PaymentInstrumentSearchViewModel>().Named<PaymentInstrumentSearchViewModel>("PaymentInstrumentSearchViewModel").InstancePerDependency();
            builder.RegisterType<OperationTypeSearchViewModel>().Named<OperationTypeSearchViewModel>("OperationTypeSearchViewModel").InstancePerDependency();
            builder.RegisterType<WithholdingSearchViewModel>().Named<WithholdingSearchViewModel>("WithholdingSearchViewModel").InstancePerDependency();

            // These are registered under the name with service type object, so a lookup must ask
            // for object with that name; asking by concrete type with the name will not match.
            builder.RegisterType<DebitNotesViewModel>().Named<object>("DebitNotesViewModel").InstancePerDependency();
            builder.RegisterType<CreditNotesViewModel>().Named<object>("CreditNotesViewModel").InstancePerDependency();
            builder.RegisterType<CompleteAdvancePayViewModel>().Named<object>("CompleteAdvancePayViewModel").InstancePerDependency();
            builder.RegisterType<CompleteInvoicesPayViewModel>().Named<object>("CompleteInvoicesPayViewModel").InstancePerDependency();
            builder.RegisterType<PendingDocumentsViewModel>().Named<object>("PendingDocumentsViewModel").InstancePerDependency();

            // Main-menu, splash, connection and login view models are per lifetime scope:
            // resolving one from the same scope returns the same instance each time.
            builder.RegisterType<MainMenuViewModel>().Named<object>("MainMenuViewModel").InstancePerLifetimeScope();
            builder.RegisterType<SplashScreenViewModel>().Named<object>("SplashScreenViewModel").InstancePerLifetimeScope();
            builder.RegisterType<ConnectionViewModel>().Named<object>("ConnectionViewModel").InstancePerLifetimeScope();
            builder.RegisterType<LoginViewModel>().Named<object>("LoginViewModel").InstancePerLifetimeScope();
        }

        /// <summary>
        /// Windows are registered as Window under string names, and those names are the strings
        /// passed to the navigation service, as in "SplashScreenView" and "ReportsConfiguratorView"
        /// above.
        /// </summary>
        private void RegisterViews(ContainerBuilder builder)
        {
            // Per-dependency windows are created fresh on each resolve, so a closed dialog window
            // is never handed out again.
            builder.RegisterType<RequestReportNameView>().Named<System.Windows.Window>("RequestReportNameView").InstancePerDependency();

            builder.RegisterType<ReportsConfiguratorView>().Named<Window>("ReportsConfiguratorView").InstancePerDependency();
            builder.RegisterType<DocumentDetailView>().Named<Window>("DocumentDetailView").InstancePerDependency();
            builder.RegisterType<NotesView>().Named<Window>("NotesView").InstancePerDependency();
            builder.RegisterType<WithholdingView>().Named<Window>("WithholdingView").InstancePerDependency();
            builder.RegisterType<ApplyIVAWithholdingView>().Named<Window>("ApplyIVAWithholdingView").InstancePerDependency();
            builder.RegisterType<ConfiguratorView>().Named<Window>("ConfiguratorView").InstancePerDependency();

            builder.RegisterType<BankAccountSearchView>().Named<Window>("BankAccountSearchView").InstancePerDependency();
            builder.RegisterType<PaymentInstrumentSearchView>().Named<Window>("PaymentInstrumentSearchView").InstancePerDependency();
            builder.RegisterType<OperationTypeSearchView>().Named<Window>("OperationTypeSearchView").InstancePerDependency();
            builder.RegisterType<WithholdingSearchView>().Named<Window>("WithholdingSearchView").InstancePerDependency();

            builder.RegisterType<DebitNotesView>().Named<Window>("DebitNotesView").InstancePerDependency();
            builder.RegisterType<CreditNotesView>().Named<Window>("CreditNotesView").InstancePerDependency();
            builder.RegisterType<CompleteAdvancePayView>().Named<Window>("CompleteAdvancePayView").InstancePerDependency();
            builder.RegisterType<CompleteInvoicesPayView>().Named<Window>("CompleteInvoicesPayView").InstancePerDependency();
            builder.RegisterType<PendingDocumentsView>().Named<Window>("PendingDocumentsView").InstancePerDependency();

            // Main, login, splash and connection windows are per lifetime scope, so within one
            // scope each name always resolves to the same Window instance.
            builder.RegisterType<MainMenuView>().Named<Window>("MainMenuView").InstancePerLifetimeScope();
            builder.RegisterType<LoginView>().Named<Window>("LoginView").InstancePerLifetimeScope();
            builder.RegisterType<SplashScreenView>().Named<Window>("SplashScreenView").InstancePerLifetimeScope();
            builder.RegisterType<ConnectionView>().Named<Window>("ConnectionView").InstancePerLifetimeScope();
        }
    }
}
