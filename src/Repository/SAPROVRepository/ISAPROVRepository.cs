/*
 * Contract for a filtered, paged provider list returned together with the total number of matches.
 */
using Entities.SAINTEntities;

namespace Repository.SAPROVRepository
{
    public interface ISAPROVRepository
    {
        Task<(List<SAPROVEntity> providers, int total)> GetAllWithFilterAsync(string? filter, bool onlyWithBalance, int skip, int take);
    }
}
