#region Using Directives

using Entities.APPEntities;
using Services.ReportService;
using System.Windows.Forms;
using System.Windows.Input;

#endregion

namespace Cuentas_por_pagar.ViewModel.ReportControls
{
    /// <summary>
    /// Represents a view model that allows users to request a report by specifying a report name.
    /// </summary>
    /// <remarks>This view model supports asynchronous operations and is typically used in scenarios where
    /// users need to provide or select a report name, such as in report generation workflows. It exposes commands and
    /// properties for binding in a WPF application, and raises events to facilitate closing the associated
    /// window.</remarks>
    public class RequestReportNameViewModel : ViewModelBase
    {
        #region Private fields

        private string _reportName;

        private readonly IReportService _reportService;

        #endregion

        #region Public properties

        public string ReportName
        {
            get => _reportName;
            set
            {
                _reportName = value;
                OnPropertyChanged(nameof(ReportName));
            }
        }

        public bool OperationCompleted { get; set; }

        #endregion

        #region Window control bindings

        public ICommand AcceptCommand { get; }

        #endregion

        #region Event to close the window

        public event Action CloseWindow;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="RequestReportNameViewModel"/> class.
        /// </summary>
        /// <param name="reportService">The service responsible for handling report operations.</param>
        public RequestReportNameViewModel(IReportService reportService)
        {
            _reportService = reportService;
            AcceptCommand = new ViewModelCommand(ExecuteAcceptCommand, CanExecuteAcceptCommand);
        }

        private bool CanExecuteAcceptCommand(object obj)
        {
            return !string.IsNullOrWhiteSpace(ReportName);
        }

        private async void ExecuteAcceptCommand(object obj)
        {
            (ReportEntity report, bool success, string errMessage) = await _reportService.GetReportByName(ReportName);

            if (success == false)
            {
                MessageBox.Show("Error al buscar reporte: " + errMessage, "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            if (report is null)
            {
                OperationCompleted = true;
                CloseWindow?.Invoke();
                return;
            }

            if (MessageBox.Show(ReportName + " ya existe. ¿Desea reemplazarlo?", "Reemplazar", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
            {
                OperationCompleted = true;
                CloseWindow?.Invoke();
            }
        }

        #endregion
    }
}
