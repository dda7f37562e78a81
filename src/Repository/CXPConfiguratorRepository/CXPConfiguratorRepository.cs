/*
 * Keeps a single configuration record. Reads take the row with the lowest ID without tracking.
 * Saving copies the new values onto that row, or inserts the given object when the table is empty.
 */
using Entities.APPEntities;
using Microsoft.EntityFrameworkCore;
using Repository.DBContextFolder;

namespace Repository.CXPConfiguratorRepository
{
    public class CXPConfiguratorRepository : ICXPConfiguratorRepository
    {
        private readonly ApplicationDbContext _context;

        public CXPConfiguratorRepository(ApplicationDbContext context)
        {
            _context = context;
        }

        public async Task<CXPConfiguratorEntity?> GetCurrentConfiguration()
        {
            // Untracked, so the returned object is a detached snapshot; editing it changes nothing
            // until it is passed to SaveConfiguration.
            return await _context.CXPConfigurator.AsNoTracking().OrderBy(e => e.ID).FirstOrDefaultAsync();
        }

        public async Task SaveConfiguration(CXPConfiguratorEntity configuration)
        {
            // This read is tracked, so the assignments below become an UPDATE when
            // SaveChangesAsync runs.
            CXPConfiguratorEntity? current = await _context.CXPConfigurator.OrderBy(e => e.ID).FirstOrDefaultAsync();

            if (current == null)
            {
                _context.CXPConfigurator.Add(configuration);
            }
            else
            {
                // Only these three fields are copied. The incoming ID is ignored whenever a row
                // already exists.
                current.RegisterInBank = configuration.RegisterInBank;
                current.CodCta = configuration.CodCta;
                current.TakeAccountInTransaction = configuration.TakeAccountInTransaction;
            }

            await _context.SaveChangesAsync();
        }
    }
}
