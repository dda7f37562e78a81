/*
 * Exercises the payables service against a fresh in-memory database per test, checking how
 * registering invoices, notes, payments, advances and withholding reversals change document
 * balances, the provider balance, correlatives and the bank. Each instance seeds provider P1 with
 * balance 1160, one invoice of 1160 at factor 10 (116 in foreign currency), two correlatives and
 * bank BAN01 with 10000, so every expected number below starts from those values. Writes go
 * through a new service whose repository opens its own contexts, and checks read through Read(),
 * which opens another new context, so only saved data is seen.
 */
using Entities.APPDtos.CXC;
using Entities.SAINTEntities;
using Repository.BankRepository;
using Repository.DBContextFolder;
using Repository.SAACXPRepository;
using Services.SAACXPService;

namespace Cuentas_por_pagar.Tests
{
    public class SAACXPWriteTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new class instance per test, so each test gets its own database and seed.
        /// </summary>
        private readonly SaintDatabase _database = new SaintDatabase();
        private readonly DateTime _today = DateTime.Today;
        /// <summary>
        /// Kept so tests can refer to the seeded invoice's NroUnico, which is filled in when Seed
        /// saves it.
        /// </summary>
        private readonly SAACXPEntity _invoice;

        public SAACXPWriteTests()
        {
            // Monto 1160 is BaseImpo 1000 plus MtoTax 160, and SaldoMEx 116 is Saldo 1160 divided
            // by Factor 10.
            _invoice = new SAACXPEntity { CodProv = "P1", TipoCxP = "10", NumeroD = "F-1", Monto = 1160, Saldo = 1160, SaldoMEx = 116, Factor = 10, BaseImpo = 1000, MtoTax = 160, FechaE = _today.AddDays(-10) };
            _database.Seed(new SAPROVEntity { CodProv = "P1", Descrip = "PROVEEDOR UNO", Saldo = 1160 }, _invoice,
                new SACORRELSISEntity { CodSucu = "00000", FieldName = "PrxRetenIVA", ValueInt = 5, LenCorrel = 8 },
                new SACORRELSISEntity { CodSucu = "00000", FieldName = "PrxImpue", ValueInt = 9, LenCorrel = 8 },
                new SBBANCEntity { CodBanc = "BAN01", SaldoAct = 10000 });
        }

        private SAACXPService NewService()
        {
            // The repository receives NewContext as a method group rather than one context, so it
            // can open contexts itself.
            return new SAACXPService(new SAACXPRepository(_database.NewContext, new BankRepository()));
        }

        private ApplicationDbContext Read()
        {
            // A fresh context per read bypasses any tracked entities and shows only what was
            // saved.
            return _database.NewContext();
        }

        /// <summary>
        /// Builds a payment from P1 on the seeded invoice with ApplyExchangeDifference on; the
        /// original rate is fixed at 10, so actualRate alone decides whether an exchange difference
        /// appears.
        /// </summary>
        private CxCPayDto Pay(decimal amountToPay, decimal actualRate, params OperationPaymentInstrumentDto[] instruments)
        {
            return new CxCPayDto
            {
                CodBene = "P1",
                NumeroD = "PAG-1",
                Document = "PAGO",
                ExchangeRate = actualRate,
                FechaE = _today,
                PaymentDetailed = [new CxCPayDetailedDto { NroUnico = _invoice.NroUnico, TipoDoc = "10", NumeroD = "F-1", AmountToPay = amountToPay, OriginalExchangeRate = 10, ActualExchangeRate = actualRate, ApplyExchangeDifference = true }],
                PaymentInstruments = instruments
            };
        }

        private static OperationPaymentInstrumentDto Transfer(decimal amount, decimal rate = 10)
        {
            // TipoIns 3 with a referential cap large enough not to limit any amount used in these
            // tests.
            return new OperationPaymentInstrumentDto { CodTarj = "TRF", TipoIns = 3, Refere = "123456", ExchangeRate = rate, MaxReferentialAmount = 10000000, Amount = amount };
        }

        [Fact]
        public async Task InvoiceIsRegisteredWithItsBalanceAndRaisesTheProviderBalance()
        {
            // TipoOpe 10 registers an invoice: Saldo 116 over Factor 10 gives SaldoMEx 11.6, and
            // the provider goes from 1160 to 1276.
            var (nroUnico, success, _) = await NewService().RegisterCreditNote(new RegisterInvoiceDto { CodBene = "P1", TipoOpe = "10", NumeroD = "F-2", NroCtrol = "00-1", Factor = 10, InvoiceDate = _today, ExpirationDate = _today.AddDays(30), BaseImpo = 100, MtoTax = 16, Total = 116, Nota1 = "NOTA" });

            Assert.True(success);
            SAACXPEntity invoice = Read().SAACXP.Single(e => e.NroUnico == nroUnico);
            Assert.Equal("10", invoice.TipoCxP);
            Assert.Equal(116, invoice.Saldo);
            Assert.Equal(11.6m, invoice.SaldoMEx);
            Assert.Equal("NOTA", invoice.Notas1);
            Assert.Equal(1276, Read().SAPROV.Single().Saldo);
        }

