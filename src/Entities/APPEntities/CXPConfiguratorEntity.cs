/*
 * Entity mapped by data annotations to the CXP_Configurator table, holding the RegisterInBank,
 * CodCta and TakeAccountInTransaction settings that CompleteAdvancePayViewModel.Initialize reads.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Entities.APPEntities
{
    [Table("CXP_Configurator")]
    public class CXPConfiguratorEntity
    {
        [Key]
        public int ID { get; set; }
        public bool RegisterInBank { get; set; }
        public string? CodCta { get; set; }
        public bool TakeAccountInTransaction { get; set; }
    }
}
