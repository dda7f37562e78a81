/*
 * Maps the SACORRELSIS table. It has no [Key]; the context sets a composite key of CodSucu and
 * FieldName.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Entities.SAINTEntities
{
    [Table("SACORRELSIS")]
    public class SACORRELSISEntity
    {
        public string CodSucu { get; set; } = default!;
        public string FieldName { get; set; } = default!;
        public string? CodEsta { get; set; }
        public string? Prefijo { get; set; }
        /// <summary>
        /// AdvanceCorrel raises this to one past the value just used.
        /// </summary>
        public int ValueInt { get; set; }
        public int LenCorrel { get; set; }
    }
}
