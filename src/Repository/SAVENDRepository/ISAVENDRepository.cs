/*
 * Declares the SAVEND repository contract; it defines no members.
 */
namespace Repository.SAVENDRepository
{
    public interface ISAVENDRepository
    {
    }
}
