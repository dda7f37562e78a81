/*
 * Contract for reading reports by name or all together, and for adding, updating and deleting them
 * by ID.
 */
using Entities.APPEntities;

namespace Repository.ReportRepository
{
    public interface IReportRepository
    {
        Task<ReportEntity?> GetByName(string name);
        Task<List<ReportEntity>> GetAll();
        Task Add(ReportEntity report);
        Task Update(ReportEntity report);
        Task Delete(int id);
    }
}
