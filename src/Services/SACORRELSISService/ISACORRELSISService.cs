/*
 * Declares an async lookup returning a correlative string for a field name.
 */
namespace Services.SACORRELSISService
{
    public interface ISACORRELSISService
    {
        Task<string> GetCurrentCorrel(string fieldName);
    }
}
