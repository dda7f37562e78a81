/*
 * Formats a repository counter as a zero-padded string, returning an empty string when no counter
 * matches the field name.
 */
using Entities.SAINTEntities;
using Repository.SACORRELSISRepository;

namespace Services.SACORRELSISService
{
    public class SACORRELSISService : ISACORRELSISService
    {
        private readonly ISACORRELSISRepository _sacorrelsisRepository;

        public SACORRELSISService(ISACORRELSISRepository sacorrelsisRepository)
        {
            _sacorrelsisRepository = sacorrelsisRepository;
        }

        public async Task<string> GetCurrentCorrel(string fieldName)
        {
            SACORRELSISEntity? correl = await _sacorrelsisRepository.GetByFieldName(fieldName);

            if (correl == null)
            {
                return string.Empty;
            }

            // Pads only, and never truncates: ValueInt 42 with LenCorrel 6 gives "000042", while a
            // value longer than LenCorrel comes back whole.
            return correl.ValueInt.ToString().PadLeft(correl.LenCorrel, '0');
        }
    }
}
