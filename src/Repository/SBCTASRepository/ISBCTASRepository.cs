/*
 * Declares lookups of SBCTAS entities by CodCta, each paged by a skip count.
 */
using Entities.SAINTEntities;

namespace Repository.SBCTASRepository
{
    public interface ISBCTASRepository
    {
        Task<SBCTASEntity?> GetByCodCta(string codCta, int skip);
        Task<List<SBCTASEntity>> GetAll(int skip);
    }
}
