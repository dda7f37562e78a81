/*
 * An empty class that implements ILicenseService and adds nothing.
 */
namespace Services.LicenseService
{
    public class LicenseService : ILicenseService
    {
    }
}
