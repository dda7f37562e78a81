/*
 * Data for registering a document for a beneficiary: numbers, codes, Factor, invoice and
 * expiration dates, the amounts TExento, BaseImpo, MtoTax and Total, and ten notes. Only CodBene
 * and TipoOpe are non-nullable strings, and default! leaves them null until assigned. Total is
 * stored as given, not computed from the other amounts.
 */
namespace Entities.APPDtos.CXC
{
    public class RegisterInvoiceDto
    {
        public string CodBene { get; set; } = default!;
        public string TipoOpe { get; set; } = default!;
        public string? NumeroD { get; set; }
        public string? NroCtrol { get; set; }
        public string? CodEsta { get; set; }
        public string? CodOper { get; set; }
        public string? CodUsua { get; set; }
        public string? Document { get; set; }
        public decimal Factor { get; set; }
        public DateTime InvoiceDate { get; set; }
        public DateTime ExpirationDate { get; set; }
        public decimal TExento { get; set; }
        public decimal BaseImpo { get; set; }
        public decimal MtoTax { get; set; }
        public decimal Total { get; set; }
        public string? Nota1 { get; set; }
        public string? Nota2 { get; set; }
        public string? Nota3 { get; set; }
        public string? Nota4 { get; set; }
        public string? Nota5 { get; set; }
        public string? Nota6 { get; set; }
        public string? Nota7 { get; set; }
        public string? Nota8 { get; set; }
        public string? Nota9 { get; set; }
        public string? Nota10 { get; set; }
    }
}
