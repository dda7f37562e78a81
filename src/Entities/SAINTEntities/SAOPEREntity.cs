/*
 * Maps the SAOPER table, keyed by CodOper. SAOPERRepository matches TipoOpe to its target argument
 * and Clase to its transactionType argument, and keeps only rows whose Activo is 1.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Entities.SAINTEntities
{
    [Table("SAOPER")]
    public class SAOPEREntity
    {
        [Key]
        public string CodOper { get; set; } = default!;
        public string? Descrip { get; set; }
        public short Clase { get; set; }
        public short TipoOpe { get; set; }
        public short Activo { get; set; }
    }
}
