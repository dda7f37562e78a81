/*
 * Contract for recording a bank movement inside a context that the caller supplies and later
 * saves.
 */
using Entities.SAINTEntities;
using Repository.DBContextFolder;

namespace Repository.BankRepository
{
    public interface IBankRepository
    {
        void RegisterBankMovement(ApplicationDbContext context, SBTRANEntity movement);
    }
}
