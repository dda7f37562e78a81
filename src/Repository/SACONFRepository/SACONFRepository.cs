/*
 * Reads and updates SACONF through one shared context, and checks SAOPER for any active operation
 * type.
 */
using Entities.SAINTEntities;
using Microsoft.EntityFrameworkCore;
using Repository.DBContextFolder;

namespace Repository.SACONFRepository
{
    public class SACONFRepository : ISACONFRepository
    {
        private readonly ApplicationDbContext _context;

        public SACONFRepository(ApplicationDbContext context)
        {
            _context = context;
        }

        public async Task<SACONFEntity?> GetConfiguration()
        {
            // Ordering by CodSucu means the lowest key is chosen when there are several rows. The
            // result is null when the table is empty.
            return await _context.SACONF.AsNoTracking().OrderBy(e => e.CodSucu).FirstOrDefaultAsync();
        }

        public async Task<bool> AnyActiveOperationType()
        {
            return await _context.SAOPER.AnyAsync(e => e.Activo == 1);
        }

        public async Task SetCurrentMonth(string mesCurso)
        {
            // Loads every row tracked and sets the same month on each, so a single save updates
            // them all.
            foreach (SACONFEntity configuration in await _context.SACONF.ToListAsync())
            {
                configuration.MesCurso = mesCurso;
            }
            await _context.SaveChangesAsync();
        }
    }
}
