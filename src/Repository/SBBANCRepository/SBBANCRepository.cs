/*
 * An empty class that implements ISBBANCRepository and adds nothing.
 */
namespace Repository.SBBANCRepository
{
    public class SBBANCRepository : ISBBANCRepository
    {
    }
}
