/*
 * Forwards the filtered tax query to the repository unchanged and reports any exception through
 * the tuple instead of throwing.
 */
using Entities.SAINTEntities;
using Repository.SATAXESRepository;

namespace Services.SATAXESService
{
    public class SATAXESService : ISATAXESService
    {
        private readonly ISATAXESRepository _sataxesRepository;

        public SATAXESService(ISATAXESRepository sataxesRepository)
        {
            _sataxesRepository = sataxesRepository;
        }

        public async Task<(ICollection<SATAXESEntity>, bool, string)> GetAllWithFilter(string? filter, int esLibroI, int esReten)
        {
            try
            {
                return (await _sataxesRepository.GetAllWithFilter(filter, esLibroI, esReten), true, string.Empty);
            }
            catch (Exception ex)
            {
                // A failure yields an empty list with the flag false, never a null collection.
                return (new List<SATAXESEntity>(), false, ex.Message);
            }
        }
    }
}
