/*
 * Maps the SATARJ table, keyed by CodTarj. The search lists only rows whose Activo is 1, matches
 * text on CodTarj and Descrip, and can narrow by TipoIns.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Entities.SAINTEntities
{
    [Table("SATARJ")]
    public class SATARJEntity
    {
        [Key]
        public string CodTarj { get; set; } = default!;
        public string? Descrip { get; set; }
        public string? Clase { get; set; }
        public short Activo { get; set; }
        public short TipoIns { get; set; }
        public decimal Monto { get; set; }
        public short Minimo { get; set; }
    }
}
