/*
 * Maps the SBBANC table, keyed by CodBanc. Registering a bank movement subtracts the movement's
 * Monto from SaldoAct.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Entities.SAINTEntities
{
    [Table("SBBANC")]
    public class SBBANCEntity
    {
        [Key]
        public string CodBanc { get; set; } = default!;
        public string? Descripcion { get; set; }
        public decimal SaldoAct { get; set; }
    }
}
