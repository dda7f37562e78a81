/*
 * Manages report layouts held by the report service. It loads the list, opens the FastReport
 * designer to create or edit a layout, previews, deletes and, in selection mode, picks one.
 * OperationType 0 shows the context menu and 1 shows the select button. SelectReport sets and
 * announces OperationComplete so a watching window can react. Each design or preview session
 * points the layout's first connection at the program's current connection string. After designing
 * or deleting, the list is reloaded from the service.
 */
using Services.DatabaseService;
using Services.ReportService;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Entities.APPEntities;

namespace Cuentas_por_pagar.ViewModel
{
    public class ReportsConfiguratorViewModel : ViewModelBase
    {
        private int _operationType;

        /// <summary>
        /// Created up front because loading clears and refills this same instance. Views bound to
        /// Reports therefore see item changes without a Reports property notification.
        /// </summary>
        private ObservableCollection<ReportEntity> _reports = new ObservableCollection<ReportEntity>();

        private ReportEntity _selectedReport;


        private readonly IDatabaseService _databaseService;
        private readonly IReportService _reportService;

        public ObservableCollection<ReportEntity> Reports
        {
            get => _reports;
            set
            {
                _reports = value;
                OnPropertyChanged("Reports");
            }
        }

        public ReportEntity SelectedReport
        {
            get => _selectedReport;
            set
            {
                _selectedReport = value;
                OnPropertyChanged("SelectedReport");
            }
        }

        /// <summary>
        /// ShowContextMenu and ShowSelectButton are derived from this value, so their notifications
        /// are raised here as well.
        /// </summary>
        public int OperationType
        {
            get => _operationType;
            set
            {
                _operationType = value;
                OnPropertyChanged("OperationType");
                OnPropertyChanged("ShowContextMenu");
                OnPropertyChanged("ShowSelectButton");
            }
        }

        public bool ShowContextMenu => OperationType == 0;
        public bool ShowSelectButton => OperationType == 1;
        public bool OperationComplete { get; set; }

        public ReportsConfiguratorViewModel(IDatabaseService databaseService,
            IReportService reportService)
        {
            _databaseService = databaseService;
            _reportService = reportService;
        }

        /// <summary>
        /// Returns whether loading succeeded. On failure the current list is left as it is and an
        /// error box is shown.
        /// </summary>
        public async Task<bool> Initialize()
        {
            (var result, bool successful, string message) = await _reportService.GetAllReports();

            if (successful)
            {
                Reports.Clear();
                foreach (ReportEntity r in result)
                {
                    Reports.Add(r);
                }
            }
            else
            {
                MessageBox.Show($"Error al cargar los reportes: {message}", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            return successful;
        }

        /// <summary>
        /// A new blank layout gets a connection named Program_Connection to the program's database.
        /// The list is reloaded once Design returns.
        /// </summary>
        public void NewReport()
        {
            using var report = new FastReport.Report();
            var connection = new FastReport.Data.MsSqlDataConnection()
            {
                ConnectionString = _databaseService.GetConnectionString(),
                Name = "Program_Connection",
                Enabled = true
            };
            report.Dictionary.Connections.Add(connection);
           
            report.Design();

            LoadReports();
        }

        public void EditReport(int reportID)
        {
            using var report = new FastReport.Report();
            // The ID must exist in Reports. Otherwise FirstOrDefault yields null and reading Name
            // throws.
            report.FileName = Reports.FirstOrDefault(e => e.ID == reportID).Name;

            report.LoadFromString(Reports.FirstOrDefault(e => e.ID == reportID).Report);

            // A stored layout with no connection gets one added. Otherwise only the first
            // connection's string is overwritten, so the layout runs against this program's
            // database whatever it was saved with.
            if (report.Dictionary.Connections.Count == 0)
            {
                var connection = new FastReport.Data.MsSqlDataConnection()
                {
                    ConnectionString = _databaseService.GetConnectionString(),
                    Name = "Program_Connection"
                };
                report.Dictionary.Connections.Add(connection);
            }
            else
            {
                report.Dictionary.Connections[0].ConnectionString = _databaseService.GetConnectionString();
            }
            
            report.Design();

            LoadReports();
        }

        /// <summary>
        /// Assumes the layout has at least one connection and the ID exists. Any failure, including
        /// those, is caught and shown in a message box instead of propagating.
        /// </summary>
        public void PreviewReport(int reportID)
        {
            try
            {
                using var report = new FastReport.Report();
                report.FileName = Reports.FirstOrDefault(e => e.ID == reportID).Name;
                report.LoadFromString(Reports.FirstOrDefault(e => e.ID == reportID).Report);
                report.Dictionary.Connections[0].ConnectionString = _databaseService.GetConnectionString();
                report.Prepare();
                report.Show();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error al cargar el reporte: " + ex.Message, "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// The report must be in Reports, since its name is read for the confirmation text. Nothing
        /// is deleted unless the user answers Yes.
        /// </summary>
        public async Task RemoveReport(int reportID)
        {
            var reportToDelete = Reports.FirstOrDefault(e => e.ID == reportID);
            var result = System.Windows.Forms.MessageBox.Show($"¿Estás seguro de que deseas eliminar el reporte {reportToDelete.Name}?", "Confirmar eliminación", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Warning);
            
            if (result == System.Windows.Forms.DialogResult.Yes)
            {
                var (successful, message) = await _reportService.DeleteReport(reportID);
                if (successful)
                {
                    // LoadReports is async void and is not awaited, so the success message can
                    // appear before the list has been refreshed.
                    LoadReports();

                    System.Windows.Forms.MessageBox.Show("Reporte eliminado correctamente.", "Éxito", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
                }
                else
                {
                    System.Windows.Forms.MessageBox.Show($"Error al eliminar el reporte: {message}", "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// An unknown ID leaves SelectedReport null, but the operation is still marked complete.
        /// The notification is raised by hand because OperationComplete has no notifying setter.
        /// </summary>
        public void SelectReport(int reportID)
        {
            SelectedReport = Reports.FirstOrDefault(e => e.ID == reportID);
            OperationComplete = true;
            OnPropertyChanged("OperationComplete");
        }

        /// <summary>
        /// Same loading logic as Initialize, but callers cannot await it or see whether it
        /// succeeded. Errors surface only as a message box.
        /// </summary>
        private async void LoadReports()
        {
            (var result, bool successful, string message) = await _reportService.GetAllReports();

            if (successful)
            {
                Reports.Clear();
                foreach (ReportEntity r in result)
                {
                    Reports.Add(r);
                }
            }
            else
            {
                System.Windows.Forms.MessageBox.Show($"Error al cargar los reportes: {message}", "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
        }
    }
}
