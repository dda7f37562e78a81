/*
 * Contract for reading one SACORRELSIS row by its field name.
 */
using Entities.SAINTEntities;

namespace Repository.SACORRELSISRepository
{
    public interface ISACORRELSISRepository
    {
        Task<SACORRELSISEntity?> GetByFieldName(string fieldName);
    }
}
