/*
 * Lists providers page by page, each call on its own untracked context from the factory.
 */
using Entities.SAINTEntities;
using Microsoft.EntityFrameworkCore;
using Repository.DBContextFolder;

namespace Repository.SAPROVRepository
{
    public class SAPROVRepository : ISAPROVRepository
    {
        private readonly Func<ApplicationDbContext> _newContext;

        public SAPROVRepository(Func<ApplicationDbContext> newContext)
        {
            _newContext = newContext;
        }

        public async Task<(List<SAPROVEntity> providers, int total)> GetAllWithFilterAsync(string? filter, bool onlyWithBalance, int skip, int take)
        {
            await using ApplicationDbContext context = _newContext();
            IQueryable<SAPROVEntity> query = context.SAPROV.AsNoTracking();

            if (!string.IsNullOrWhiteSpace(filter))
            {
                // Substring match on code, Descrip or ID3; null text columns count as empty, so
                // they never match.
                query = query.Where(e => e.CodProv.Contains(filter) || (e.Descrip ?? "").Contains(filter) || (e.ID3 ?? "").Contains(filter));
            }

            if (onlyWithBalance)
            {
                // Tests for non-zero, so negative balances are kept, unlike the document balance
                // filter.
                query = query.Where(e => e.Saldo != 0);
            }

            // Counted before paging, so the total covers every match. With 45 matches, skip 40 and
            // take 20 give 5 providers and a total of 45.
            int total = await query.CountAsync();
            // Ordering by the key keeps the pages consistent between calls.
            List<SAPROVEntity> providers = await query.OrderBy(e => e.CodProv).Skip(skip).Take(take).ToListAsync();
            return (providers, total);
        }
    }
}
