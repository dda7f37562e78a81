/*
 * Declares a synchronous lookup of an SAESTAEntity by code, possibly null.
 */
using Entities.SAINTEntities;

namespace Repository.SAESTARepository
{
    public interface ISAESTARepository
    {
        SAESTAEntity? GetByCodEsta(string codEsta);
    }
}
