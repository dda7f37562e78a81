/*
 * Searches payment instruments in fixed pages through the repository. It wraps each page in an
 * observable collection and turns exceptions into a failed tuple.
 */
using Entities.SAINTEntities;
using Repository.SATARJRepository;
using System.Collections.ObjectModel;

namespace Services.SATARJService
{
    public class SATARJService : ISATARJService
    {
        private readonly ISATARJRepository _satarjRepository;

        public SATARJService(ISATARJRepository satarjRepository)
        {
            _satarjRepository = satarjRepository;
        }

        /// <summary>
        /// Páginas de 10; found: instrumentos encontrados desde skip en adelante
        /// </summary>
        public async Task<(ObservableCollection<SATARJEntity>, int found, bool, string)> SearchPaymentInstrumentsByFilter(string? filter, int skip, int? tipoIns)
        {
            try
            {
                (List<SATARJEntity> paymentInstruments, int total) = await _satarjRepository.SearchByFilter(filter, skip, 10, tipoIns);
                // found counts the matches from skip onward. With total 23 and skip 10, found is
                // 13, which is above 10, so a further page exists.
                return (new ObservableCollection<SATARJEntity>(paymentInstruments), total - skip, true, string.Empty);
            }
            catch (Exception ex)
            {
                // On failure, found is 0, so callers see no further pages.
                return (new ObservableCollection<SATARJEntity>(), 0, false, ex.Message);
            }
        }
    }
}
