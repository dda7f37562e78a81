/*
 * Lists active SATAXES rows whose EsLibroI and EsReten equal the given values, optionally narrowed
 * by text, on a fresh untracked context per call.
 */
using Entities.SAINTEntities;
using Microsoft.EntityFrameworkCore;
using Repository.DBContextFolder;

namespace Repository.SATAXESRepository
{
    public class SATAXESRepository : ISATAXESRepository
    {
        private readonly Func<ApplicationDbContext> _newContext;

        public SATAXESRepository(Func<ApplicationDbContext> newContext)
        {
            _newContext = newContext;
        }

        public async Task<List<SATAXESEntity>> GetAllWithFilter(string? filter, int esLibroI, int esReten)
        {
            await using ApplicationDbContext context = _newContext();
            IQueryable<SATAXESEntity> query = context.SATAXES.AsNoTracking().Where(e => e.EsLibroI == esLibroI && e.EsReten == esReten && e.Activo == 1);

            if (!string.IsNullOrWhiteSpace(filter))
            {
                // Substring match on CodTaxs or Descrip, with a null Descrip treated as empty.
                query = query.Where(e => e.CodTaxs.Contains(filter) || (e.Descrip ?? "").Contains(filter));
            }

            // Not paged, unlike the provider and instrument searches; every match is returned,
            // ordered by code.
            return await query.OrderBy(e => e.CodTaxs).ToListAsync();
        }
    }
}
