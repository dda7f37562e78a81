/*
 * Declares an async list of SATAXESEntity filtered by text and two integers.
 */
using Entities.SAINTEntities;

namespace Repository.SATAXESRepository
{
    public interface ISATAXESRepository
    {
        Task<List<SATAXESEntity>> GetAllWithFilter(string? filter, int esLibroI, int esReten);
    }
}
