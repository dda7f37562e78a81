/*
 * Contract for a filtered, paged list of payment instruments returned together with the total
 * number of matches.
 */
using Entities.SAINTEntities;

namespace Repository.SATARJRepository
{
    public interface ISATARJRepository
    {
        Task<(List<SATARJEntity> paymentInstruments, int total)> SearchByFilter(string? filter, int skip, int take, int? tipoIns);
    }
}