        [Fact]
        public async Task CreditNoteLowersTheProviderBalanceAndStaysUsableAsAnAdvance()
        {
            // TipoOpe 30 is expected to subtract: 1160 minus 60 leaves 1100, and the note then
            // shows up among the advances pending to take.
            var (nroUnico, success, _) = await NewService().RegisterCreditNote(new RegisterInvoiceDto { CodBene = "P1", TipoOpe = "30", NumeroD = "NC-1", Factor = 10, InvoiceDate = _today, TExento = 60, Total = 60 });

            Assert.True(success);
            Assert.Equal(1100, Read().SAPROV.Single().Saldo);
            Assert.Equal(nroUnico, (await NewService().GetAdvancesPendingToTake("P1", _today, DateTime.Now)).Item1!.Single().NroUnico);
        }

        [Fact]
        public async Task DebitNoteLowersTheInvoicesAndDocumentsAPositiveExchangeDifferenceWithACreditNote()
        {
            // With the rate at 12 against the original 10, the expected difference of 100 equals
            // 500 × 12 / 10 − 500.
            CxCPayDto note = Pay(500, 12);
            note.NroCtrol = "00-9";

            var (nroUnico, exchange, success, _) = await NewService().RegisterDebitNote(note);

            Assert.True(success);
            // The invoice and the provider both fall from 1160 to 660; the debit note itself is
            // type 21 and is linked to F-1 through a SAPAGCXP row of 500.
            Assert.Equal(660, Read().SAACXP.Single(e => e.NroUnico == _invoice.NroUnico).Saldo);
            Assert.Equal(660, Read().SAPROV.Single().Saldo);
            Assert.Equal("21", Read().SAACXP.Single(e => e.NroUnico == nroUnico).TipoCxP);
            Assert.Equal(500, Read().SAPAGCXP.Single(e => e.NroPpal == nroUnico && e.NumeroD == "F-1").Monto);
            SAACXPEntity difference = Read().SAACXP.Single(e => e.NroUnico == exchange);
            Assert.Equal("30", difference.TipoCxP);
            Assert.Equal(100, difference.Monto);
        }

        [Fact]
        public async Task PaymentWithWithholdingsLeavesTheRestPendingAdvancesCorrelativesAndMovesTheBank()
        {
            // Traced: 380 by transfer plus 120 IVA withholding plus 120 ISLR withholding (R01 50 +
            // R02 70) covers the 620 applied, so the invoice drops from 1160 to 540.
            CxCPayDto pay = Pay(620, 10, Transfer(380));
            CxCPayDetailedDto detail = pay.PaymentDetailed.Single();
            detail.IVAWithholdingAmount = 120;
            detail.WithholdingAmount = 120;
            detail.Withholdings = [new OperationWithholdingsDto { CodRete = "R01", BaseReten = 1000, Porcentaje = 5, Retencion = 50 }, new OperationWithholdingsDto { CodRete = "R02", BaseReten = 1000, Porcentaje = 7, Retencion = 70 }];
            pay.IVAWithholdingNumber = "20261200000007";
            pay.IVAWithholdingDate = _today;
            pay.ISLRWithholdingNumber = "00000009";
            pay.ISLRWithholdingDate = _today;

            var (payment, exchange, excess, success, message) = await NewService().RegisterDocumentsPay(pay, "BAN01");

            Assert.True(success, message);
            Assert.Null(exchange);
            Assert.Null(excess);
            SAACXPEntity invoice = Read().SAACXP.Single(e => e.NroUnico == _invoice.NroUnico);
            Assert.Equal(540, invoice.Saldo);
            Assert.Equal(120, invoice.RetenIVA);
            Assert.Equal(540, Read().SAPROV.Single().Saldo);
            Assert.Equal(380, Read().SAACXP.Single(e => e.NroUnico == payment).Monto);
            Assert.Equal("123456", Read().SAIPACXP.Single(e => e.NroPpal == payment).Refere);
            // Each withholding becomes its own document: type 81 for IVA under its number, and
            // type 20 for ISLR, whose SAPAGCXP rows carry one code per withholding line.
            Assert.Equal(120, Read().SAACXP.Single(e => e.TipoCxP == "81" && e.NumeroD == "20261200000007").Monto);
            int islr = Read().SAACXP.Single(e => e.TipoCxP == "20" && e.NumeroD == "00000009").NroUnico;
            Assert.Equal(["R01", "R02"], Read().SAPAGCXP.Where(e => e.NroPpal == islr).OrderBy(e => e.CodRete).Select(e => e.CodRete));
            // PrxRetenIVA goes from 5 to 8 and PrxImpue from 9 to 10, each one past the trailing
            // digits of the withholding number used.
            Assert.Equal(8, Read().SACORRELSIS.Single(e => e.FieldName == "PrxRetenIVA").ValueInt);
            Assert.Equal(10, Read().SACORRELSIS.Single(e => e.FieldName == "PrxImpue").ValueInt);
            // Only the 380 transfer leaves the bank, 10000 − 380 = 9620, with one SBTRAN row
            // pointing at the payment.
            Assert.Equal(9620, Read().SBBANC.Single().SaldoAct);
            Assert.Equal(payment, Read().SBTRAN.Single().NroPpal);
            // The invoice stays pending because 540 is still owed.
            Assert.Single((await NewService().GetDocumentsPendingToPay("P1")).Item1!);
        }

