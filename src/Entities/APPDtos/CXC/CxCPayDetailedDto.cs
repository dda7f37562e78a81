/*
 * Computes one payment line's figures from its Bs amounts. Each referential value is the amount
 * divided by OriginalExchangeRate. The subtotal is the amount less both withholdings, and the
 * exchange difference re-values the referential subtotal at ActualExchangeRate.
 */
namespace Entities.APPDtos.CXC
{
    public class CxCPayDetailedDto
    {
        public string TipoDoc { get; set; } = default!;
        public int NroUnico { get; set; }
        public string NumeroD { get; set; } = default!;
        public decimal ExemptAmount { get; set; }
        public decimal TaxBase { get; set; }
        public decimal DocumentAmount { get; set; }
        public decimal AmountToPay { get; set; }
        public decimal WithholdingAmount { get; set; }
        public decimal IVAWithholdingAmount { get; set; }
        public decimal OriginalExchangeRate { get; set; }
        public decimal ActualExchangeRate { get; set; }
        public bool ApplyExchangeDifference { get; set; }
        public ICollection<OperationWithholdingsDto>? Withholdings { get; set; }

        public decimal ReferentialAmountToPay => ToReferential(AmountToPay);
        public decimal ReferentialWithholdingAmount => ToReferential(WithholdingAmount);
        public decimal ReferentialIVAWithholdingAmount => ToReferential(IVAWithholdingAmount);
        public decimal Subtotal => AmountToPay - WithholdingAmount - IVAWithholdingAmount;
        public decimal ReferentialSubtotal => ToReferential(Subtotal);
        /// <summary>
        /// Example: 1000 − 20 − 80 = 900, then 900 / 10 = 90, and 90 × 12 − 900 = 180, so the total
        /// is 1080. A zero original rate or a cleared flag gives 0 here.
        /// </summary>
        public decimal ExchangeDifference => ApplyExchangeDifference && OriginalExchangeRate != 0 ? ReferentialSubtotal * ActualExchangeRate - Subtotal : 0;
        public decimal TotalAmountToPay => Subtotal + ExchangeDifference;

        /// <summary>
        /// A zero rate yields 0 instead of a division by zero, so every referential figure is 0.
        /// </summary>
        private decimal ToReferential(decimal amount) => OriginalExchangeRate != 0 ? amount / OriginalExchangeRate : 0;
    }
}
