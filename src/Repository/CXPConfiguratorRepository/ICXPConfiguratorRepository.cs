/*
 * Contract for reading the current configuration record and saving changes to it.
 */
using Entities.APPEntities;

namespace Repository.CXPConfiguratorRepository
{
    public interface ICXPConfiguratorRepository
    {
        Task<CXPConfiguratorEntity?> GetCurrentConfiguration();
        Task SaveConfiguration(CXPConfiguratorEntity configuration);
    }
}
