/*
 * Pins the arithmetic of the payment DTOs with hand-computed numbers. It covers referential
 * amounts as amounts divided by the original rate, the subtotal after withholdings, the exchange
 * difference re-valued at the current rate and the cap on a payment instrument. It also checks
 * InvoicesToPayDto switching between divided-by-factor and raw display while its stored Bs values
 * stay put. A zero rate or factor is checked to fall back to zero referential figures or raw
 * display instead of failing on a division.
 */
using Entities.APPDtos.CXC;

namespace Cuentas_por_pagar.Tests
{
    public class DtoRulesTests
    {
        [Fact]
        public void PayDetailComputesReferentialAmountsSubtotalAndExchangeDifference()
        {
            // 1000 / 10 = 100 referential, 1000 − 20 − 80 = 900 subtotal, 900 / 10 = 90, and 90 ×
            // 12 − 900 = 180, so the total is 900 + 180 = 1080.
            CxCPayDetailedDto detail = new CxCPayDetailedDto { AmountToPay = 1000, WithholdingAmount = 20, IVAWithholdingAmount = 80, OriginalExchangeRate = 10, ActualExchangeRate = 12, ApplyExchangeDifference = true };

            Assert.Equal(100, detail.ReferentialAmountToPay);
            Assert.Equal(900, detail.Subtotal);
            Assert.Equal(90, detail.ReferentialSubtotal);
            Assert.Equal(180, detail.ExchangeDifference);
            Assert.Equal(1080, detail.TotalAmountToPay);

            detail.ApplyExchangeDifference = false;
            Assert.Equal(0, detail.ExchangeDifference);
            Assert.Equal(900, detail.TotalAmountToPay);

            // With a zero original rate, every referential figure is 0 and no difference applies,
            // so the total is the bare 500.
            CxCPayDetailedDto withoutRate = new CxCPayDetailedDto { AmountToPay = 500, OriginalExchangeRate = 0, ActualExchangeRate = 12, ApplyExchangeDifference = true };
            Assert.Equal(0, withoutRate.ReferentialSubtotal);
            Assert.Equal(500, withoutRate.TotalAmountToPay);
        }

        [Fact]
        public void PayExchangeDifferenceIsTheSumOfItsDetails()
        {
            CxCPayDto pay = new CxCPayDto
            {
                PaymentDetailed =
                [
                    new CxCPayDetailedDto { AmountToPay = 100, OriginalExchangeRate = 10, ActualExchangeRate = 12, ApplyExchangeDifference = true },
                    new CxCPayDetailedDto { AmountToPay = 300, OriginalExchangeRate = 15, ActualExchangeRate = 12, ApplyExchangeDifference = true }
                ]
            };

            // The first line gives 100 / 10 × 12 − 100 = 20 and the second gives 300 / 15 × 12 −
            // 300 = −60. The pay's difference is expected to be their sum, −40.
            Assert.Equal(20 - 60, pay.ExchangeDifference);
        }

        [Fact]
        public void PaymentInstrumentAmountNeverPassesItsReferentialMaximum()
        {
            // 500 at rate 10 is 50 referential, inside the maximum of 100.
            OperationPaymentInstrumentDto instrument = new OperationPaymentInstrumentDto { ExchangeRate = 10, MaxReferentialAmount = 100, Amount = 500 };
            Assert.Equal(50, instrument.ReferentialAmount);

            // 5000 would be 500 referential, so the amount is expected to be held at 100 × 10 =
            // 1000.
            instrument.Amount = 5000;
            Assert.Equal(1000, instrument.Amount);
            Assert.Equal(100, instrument.ReferentialAmount);
        }

        [Fact]
        public void InvoiceToPayShowsDollarsOrBolivaresAndKeepsThePendingBalance()
        {
            // Saldo is stored as 1160 Bs and shown as 116 because the display defaults to currency
            // mode.
            InvoicesToPayDto invoice = new InvoicesToPayDto { NroUnico = 7, Factor = 10, Saldo = 1160, MtoTax = 160 };
            Assert.Equal(116, invoice.Saldo);

            // 50 is stored as 500 Bs and 12 as 120 Bs, which is under the 160 tax, so the pending
            // balance is 116 − 50 − 0 − 12 = 54.
            invoice.MontoAbonado = 50;
            invoice.RetencionIVA = 12;
            Assert.Equal(54, invoice.SaldoPendiente);

            // Switching the mode only changes display: 500, 120 and 1160 − 500 − 120 = 540.
            invoice.MostrarEnDivisas = false;
            Assert.Equal(500, invoice.MontoAbonado);
            Assert.Equal(120, invoice.RetencionIVA);
            Assert.Equal(540, invoice.SaldoPendiente);

            // In raw mode 2000 is capped at 1160 − 0 − 120 = 1040, which leaves nothing pending.
            invoice.MontoAbonado = 2000;
            Assert.Equal(1040, invoice.MontoAbonado);
            Assert.Equal(0, invoice.SaldoPendiente);

            // Factor is 0, so 100 is stored as is and 1160 − 100 = 1060. Saldo precedes
            // MontoAbonado in the initializer, so the cap sees the balance.
            InvoicesToPayDto withoutFactor = new InvoicesToPayDto { Factor = 0, Saldo = 1160, MtoTax = 160, MontoAbonado = 100 };
            Assert.Equal(1160, withoutFactor.Saldo);
            Assert.Equal(1060, withoutFactor.SaldoPendiente);
        }

        [Fact]
        public void InvoiceToPayRefusesAnIVAWithholdingAboveItsTaxAndAnnouncesWithholdingChanges()
        {
            // MostrarEnDivisas is set last in the initializer, so all later amounts are raw Bs.
            InvoicesToPayDto invoice = new InvoicesToPayDto { NroUnico = 7, Factor = 10, Saldo = 1160, MtoTax = 160, MostrarEnDivisas = false };
            string? invalidMessage = null;
            int? changedInvoice = null;
            invoice.OnIVAWithholdingAmountIsInvalid += message => invalidMessage = message;
            invoice.WithholdingTaxAmountChanged += nroUnico => changedInvoice = nroUnico;

            invoice.RetencionIVA = 120;
            // 161 exceeds the tax of 160, so the message is raised and the earlier 120 is kept.
            invoice.RetencionIVA = 161;
            Assert.Equal(120, invoice.RetencionIVA);
            Assert.NotNull(invalidMessage);

            // Going from 0 to 30 is a nonzero change, so the event reports this invoice's
            // NroUnico.
            invoice.Retenciones = 30;
            Assert.Equal(7, changedInvoice);
        }

        [Fact]
        public void AccountStateShowsDollarsOrBolivares()
        {
            // The test expects Monto and Saldo to show 4000 / 40 = 100 and 2000 / 40 = 50 by
            // default.
            AccountStateDto document = new AccountStateDto { Factor = 40, MontoBs = 4000, SaldoBs = 2000 };
            Assert.Equal(100, document.Monto);
            Assert.Equal(50, document.Saldo);

            // With the flag off, the raw Bs amount is expected back.
            document.MostrarEnDolares = false;
            Assert.Equal(4000, document.Monto);
        }
    }
}
