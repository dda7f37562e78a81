/*
 * Finds an SSUSRS entity by exact CodUsua through ApplicationDbContext, either awaited or
 * blocking. Each returns null when nothing matches, and reads without change tracking.
 */
using Entities.SAINTEntities;
using Microsoft.EntityFrameworkCore;
using Repository.DBContextFolder;

namespace Repository.SSUSRSRepository
{
    public class SSUSRSRepository : ISSUSRSRepository
    {
        private readonly ApplicationDbContext _context;

        public SSUSRSRepository(ApplicationDbContext context)
        {
            _context = context;
        }

        public async Task<SSUSRSEntity?> GetByCodUsuaAsync(string codUsua)
        {
            // No ordering is applied, so if several rows share a CodUsua, which one comes back is
            // not fixed.
            return await _context.SSUSRS.AsNoTracking().FirstOrDefaultAsync(e => e.CodUsua == codUsua);
        }

        public SSUSRSEntity? GetByCodUsua(string codUsua)
        {
            return _context.SSUSRS.AsNoTracking().FirstOrDefault(e => e.CodUsua == codUsua);
        }
    }
}
