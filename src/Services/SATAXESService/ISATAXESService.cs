/*
 * Filters taxes by two integer flags, returning the list, a success flag and an error message.
 */
using Entities.SAINTEntities;

namespace Services.SATAXESService
{
    public interface ISATAXESService
    {
        Task<(ICollection<SATAXESEntity>, bool, string)> GetAllWithFilter(string? filter, int esLibroI, int esReten);
    }
}