        [Fact]
        public async Task ExcessPaymentBecomesAnAdvanceOnlyWhenAsked()
        {
            // Without the flag, the extra 100 of the 600 transfer creates nothing, and the
            // provider only falls by the 500 applied.
            var (_, _, notAsked, success, _) = await NewService().RegisterDocumentsPay(Pay(500, 10, Transfer(600)), null);
            Assert.True(success);
            Assert.Null(notAsked);
            Assert.Equal(660, Read().SAPROV.Single().Saldo);

            CxCPayDto asked = Pay(500, 10, Transfer(600));
            asked.GenerateAdvancesForExcessPayments = true;
            // This second payment runs on the same invoice: 600 − 500 = 100 becomes a type 50
            // advance, and the provider ends at 1160 − 500 − 500 − 100 = 60.
            var (_, _, excess, _, _) = await NewService().RegisterDocumentsPay(asked, null);

            SAACXPEntity advance = Read().SAACXP.Single(e => e.NroUnico == excess);
            Assert.Equal("50", advance.TipoCxP);
            Assert.Equal(100, advance.Saldo);
            Assert.Equal(60, Read().SAPROV.Single().Saldo);
            // No bank code was passed to either payment, so no bank movement is expected.
            Assert.Empty(Read().SBTRAN);
        }

        [Fact]
        public async Task NegativeExchangeDifferenceIsADebitNote()
        {
            // Rate 8 against 10 gives 500 − 500 × 8 / 10 = 100, recorded as a type 21 debit note;
            // the 400 transfer at rate 8 matches 500 × 8 / 10.
            var (_, exchange, _, success, _) = await NewService().RegisterDocumentsPay(Pay(500, 8, Transfer(400, 8)), null);

            Assert.True(success);
            SAACXPEntity difference = Read().SAACXP.Single(e => e.NroUnico == exchange);
            Assert.Equal("21", difference.TipoCxP);
            Assert.Equal(100, difference.Monto);
            // The invoice still drops by the full 500 applied.
            Assert.Equal(660, Read().SAACXP.Single(e => e.NroUnico == _invoice.NroUnico).Saldo);
        }

        [Fact]
        public async Task AdvanceInstrumentTakesTheOldestAdvancesFirst()
        {
            // oldest is dated five days back and newest one day back; both hold 20 in foreign
            // currency, at factors 10 and 12.
            SAACXPEntity oldest = new SAACXPEntity { CodProv = "P1", TipoCxP = "50", NumeroD = "A-1", Monto = 200, Saldo = 200, SaldoMEx = 20, Factor = 10, FechaE = _today.AddDays(-5) };
            SAACXPEntity newest = new SAACXPEntity { CodProv = "P1", TipoCxP = "30", NumeroD = "NC-1", Monto = 240, Saldo = 240, SaldoMEx = 20, Factor = 12, FechaE = _today.AddDays(-1) };
            _database.Seed(oldest, newest);
            // TipoIns 6 takes from the provider's existing advances instead of a bank; its 300 at
            // rate 10 is 30 in foreign currency.
            OperationPaymentInstrumentDto advances = new OperationPaymentInstrumentDto { CodTarj = "ANT", TipoIns = 6, ExchangeRate = 10, MaxReferentialAmount = 40, Amount = 300 };

            var (_, _, _, success, _) = await NewService().RegisterDocumentsPay(Pay(300, 10, advances), null);

            Assert.True(success);
            // Trace: the oldest gives all of its 20, leaving 10 to take from the credit note,
            // whose 20 fall to 10 and, at its factor 12, give the 120 local balance.
            Assert.Equal(0, Read().SAACXP.Single(e => e.NroUnico == oldest.NroUnico).Saldo);
            SAACXPEntity creditNote = Read().SAACXP.Single(e => e.NroUnico == newest.NroUnico);
            Assert.Equal(120, creditNote.Saldo);
            Assert.Equal(10, creditNote.SaldoMEx);
            // The remaining advance total for P1 is that 120.
            Assert.Equal(120, (await NewService().GetAdvancesByCodProv("P1")).amount);
        }

