/*
 * Lists active SATARJ rows page by page, each call on its own untracked context.
 */
using Entities.SAINTEntities;
using Microsoft.EntityFrameworkCore;
using Repository.DBContextFolder;

namespace Repository.SATARJRepository
{
    public class SATARJRepository : ISATARJRepository
    {
        private readonly Func<ApplicationDbContext> _newContext;

        public SATARJRepository(Func<ApplicationDbContext> newContext)
        {
            _newContext = newContext;
        }

        public async Task<(List<SATARJEntity> paymentInstruments, int total)> SearchByFilter(string? filter, int skip, int take, int? tipoIns)
        {
            await using ApplicationDbContext context = _newContext();
            // Inactive rows are excluded before counting, so the total never includes them.
            IQueryable<SATARJEntity> query = context.SATARJ.AsNoTracking().Where(e => e.Activo == 1);

            if (!string.IsNullOrWhiteSpace(filter))
            {
                // Substring match on code or description; a blank or whitespace filter applies no
                // text condition.
                query = query.Where(e => e.CodTarj.Contains(filter) || (e.Descrip ?? "").Contains(filter));
            }

            if (tipoIns.HasValue)
            {
                // A null tipoIns keeps every type.
                query = query.Where(e => e.TipoIns == tipoIns.Value);
            }

            // Counted before Skip and Take. With 12 matches, skip 10 and take 10 return 2 rows and
            // a total of 12.
            int total = await query.CountAsync();
            List<SATARJEntity> paymentInstruments = await query.OrderBy(e => e.CodTarj).Skip(skip).Take(take).ToListAsync();
            return (paymentInstruments, total);
        }
    }
}
