/*
 * Declares an empty interface with no members, implemented by SBBANCRepository.
 */
namespace Repository.SBBANCRepository
{
    public interface ISBBANCRepository
    {
    }
}
