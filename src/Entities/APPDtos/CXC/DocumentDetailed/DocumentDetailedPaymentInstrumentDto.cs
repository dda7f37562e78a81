/*
 * One payment-instrument line of a detailed document, with code, description, reference, date and
 * the two amounts Monto and MontoMEx.
 */
namespace Entities.APPDtos.CXC.DocumentDetailed
{
    public class DocumentDetailedPaymentInstrumentDto
    {
        public string? CodTarj { get; set; }
        public string? Descrip { get; set; }
        public string? Refere { get; set; }
        public DateTime FechaE { get; set; }
        public decimal Monto { get; set; }
        public decimal MontoMEx { get; set; }
    }
}
