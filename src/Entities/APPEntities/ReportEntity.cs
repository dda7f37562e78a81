/*
 * Entity mapped to the CXP_Reports table, with an ID key and Name and Report strings.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Entities.APPEntities
{
    [Table("CXP_Reports")]
    public class ReportEntity
    {
        [Key]
        public int ID { get; set; }
        public string Name { get; set; } = default!;
        public string Report { get; set; } = default!;
    }
}
