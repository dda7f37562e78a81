/*
 * Contract for reading the configuration row, checking for active operation types and setting the
 * current month.
 */
using Entities.SAINTEntities;

namespace Repository.SACONFRepository
{
    public interface ISACONFRepository
    {
        Task<SACONFEntity?> GetConfiguration();
        Task<bool> AnyActiveOperationType();
        Task SetCurrentMonth(string mesCurso);
    }
}
