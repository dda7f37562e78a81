/*
 * Exposes reading and saving of the current CXP configuration through ICXPConfiguratorRepository,
 * and turns any exception into a false flag plus the exception message. A successful read can
 * still carry a null configuration, so callers check both the flag and the value.
 */
using Entities.APPEntities;
using Repository.CXPConfiguratorRepository;

namespace Services.CXPConfiguratorService
{
    public class CXPConfiguratorService : ICXPConfiguratorService
    {
        private readonly ICXPConfiguratorRepository _cxpConfiguratorRepository;

        public CXPConfiguratorService(ICXPConfiguratorRepository cxpConfiguratorRepository)
        {
            _cxpConfiguratorRepository = cxpConfiguratorRepository;
        }

        public async Task<(CXPConfiguratorEntity?, bool, string)> GetCurrentConfiguration()
        {
            try
            {
                return (await _cxpConfiguratorRepository.GetCurrentConfiguration(), true, string.Empty);
            }
            catch (Exception ex)
            {
                return (null, false, ex.Message);
            }
        }

        public async Task<(bool, string)> SaveConfiguration(CXPConfiguratorEntity configuration)
        {
            try
            {
                // Success is reported only after the awaited save completes. A thrown exception is
                // returned as its message and nothing is retried.
                await _cxpConfiguratorRepository.SaveConfiguration(configuration);
                return (true, string.Empty);
            }
            catch (Exception ex)
            {
                return (false, ex.Message);
            }
        }
    }
}
