/*
 * Pages providers; the tuple holds the page, a count from skip onward, a success flag and an error
 * message.
 */
using Entities.SAINTEntities;
using System.Collections.ObjectModel;

namespace Services.SAPROVService
{
    public interface ISAPROVService
    {
        Task<(ObservableCollection<SAPROVEntity>, int found, bool, string)> GetAllWithFilterAsync(string? filter, bool onlyWithBalance, int skip, int take);
    }
}
