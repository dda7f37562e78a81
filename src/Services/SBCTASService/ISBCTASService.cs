/*
 * Looks up bank accounts, singly by code or as a list, with skip passed through.
 */
using Entities.SAINTEntities;

namespace Services.SBCTASService
{
    public interface ISBCTASService
    {
        Task<(SBCTASEntity?, bool, string)> SearchBankAccountByCodCta(string codCta, int skip);
        Task<(ICollection<SBCTASEntity>, bool, string)> GetAll(int skip);
    }
}
