/*
 * Implements the empty SAVEND repository contract and holds no state or methods.
 */
namespace Repository.SAVENDRepository
{
    public class SAVENDRepository : ISAVENDRepository
    {
    }
}
