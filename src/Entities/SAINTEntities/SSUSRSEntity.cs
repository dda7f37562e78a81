/*
 * Maps the SSUSRS table, keyed by CodUsua, and is exposed as the context's SSUSRS set.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Entities.SAINTEntities
{
    [Table("SSUSRS")]
    public class SSUSRSEntity
    {
        [Key]
        public string CodUsua { get; set; } = default!;
        public string? Descrip { get; set; }
        public short Level { get; set; }
        public short Activo { get; set; }
        public string? Password { get; set; }
    }
}
