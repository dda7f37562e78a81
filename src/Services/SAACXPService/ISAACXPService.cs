/*
 * Declares supplier accounts-payable operations: queries over documents, withholdings and
 * balances, and postings of invoice edits, notes, payments, advances and withholding reversals.
 * Most members return a tuple whose trailing bool and string report success and an error message,
 * so callers test the flag instead of catching exceptions. The two VerifyAvailability members
 * return a plain bool.
 */
using Entities.APPDtos.CXC;
using Entities.APPDtos.CXC.DocumentDetailed;

namespace Services.SAACXPService
{
    public interface ISAACXPService
    {
        Task<(ICollection<AccountStateDto>?, bool, string)> GetAccountState(string codProv, DateTime from, DateTime to);
        Task<(ICollection<PendingDocumentsDto>?, bool, string)> GetDocumentsPendingToPay(string codProv);
        Task<(ICollection<PendingDocumentsDto>?, bool, string)> GetAdvancesPendingToTake(string codProv, DateTime from, DateTime to);
        Task<(ICollection<WithholdingDto>?, bool, string)> GetIVAWithholdingsByCodProv(string codProv);
        Task<(ICollection<WithholdingDto>?, bool, string)> GetISLRWithholdingsByCodProv(string codProv);
        Task<(ICollection<InvoicesToPayDto>, bool, string)> GetInvoicesToPayByCodProv(string codProv);
        Task<(decimal amount, decimal referentialAmount, bool, string)> GetAdvancesByCodProv(string codProv);
        Task<(DocumentDetailedDto, bool, string)> GetInvoicesDetail(int nroUnico);
        Task<(bool, string)> UpdateInvoice(DocumentDetailedDto document);
        bool VerifyAvailabilityOfTheIVAWithholdingNumber(string number);
        bool VerifyAvailabilityOfTheISLRWithholdingNumber(string number);
        Task<(int, bool, string)> RegisterCreditNote(RegisterInvoiceDto document);
        Task<(int, int?, bool, string)> RegisterDebitNote(CxCPayDto payData);
        /// <summary>
        /// The three nullable ints are the NroUnico of the payment, exchange-difference and
        /// excess-advance documents; each is null when that part was not posted.
        /// </summary>
        Task<(int?, int?, int?, bool, string)> RegisterDocumentsPay(CxCPayDto payData, string? codCta);
        Task<(int, bool, string)> RegisterAdvancePay(CxCPayDto payData, string? codCta);
        Task<(bool, string)> ReverseIVAWithholding(string number);
        Task<(bool, string)> ReverseISLRWithholding(string number);
    }
}
