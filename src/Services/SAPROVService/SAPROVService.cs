/*
 * Wraps the repository's filtered, paged provider query. It turns the result into an observable
 * collection for binding, and converts exceptions into a failed tuple.
 */
using Entities.SAINTEntities;
using Repository.SAPROVRepository;
using System.Collections.ObjectModel;

namespace Services.SAPROVService
{
    public class SAPROVService : ISAPROVService
    {
        private readonly ISAPROVRepository _saprovRepository;

        public SAPROVService(ISAPROVRepository saprovRepository)
        {
            _saprovRepository = saprovRepository;
        }

        /// <summary>
        /// found: proveedores encontrados desde skip en adelante (más de take indica que hay otra página)
        /// </summary>
        public async Task<(ObservableCollection<SAPROVEntity>, int found, bool, string)> GetAllWithFilterAsync(string? filter, bool onlyWithBalance, int skip, int take)
        {
            try
            {
                (List<SAPROVEntity> providers, int total) = await _saprovRepository.GetAllWithFilterAsync(filter, onlyWithBalance, skip, take);
                // found is total minus skip. With total 35, skip 10 and take 10, found is 25,
                // which is more than take, so another page exists. With total 25 and skip 20,
                // found is 5, and no page follows.
                return (new ObservableCollection<SAPROVEntity>(providers), total - skip, true, string.Empty);
            }
            catch (Exception ex)
            {
                // On failure, found is 0 and the collection is empty, so paging logic sees no
                // further pages.
                return (new ObservableCollection<SAPROVEntity>(), 0, false, ex.Message);
            }
        }
    }
}
