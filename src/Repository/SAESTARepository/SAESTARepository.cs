/*
 * Looks up one SAESTA row by CodEsta, synchronously and untracked, and returns null when none
 * matches.
 */
using Entities.SAINTEntities;
using Microsoft.EntityFrameworkCore;
using Repository.DBContextFolder;

namespace Repository.SAESTARepository
{
    public class SAESTARepository : ISAESTARepository
    {
        private readonly ApplicationDbContext _context;

        public SAESTARepository(ApplicationDbContext context)
        {
            _context = context;
        }

        public SAESTAEntity? GetByCodEsta(string codEsta)
        {
            // The result is detached, so changes made to it are never saved through this context.
            return _context.SAESTA.AsNoTracking().FirstOrDefault(e => e.CodEsta == codEsta);
        }
    }
}
