/*
 * An empty class that implements ILicenseRepository and adds nothing.
 */
namespace Repository.LicenseRepository
{
    public class LicenseRepository : ILicenseRepository
    {
    }
}
