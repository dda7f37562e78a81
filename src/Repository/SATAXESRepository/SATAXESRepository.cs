using Entities.SAINTEntities;
using Microsoft.EntityFrameworkCore;
using Repository.DBContextFolder;

namespace Repository.SATAXESRepository
{
    public class SATAXESRepository : ISATAXESRepository
    {
        private readonly ApplicationDbContext _context;

        public SATAXESRepository(ApplicationDbContext context)
        {
            _context = context;
        }

        public async Task<List<SATAXESEntity>> GetAllWithFilter(string? filter, int esLibroI, int esReten)
        {
            IQueryable<SATAXESEntity> query = _context.SATAXES.AsNoTracking().Where(e => e.EsLibroI == esLibroI && e.EsReten == esReten && e.Activo == 1);

            if (!string.IsNullOrWhiteSpace(filter))
            {
                query = query.Where(e => e.CodTaxs.Contains(filter) || (e.Descrip ?? "").Contains(filter));
            }

            return await query.OrderBy(e => e.CodTaxs).ToListAsync();
        }
    }
}
