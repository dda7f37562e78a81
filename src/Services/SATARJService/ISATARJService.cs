/*
 * Searches payment instruments page by page, optionally narrowed by tipoIns, reporting success and
 * errors in the tuple.
 */
using Entities.SAINTEntities;
using System.Collections.ObjectModel;

namespace Services.SATARJService
{
    public interface ISATARJService
    {
        Task<(ObservableCollection<SATARJEntity>, int found, bool, string)> SearchPaymentInstrumentsByFilter(string? filter, int skip, int? tipoIns);
    }
}
