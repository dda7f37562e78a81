/*
 * Declares an empty interface with no members, implemented by SAVENDService.
 */
namespace Services.SAVENDService
{
    public interface ISAVENDService
    {
    }
}
