/*
 * An empty class that implements ISAVENDService and adds nothing.
 */
namespace Services.SAVENDService
{
    public class SAVENDService : ISAVENDService
    {
    }
}