        [Fact]
        public async Task AFailedPaymentWritesNothing()
        {
            CxCPayDto pay = Pay(500, 10, Transfer(500));
            // The second detail points at NroUnico 999, which was never seeded, so the whole
            // payment must fail.
            pay.PaymentDetailed.Add(new CxCPayDetailedDto { NroUnico = 999, AmountToPay = 100, OriginalExchangeRate = 10, ActualExchangeRate = 10 });

            var (_, _, _, success, message) = await NewService().RegisterDocumentsPay(pay, "BAN01");

            Assert.False(success);
            Assert.NotEmpty(message);
            // Nothing of the valid first detail survives: no new document or SAPAGCXP row, and the
            // provider and bank keep their seeded balances.
            Assert.Single(Read().SAACXP);
            Assert.Empty(Read().SAPAGCXP);
            Assert.Equal(1160, Read().SAPROV.Single().Saldo);
            Assert.Equal(10000, Read().SBBANC.Single().SaldoAct);
        }

        [Fact]
        public async Task AdvanceIsRegisteredWithItsInstrumentsAndBankMovement()
        {
            // No NumeroD is given; the two transfers of 400 at rate 40 make 800, or 20 in foreign
            // currency.
            CxCPayDto advance = new CxCPayDto { CodBene = "P1", Document = "ANTICIPO", ExchangeRate = 40, FechaE = _today, PaymentInstruments = [Transfer(400, 40), Transfer(400, 40)] };

            var (nroUnico, success, _) = await NewService().RegisterAdvancePay(advance, "BAN01");

            Assert.True(success);
            SAACXPEntity document = Read().SAACXP.Single(e => e.NroUnico == nroUnico);
            Assert.Equal("50", document.TipoCxP);
            Assert.Equal(800, document.Saldo);
            Assert.Equal(20, document.SaldoMEx);
            Assert.Equal(2, Read().SAIPACXP.Count(e => e.NroPpal == nroUnico));
            // The provider falls 1160 − 800 = 360 and the bank 10000 − 800 = 9200, and each
            // instrument gets its own SAIPACXP row.
            Assert.Equal(360, Read().SAPROV.Single().Saldo);
            Assert.Equal(9200, Read().SBBANC.Single().SaldoAct);
        }

        [Fact]
        public async Task ReversingTheWithholdingsGivesTheirAmountsBack()
        {
            // With no instruments, the 200 is covered entirely by 120 IVA and 80 ISLR withholding,
            // leaving the invoice and provider at 960.
            CxCPayDto pay = Pay(200, 10);
            pay.PaymentDetailed.Single().IVAWithholdingAmount = 120;
            pay.PaymentDetailed.Single().WithholdingAmount = 80;
            pay.IVAWithholdingNumber = "20261200000005";
            pay.ISLRWithholdingNumber = "00000009";
            Assert.True((await NewService().RegisterDocumentsPay(pay, null)).Item4);
            Assert.Equal(960, Read().SAPROV.Single().Saldo);

            // Reversing the IVA withholding gives back its 120 (960 + 120 = 1080), clears RetenIVA
            // and removes the type 81 document.
            Assert.True((await NewService().ReverseIVAWithholding("20261200000005")).Item1);
            SAACXPEntity invoice = Read().SAACXP.Single(e => e.NroUnico == _invoice.NroUnico);
            Assert.Equal(1080, invoice.Saldo);
            Assert.Equal(0, invoice.RetenIVA);
            Assert.Empty(Read().SAACXP.Where(e => e.TipoCxP == "81"));

            // Reversing ISLR gives back the 80, restoring 1160 and leaving no SAPAGCXP rows; a
            // second reversal of the same number is expected to fail.
            Assert.True((await NewService().ReverseISLRWithholding("00000009")).Item1);
            Assert.Equal(1160, Read().SAACXP.Single(e => e.NroUnico == _invoice.NroUnico).Saldo);
            Assert.Equal(1160, Read().SAPROV.Single().Saldo);
            Assert.Empty(Read().SAPAGCXP);
            Assert.False((await NewService().ReverseISLRWithholding("00000009")).Item1);
        }

        public void Dispose()
        {
            // Disposing closes the kept connection, which drops this test's in-memory database.
            _database.Dispose();
        }
    }
}
