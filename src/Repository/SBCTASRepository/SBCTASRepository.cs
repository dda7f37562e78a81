/*
 * Reads SBCTAS rows from ApplicationDbContext with AsNoTracking, so a later SaveChanges on the
 * context does not persist changes made to the returned entities. Both queries order by CodCta
 * before skipping.
 */
using Entities.SAINTEntities;
using Microsoft.EntityFrameworkCore;
using Repository.DBContextFolder;

namespace Repository.SBCTASRepository
{
    public class SBCTASRepository : ISBCTASRepository
    {
        private readonly ApplicationDbContext _context;

        public SBCTASRepository(ApplicationDbContext context)
        {
            _context = context;
        }

        public async Task<SBCTASEntity?> GetByCodCta(string codCta, int skip)
        {
            // Skip counts only rows whose CodCta equals the argument. Because the ordering is on
            // that same filtered key, the relative order of several matches is not fixed. A skip
            // at or past the number of matches returns null.
            return await _context.SBCTAS.AsNoTracking().Where(e => e.CodCta == codCta).OrderBy(e => e.CodCta).Skip(skip).FirstOrDefaultAsync();
        }

        public async Task<List<SBCTASEntity>> GetAll(int skip)
        {
            // Returns every row after the first skip rows in CodCta order, with no upper limit.
            return await _context.SBCTAS.AsNoTracking().OrderBy(e => e.CodCta).Skip(skip).ToListAsync();
        }
    }
}
