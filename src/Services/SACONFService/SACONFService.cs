/*
 * Reads and writes the general configuration through the repository. It supplies the exchange
 * factor and tells whether active operation types exist, which makes choosing one compulsory.
 */
using Repository.SACONFRepository;

namespace Services.SACONFService
{
    public class SACONFService : ISACONFService
    {
        private readonly ISACONFRepository _saconfRepository;

        public SACONFService(ISACONFRepository saconfRepository)
        {
            _saconfRepository = saconfRepository;
        }

        public async Task<decimal> GetCurrentExchangedRate()
        {
            // Returns 0 when the repository finds no configuration row, so callers get a number
            // rather than null.
            return (await _saconfRepository.GetConfiguration())?.Factor ?? 0;
        }

        /// <summary>
        /// El tipo de operación es obligatorio cuando Saint tiene tipos de operación activos
        /// </summary>
        public async Task<bool> GetOperationTypeAreRequieredValue()
        {
            return await _saconfRepository.AnyActiveOperationType();
        }

        public async Task SetSystemCurrentMonth()
        {
            // The month is stored as a six-digit string built from local time: a four-digit year
            // followed by a two-digit month.
            await _saconfRepository.SetCurrentMonth(DateTime.Now.ToString("yyyyMM"));
        }
    }
}
