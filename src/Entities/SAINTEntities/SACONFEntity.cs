/*
 * Maps the SACONF table, keyed by CodSucu. The repository reads the lowest-keyed row and writes
 * MesCurso on every row.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Entities.SAINTEntities
{
    [Table("SACONF")]
    public class SACONFEntity
    {
        [Key]
        public string CodSucu { get; set; } = default!;
        public string? Descrip { get; set; }
        [MaxLength(6)]
        public string? MesCurso { get; set; }
        public decimal Factor { get; set; }
    }
}
