/*
 * Declares lookup of an SSUSRS entity by CodUsua, in asynchronous and blocking forms.
 */
using Entities.SAINTEntities;

namespace Repository.SSUSRSRepository
{
    public interface ISSUSRSRepository
    {
        Task<SSUSRSEntity?> GetByCodUsuaAsync(string codUsua);
        SSUSRSEntity? GetByCodUsua(string codUsua);
    }
}
