/*
 * Maps the SAPAGCXP table, keyed by NroUnico. Each row holds a provider, a TipoCxP and NumeroD
 * pair, and a NroPpal value. The repository reads rows by provider and pair in GetApplicationsTo,
 * or by NroPpal in GetApplicationsOf.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Entities.SAINTEntities
{
    [Table("SAPAGCXP")]
    public class SAPAGCXPEntity
    {
        [Key]
        public int NroUnico { get; set; }
        public string? CodSucu { get; set; }
        public string CodProv { get; set; } = default!;
        /// <summary>
        /// Not the key: GetApplicationsOf collects every row carrying a given value here.
        /// </summary>
        public int NroPpal { get; set; }
        public int NroRegi { get; set; }
        public string TipoCxP { get; set; } = default!;
        public decimal MontoDocA { get; set; }
        public decimal Monto { get; set; }
        public string? NumeroD { get; set; }
        public string? Descrip { get; set; }
        public DateTime FechaE { get; set; }
        public DateTime FechaO { get; set; }
        public short EsReten { get; set; }
        public decimal BaseReten { get; set; }
        public string? CodOper { get; set; }
        public string? CodRete { get; set; }
        public decimal BaseImpo { get; set; }
        public decimal TExento { get; set; }
        public decimal MtoTax { get; set; }
        public decimal RetenIVA { get; set; }
        public decimal Sustraendo { get; set; }
    }
}
