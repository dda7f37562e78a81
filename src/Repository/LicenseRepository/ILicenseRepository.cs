/*
 * Declares an empty interface with no members, implemented by LicenseRepository.
 */
namespace Repository.LicenseRepository
{
    public interface ILicenseRepository
    {
    }
}
