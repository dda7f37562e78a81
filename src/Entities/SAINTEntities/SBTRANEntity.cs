/*
 * Maps the SBTRAN table. It has no [Key]; the context declares the composite key of CodBanc and
 * NOpe.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Entities.SAINTEntities
{
    [Table("SBTRAN")]
    public class SBTRANEntity
    {
        public string CodBanc { get; set; } = default!;
        public DateTime Fecha { get; set; }
        /// <summary>
        /// Set when the movement is registered, as one more than the highest NOpe of the same bank,
        /// so a bank's first movement gets 1.
        /// </summary>
        public int NOpe { get; set; }
        public string? CRefer { get; set; }
        public string? CodEsta { get; set; }
        public string? CodUsua { get; set; }
        public string? CodOper { get; set; }
        public string? CodBene { get; set; }
        public string? Descripcion { get; set; }
        public string? Documento { get; set; }
        public int NroPpal { get; set; }
        public decimal Monto { get; set; }
    }
}
