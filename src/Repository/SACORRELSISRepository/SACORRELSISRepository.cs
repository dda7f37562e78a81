/*
 * Reads a SACORRELSIS row by field name, untracked, through a shared context.
 */
using Entities.SAINTEntities;
using Microsoft.EntityFrameworkCore;
using Repository.DBContextFolder;

namespace Repository.SACORRELSISRepository
{
    public class SACORRELSISRepository : ISACORRELSISRepository
    {
        private readonly ApplicationDbContext _context;

        public SACORRELSISRepository(ApplicationDbContext context)
        {
            _context = context;
        }

        public async Task<SACORRELSISEntity?> GetByFieldName(string fieldName)
        {
            // The key also includes CodSucu, so several rows can share a field name, and no
            // ordering fixes which one is returned.
            return await _context.SACORRELSIS.AsNoTracking().FirstOrDefaultAsync(e => e.FieldName == fieldName);
        }
    }
}
