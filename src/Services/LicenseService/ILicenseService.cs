/*
 * Declares an empty interface with no members, implemented by LicenseService.
 */
namespace Services.LicenseService
{
    public interface ILicenseService
    {
    }
}
