/*
 * Maps the SBCTAS table, keyed by CodCta, with its Descripcion.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Entities.SAINTEntities
{
    [Table("SBCTAS")]
    public class SBCTASEntity
    {
        [Key]
        public string CodCta { get; set; } = default!;
        public string? Descripcion { get; set; }
    }
}
