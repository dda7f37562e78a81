/*
 * One pending document of an account: identifiers, issue and due dates, Monto, Saldo and SaldoMEx,
 * all stored as given.
 */
namespace Entities.APPDtos.CXC
{
    public class PendingDocumentsDto
    {
        public int NroUnico { get; set; }
        public string TipoDoc { get; set; } = default!;
        public string? Numero { get; set; }
        public string? Documento { get; set; }
        public DateTime FechaE { get; set; }
        public DateTime FechaV { get; set; }
        public decimal Monto { get; set; }
        public decimal Saldo { get; set; }
        public decimal SaldoMEx { get; set; }
    }
}
