/*
 * Passes operation lookups to the repository and turns any exception into a failed tuple carrying
 * the exception message.
 */
using Entities.SAINTEntities;
using Repository.SAOPERRepository;

namespace Services.SAOPERService
{
    public class SAOPERService : ISAOPERService
    {
        private readonly ISAOPERRepository _saoperRepository;

        public SAOPERService(ISAOPERRepository saoperRepository)
        {
            _saoperRepository = saoperRepository;
        }

        public async Task<(SAOPEREntity?, bool, string)> GetByCodOper(int target, int transactionType, string codOper)
        {
            try
            {
                // A true flag with a null entity means the lookup ran but found nothing, which is
                // not the same as a failure.
                return (await _saoperRepository.GetByCodOper(target, transactionType, codOper), true, string.Empty);
            }
            catch (Exception ex)
            {
                // A false flag reports that an exception was caught, and the message holds its
                // text.
                return (null, false, ex.Message);
            }
        }

        public async Task<(ICollection<SAOPEREntity>, bool, string)> GetAll(int target, int transactionType)
        {
            try
            {
                return (await _saoperRepository.GetAll(target, transactionType), true, string.Empty);
            }
            catch (Exception ex)
            {
                // Failure returns an empty list rather than null, so callers can still iterate
                // before checking the flag.
                return (new List<SAOPEREntity>(), false, ex.Message);
            }
        }
    }
}
