/*
 * Each method returns a tuple of result, success flag and error message rather than throwing.
 */
using Entities.SAINTEntities;

namespace Services.SAOPERService
{
    public interface ISAOPERService
    {
        Task<(SAOPEREntity?, bool, string)> GetByCodOper(int target, int transactionType, string codOper);
        Task<(ICollection<SAOPEREntity>, bool, string)> GetAll(int target, int transactionType);
    }
}
