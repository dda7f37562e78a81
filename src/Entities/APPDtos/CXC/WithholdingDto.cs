/*
 * One registered withholding: its number, issue date, related document text and amount.
 */
namespace Entities.APPDtos.CXC
{
    public class WithholdingDto
    {
        public int NroUnico { get; set; }
        public string WithholdingNumber { get; set; } = default!;
        public DateTime FechaE { get; set; }
        public string? Documento { get; set; }
        public decimal Monto { get; set; }
    }
}
