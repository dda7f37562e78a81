/*
 * Maps the SATAXES table, keyed by CodTaxs. The tax search keeps rows with Activo 1 whose EsLibroI
 * and EsReten equal the caller's values, and matches text on CodTaxs and Descrip.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Entities.SAINTEntities
{
    [Table("SATAXES")]
    public class SATAXESEntity
    {
        [Key]
        public string CodTaxs { get; set; } = default!;
        public string? Descrip { get; set; }
        public decimal MtoTax { get; set; }
        public short Activo { get; set; }
        public short EsReten { get; set; }
        public short EsPorct { get; set; }
        public short EsLibroI { get; set; }
        public decimal Sustraendo { get; set; }
    }
}
