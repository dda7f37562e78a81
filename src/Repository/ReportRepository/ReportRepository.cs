/*
 * Reads and writes report records through one shared context. Reads are untracked, and the tracker
 * is cleared after each save.
 */
using Entities.APPEntities;
using Microsoft.EntityFrameworkCore;
using Repository.DBContextFolder;

namespace Repository.ReportRepository
{
    public class ReportRepository : IReportRepository
    {
        private readonly ApplicationDbContext _context;

        public ReportRepository(ApplicationDbContext context)
        {
            _context = context;
        }

        public async Task<ReportEntity?> GetByName(string name)
        {
            // There is no ordering, so if several reports share a name, which one is returned is
            // not fixed.
            return await _context.Reports.AsNoTracking().FirstOrDefaultAsync(e => e.Name == name);
        }

        public async Task<List<ReportEntity>> GetAll()
        {
            return await _context.Reports.AsNoTracking().OrderBy(e => e.Name).ToListAsync();
        }

        public async Task Add(ReportEntity report)
        {
            _context.Reports.Add(report);
            await _context.SaveChangesAsync();
            // Clearing the tracker lets a later Update attach another instance with the same ID
            // without a tracking conflict.
            _context.ChangeTracker.Clear();
        }

        public async Task Update(ReportEntity report)
        {
            _context.Reports.Update(report);
            await _context.SaveChangesAsync();
            _context.ChangeTracker.Clear();
        }

        public async Task Delete(int id)
        {
            // ExecuteDeleteAsync runs the DELETE directly in the database and needs no
            // SaveChanges. It affects nothing when no row has that ID.
            await _context.Reports.Where(e => e.ID == id).ExecuteDeleteAsync();
        }
    }
}
