/*
 * Declares one synchronous method returning the current code as a string.
 */
namespace Services.SAESTAService
{
    public interface ISAESTAService
    {
        string GetCurrentCodEsta();
    }
}
