/*
 * Contract for finding active operation types by target and transaction type, either one by code
 * or all of them.
 */
using Entities.SAINTEntities;

namespace Repository.SAOPERRepository
{
    public interface ISAOPERRepository
    {
        Task<SAOPEREntity?> GetByCodOper(int target, int transactionType, string codOper);
        Task<List<SAOPEREntity>> GetAll(int target, int transactionType);
    }
}
