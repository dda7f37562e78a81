/*
 * Forwards bank account queries to the repository, passing skip through unchanged. It catches
 * every exception and reports it as a false flag with the exception message.
 */
using Entities.SAINTEntities;
using Repository.SBCTASRepository;

namespace Services.SBCTASService
{
    public class SBCTASService : ISBCTASService
    {
        private readonly ISBCTASRepository _sbctasRepository;

        public SBCTASService(ISBCTASRepository sbctasRepository)
        {
            _sbctasRepository = sbctasRepository;
        }

        public async Task<(SBCTASEntity?, bool, string)> SearchBankAccountByCodCta(string codCta, int skip)
        {
            try
            {
                // A true flag with a null account means no account matched, and this is not
                // reported as an error.
                return (await _sbctasRepository.GetByCodCta(codCta, skip), true, string.Empty);
            }
            catch (Exception ex)
            {
                return (null, false, ex.Message);
            }
        }

        public async Task<(ICollection<SBCTASEntity>, bool, string)> GetAll(int skip)
        {
            try
            {
                return (await _sbctasRepository.GetAll(skip), true, string.Empty);
            }
            catch (Exception ex)
            {
                // The list branch returns an empty list on failure, so callers can iterate before
                // checking the flag.
                return (new List<SBCTASEntity>(), false, ex.Message);
            }
        }
    }
}
