/*
 * Maps the SAESTA table, keyed by CodEsta, which SAESTARepository looks up without tracking.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Entities.SAINTEntities
{
    [Table("SAESTA")]
    public class SAESTAEntity
    {
        [Key]
        public string CodEsta { get; set; } = default!;
        public string? CodSucu { get; set; }
        public string? CodUsua { get; set; }
        public string? Descrip { get; set; }
    }
}
