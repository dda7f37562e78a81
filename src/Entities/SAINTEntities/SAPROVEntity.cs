/*
 * Maps the SAPROV table, keyed by CodProv. The provider search matches text against CodProv,
 * Descrip and ID3, and can keep only rows whose Saldo is not zero.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Entities.SAINTEntities
{
    [Table("SAPROV")]
    public class SAPROVEntity
    {
        [Key]
        public string CodProv { get; set; } = default!;
        public string? Descrip { get; set; }
        public string? ID3 { get; set; }
        public string? Represent { get; set; }
        public short Activo { get; set; }
        public short EsReten { get; set; }
        public decimal Saldo { get; set; }
    }
}
