/*
 * Declares async reads of a rate and a flag, plus a month update.
 */
namespace Services.SACONFService
{
    public interface ISACONFService
    {
        Task<decimal> GetCurrentExchangedRate();
        Task<bool> GetOperationTypeAreRequieredValue();
        Task SetSystemCurrentMonth();
    }
}
