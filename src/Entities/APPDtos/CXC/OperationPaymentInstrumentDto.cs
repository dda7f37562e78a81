/*
 * Payment-instrument line of an operation whose ReferentialAmount is Amount divided by
 * ExchangeRate, throwing DivideByZeroException while the rate is 0.
 */
namespace Entities.APPDtos.CXC
{
    public class OperationPaymentInstrumentDto
    {
        private decimal _amount;

        public string CodTarj { get; set; } = default!;
        public int TipoIns { get; set; }
        public string? Descrip { get; set; }
        public string? Refere { get; set; }
        public int RefereLenght { get; set; }
        public string? Clase { get; set; }
        public decimal OriginalExchangeRate { get; set; }
        public decimal ExchangeRate { get; set; }
        public decimal MaxReferentialAmount { get; set; }
        /// <summary>
        /// Capped at MaxReferentialAmount × ExchangeRate: with 10,000,000 and 36.5, assigning
        /// 400,000,000 stores 365,000,000; with both still 0, any positive value becomes 0.
        /// </summary>
        public decimal Amount { get => _amount; set => _amount = Math.Min(value, MaxReferentialAmount * ExchangeRate); }

        public decimal ReferentialAmount => Amount / ExchangeRate;
    }
}
