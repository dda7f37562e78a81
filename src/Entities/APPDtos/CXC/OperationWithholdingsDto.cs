/*
 * One withholding applied in an operation, with CodRete, base, percentage, Sustraendo and the
 * resulting Retencion as WithholdingViewModel fills them.
 */
namespace Entities.APPDtos.CXC
{
    public class OperationWithholdingsDto
    {
        public string CodRete { get; set; } = default!;
        public string? Descrip { get; set; }
        public decimal BaseReten { get; set; }
        public decimal Porcentaje { get; set; }
        public decimal Sustraendo { get; set; }
        public decimal Retencion { get; set; }
    }
}
