/*
 * Declares reading and saving of the CXP configuration, with success and error message returned in
 * tuples.
 */
using Entities.APPEntities;

namespace Services.CXPConfiguratorService
{
    public interface ICXPConfiguratorService
    {
        Task<(CXPConfiguratorEntity?, bool, string)> GetCurrentConfiguration();
        Task<(bool, string)> SaveConfiguration(CXPConfiguratorEntity configuration);
    }
}
