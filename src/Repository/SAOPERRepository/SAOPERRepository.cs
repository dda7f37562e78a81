/*
 * Looks up active SAOPER rows through one untracked base query, which both public methods refine.
 */
using Entities.SAINTEntities;
using Microsoft.EntityFrameworkCore;
using Repository.DBContextFolder;

namespace Repository.SAOPERRepository
{
    public class SAOPERRepository : ISAOPERRepository
    {
        private readonly ApplicationDbContext _context;

        public SAOPERRepository(ApplicationDbContext context)
        {
            _context = context;
        }

        public async Task<SAOPEREntity?> GetByCodOper(int target, int transactionType, string codOper)
        {
            // Returns null when the code is inactive or belongs to another type or class, not only
            // when it does not exist.
            return await Search(target, transactionType).FirstOrDefaultAsync(e => e.CodOper == codOper);
        }

        public async Task<List<SAOPEREntity>> GetAll(int target, int transactionType)
        {
            return await Search(target, transactionType).OrderBy(e => e.CodOper).ToListAsync();
        }

        private IQueryable<SAOPEREntity> Search(int target, int transactionType)
        {
            // target is compared with TipoOpe and transactionType with Clase, and only rows with
            // Activo 1 are kept.
            return _context.SAOPER.AsNoTracking().Where(e => e.TipoOpe == target && e.Clase == transactionType && e.Activo == 1);
        }
    }
}
