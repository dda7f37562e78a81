/*
 * Declares lookup and maintenance of reports. Each member returns its success flag and error
 * message in a tuple instead of throwing.
 */
using Entities.APPEntities;

namespace Services.ReportService
{
    public interface IReportService
    {
        Task<(ReportEntity?, bool, string)> GetReportByName(string name);
        Task<(ICollection<ReportEntity>, bool, string)> GetAllReports();
        Task<(bool, string)> AddReport(ReportEntity report);
        Task<(bool, string)> UpdateReport(ReportEntity report);
        Task<(bool, string)> DeleteReport(int id);
    }
}
