/*
 * Maps the SAIPACXP table, keyed by NroUnico. GetPaymentInstruments reads these rows for a set of
 * NroPpal values, ordered by FechaE.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Entities.SAINTEntities
{
    [Table("SAIPACXP")]
    public class SAIPACXPEntity
    {
        [Key]
        public int NroUnico { get; set; }
        public string? CodSucu { get; set; }
        /// <summary>
        /// Not the key: GetPaymentInstruments selects by this field, and several rows can share one
        /// value.
        /// </summary>
        public int NroPpal { get; set; }
        public string? CodTarj { get; set; }
        public string? CodOper { get; set; }
        public string? Descrip { get; set; }
        public string? NumeroD { get; set; }
        public short TipoPag { get; set; }
        public short TipoTra { get; set; }
        public DateTime FechaE { get; set; }
        public decimal Monto { get; set; }
        public decimal Factor { get; set; }
        public string? Refere { get; set; }
        public decimal MontoMEx { get; set; }
    }
}
