/*
 * Exercises SAACXPService's payables reads and its invoice update over a seeded SaintDatabase.
 * Provider P1, with balance 1500, is seeded for every test by the constructor. Documents come from
 * Document, which fixes provider, factor 10 and a foreign balance of a tenth of the Bs balance.
 * The repository receives a context factory rather than a single context. Expectations fix which
 * document types each query returns, the date ranges it honors, the text it prefixes and the
 * balances left after an update.
 */
using Entities.APPDtos.CXC;
using Entities.APPDtos.CXC.DocumentDetailed;
using Entities.SAINTEntities;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Repository.BankRepository;
using Repository.SAACXPRepository;
using Services.SAACXPService;
using System.Data.Common;

namespace Cuentas_por_pagar.Tests
{
    public class SAACXPReadTests : IDisposable
    {
        private readonly SaintDatabase _database = new SaintDatabase();
        private readonly DateTime _today = DateTime.Today;

        public SAACXPReadTests()
        {
            _database.Seed(new SAPROVEntity { CodProv = "P1", Descrip = "PROVEEDOR UNO", ID3 = "J-1", Represent = "JUAN", Saldo = 1500 });
        }

        private SAACXPService NewService()
        {
            // NewContext is passed as a method group, a factory the repository can call, not a
            // context created here.
            return new SAACXPService(new SAACXPRepository(_database.NewContext, new BankRepository()));
        }

        private SAACXPEntity Document(string tipoCxP, string numeroD, decimal monto, decimal saldo, DateTime fechaE)
        {
            // SaldoMEx is the Bs balance over 10, matching Factor 10, so a balance of 1000 has 100
            // in foreign currency.
            return new SAACXPEntity { CodProv = "P1", TipoCxP = tipoCxP, NumeroD = numeroD, Monto = monto, Saldo = saldo, SaldoMEx = saldo / 10, Factor = 10, FechaE = fechaE, FechaV = fechaE, Document = $"DOC {numeroD}" };
        }

        [Fact]
        public async Task AccountStateListsTheDocumentsInTheRangeWithTheirAppliedLines()
        {
            SAACXPEntity invoice = Document("10", "F-1", 1160, 660, _today);
            SAACXPEntity payment = Document("41", "PAG-1", 500, 0, _today);
            // F-OLD is six months old and lies outside the first range but inside the seven-month
            // one.
            _database.Seed(Document("10", "F-OLD", 800, 800, _today.AddMonths(-6)), invoice, payment);
            // This links the payment to F-1 for 500, which the account state lists as an applied
            // line under the payment.
            _database.Seed(new SAPAGCXPEntity { CodProv = "P1", NroPpal = payment.NroUnico, TipoCxP = "10", NumeroD = "F-1", Monto = 500, FechaE = _today });

            var (accountState, success, _) = await NewService().GetAccountState("P1", _today.AddDays(-1), DateTime.Now);

            Assert.True(success);
            // The payment appears twice: as its own document and as its applied line.
            Assert.Equal(["F-1", "PAG-1", "PAG-1"], accountState!.Select(e => e.Numero));
            AccountStateDto detail = accountState!.ElementAt(1);
            Assert.True(detail.EsDetalle);
            Assert.Equal("41", detail.TipoDoc);
            Assert.Equal(payment.NroUnico, detail.NroUnico);
            // The applied 500 is expected as 50, that is 500 over the factor 10.
            Assert.Equal(50, detail.Monto);
            // Seven months back, F-OLD joins the three rows: 4.
            Assert.Equal(4, (await NewService().GetAccountState("P1", _today.AddMonths(-7), DateTime.Now)).Item1!.Count);
        }

        [Fact]
        public async Task PendingDocumentsAndAdvancesHaveBalanceAndAdvancesFollowTheRange()
        {
            // Types 10 and 21 with a balance count as pending, and F-PAID has none. Types 50 and
            // 30 count as advances, and A-OLD is four months old.
            _database.Seed(Document("10", "F-1", 1000, 1000, _today), Document("10", "F-PAID", 500, 0, _today), Document("21", "ND-1", 300, 300, _today),
                Document("50", "A-1", 200, 200, _today), Document("30", "NC-1", 100, 100, _today), Document("50", "A-OLD", 400, 400, _today.AddMonths(-4)));

            var (pending, success, _) = await NewService().GetDocumentsPendingToPay("P1");
            Assert.True(success);
            Assert.Equal(["F-1", "ND-1"], pending!.Select(e => e.Numero));
            // SaldoMEx is 1000 / 10 + 300 / 10 = 130.
            Assert.Equal(130, pending!.Sum(e => e.SaldoMEx));

            var (advances, _, _) = await NewService().GetAdvancesPendingToTake("P1", _today.AddMonths(-3), DateTime.Now);
            // The credit note is listed with an "N/C " prefix, and the three-month range excludes
            // A-OLD.
            Assert.Equal(["A-1", "N/C NC-1"], advances!.Select(e => e.Numero));
            // Six months back, A-OLD is included: 3.
            Assert.Equal(3, (await NewService().GetAdvancesPendingToTake("P1", _today.AddMonths(-6), DateTime.Now)).Item1!.Count);
        }

        /// <summary>
        /// Como en SQL Server, cada consulta tarda en responder: las cinco lecturas que inicia el menú principal al elegir
        /// un proveedor corren a la vez sin esperarse
        /// </summary>
        private sealed class SlowServerInterceptor : DbCommandInterceptor
        {
            /// <summary>
            /// Every reader command waits 25 ms first and then runs normally, because the unchanged
            /// result is returned.
            /// </summary>
            public override async ValueTask<InterceptionResult<DbDataReader>> ReaderExecutingAsync(DbCommand command, CommandEventData eventData, InterceptionResult<DbDataReader> result, CancellationToken cancellationToken = default)
            {
                await Task.Delay(25, cancellationToken);
                return result;
            }
        }

        [Fact]
        public async Task TheFiveReadsOfASelectedProviderRunTogether()
        {
            // Besides an invoice and an advance, a type 81 and a type 20 document are seeded,
            // which the two withholding reads return.
            _database.Seed(Document("10", "F-1", 1000, 1000, _today), Document("50", "A-1", 200, 200, _today),
                Document("81", "20261200000001", 120, 0, _today), Document("20", "00000009", 30, 0, _today));
            SlowServerInterceptor slowServer = new SlowServerInterceptor();
            SAACXPService service = new SAACXPService(new SAACXPRepository(() => _database.NewContext(slowServer), new BankRepository()));

            // All five calls start before any is awaited, so their queries overlap during the
            // delay. EF Core does not allow two operations at once on one DbContext, so they can
            // only all succeed if the reads do not share one.
            var accountState = service.GetAccountState("P1", _today.AddDays(-1), DateTime.Now);
            var ivaWithholdings = service.GetIVAWithholdingsByCodProv("P1");
            var islrWithholdings = service.GetISLRWithholdingsByCodProv("P1");
            var pending = service.GetDocumentsPendingToPay("P1");
            var advances = service.GetAdvancesPendingToTake("P1", _today.AddDays(-1), DateTime.Now);

            // All four seeded documents fall in the range from yesterday.
            Assert.Equal(4, (await accountState).Item1!.Count);
            Assert.Equal("20261200000001", (await ivaWithholdings).Item1!.Single().WithholdingNumber);
            Assert.Equal("00000009", (await islrWithholdings).Item1!.Single().WithholdingNumber);
            Assert.Equal("F-1", (await pending).Item1!.Single().Numero);
            Assert.Equal("A-1", (await advances).Item1!.Single().Numero);
        }

        [Fact]
        public async Task IVAAndISLRWithholdingsOfTheProviderAreListedByNumber()
        {
            // Only the type 81 document is expected among IVA withholdings and only the type 20
            // one among ISLR withholdings.
            _database.Seed(Document("81", "20261200000001", 120, 0, _today), Document("20", "00000009", 30, 0, _today), Document("10", "F-1", 1000, 1000, _today));

            Assert.Equal("20261200000001", (await NewService().GetIVAWithholdingsByCodProv("P1")).Item1!.Single().WithholdingNumber);
            Assert.Equal("00000009", (await NewService().GetISLRWithholdingsByCodProv("P1")).Item1!.Single().WithholdingNumber);
        }

        [Fact]
        public async Task InvoicesToPayAdvancesAndWithholdingNumbersAreReadForThePayment()
        {
            SAACXPEntity invoice = Document("10", "F-1", 1160, 1160, _today);
            invoice.BaseImpo = 1000;
            invoice.MtoTax = 160;
            _database.Seed(invoice, Document("10", "F-PAID", 500, 0, _today), Document("50", "A-1", 200, 200, _today), Document("30", "NC-1", 100, 100, _today),
                Document("81", "20261200000001", 120, 0, _today), Document("20", "00000009", 30, 0, _today));

            // F-PAID has no balance, so only F-1 is offered for payment.
            var (invoices, success, _) = await NewService().GetInvoicesToPayByCodProv("P1");
            Assert.True(success);
            InvoicesToPayDto toPay = invoices.Single();
            // The number is expected with a "FAC " prefix.
            Assert.Equal("FAC F-1", toPay.NumeroD);
            Assert.Equal(1000, toPay.BaseImpoServicios);
            // 1160 shown divided by the factor 10, since the DTO defaults to currency mode.
            Assert.Equal(116, toPay.Saldo);

            var (amount, referentialAmount, _, _) = await NewService().GetAdvancesByCodProv("P1");
            // The advance A-1 for 200 plus the credit note NC-1 for 100 give 300; their foreign
            // balances, 20 + 10, give 30.
            Assert.Equal(300, amount);
            Assert.Equal(30, referentialAmount);

            // The test expects IVA number 00000001 to be taken and 00000002 to be free.
            Assert.False(NewService().VerifyAvailabilityOfTheIVAWithholdingNumber("00000001"));
            Assert.True(NewService().VerifyAvailabilityOfTheIVAWithholdingNumber("00000002"));
            // The seeded ISLR number 00000009 is taken and the next one, 00000010, is free.
            Assert.False(NewService().VerifyAvailabilityOfTheISLRWithholdingNumber("00000009"));
            Assert.True(NewService().VerifyAvailabilityOfTheISLRWithholdingNumber("00000010"));
        }

        [Fact]
        public async Task InvoiceDetailIsReadAndUpdatedKeepingBalancesAndLinks()
        {
            SAACXPEntity invoice = Document("10", "F-1", 1160, 1000, _today);
            invoice.BaseImpo = 1000;
            invoice.MtoTax = 160;
            invoice.CodOper = "COMPRA";
            SAACXPEntity payment = Document("41", "PAG-1", 160, 0, _today);
            _database.Seed(invoice, payment);
            // The payment has one instrument and one applied line on F-1, both for 160, which the
            // detail must keep across the update.
            _database.Seed(new SAIPACXPEntity { NroPpal = payment.NroUnico, CodTarj = "TRF", Monto = 160, FechaE = _today },
                new SAPAGCXPEntity { CodProv = "P1", NroPpal = payment.NroUnico, TipoCxP = "10", NumeroD = "F-1", Monto = 160, FechaE = _today });

            var (document, success, _) = await NewService().GetInvoicesDetail(invoice.NroUnico);
            Assert.True(success);
            Assert.Equal("PROVEEDOR UNO", document.DescripProveedor);
            Assert.Equal("JUAN", document.RepresentateProveedor);
            // The subtotal is expected as the taxable base of 1000.
            Assert.Equal(1000, document.Subtotal);
            Assert.Equal("TRF", document.PaymentInstruments.Single().CodTarj);

            document.NumeroD = "F-1A";
            document.TGravable = 2000;
            document.MtoTax = 320;
            document.RepresentateProveedor = "PEDRO";
            // The number, taxable amount, tax and provider representative are changed; CodOper is
            // not touched.
            Assert.True((await NewService().UpdateInvoice(document)).Item1);

            DocumentDetailedDto updated = (await NewService().GetInvoicesDetail(invoice.NroUnico)).Item1;
            Assert.Equal("F-1A", updated.NumeroD);
            Assert.Equal(320, updated.MtoTax);
            // A field the update did not set must survive it.
            Assert.Equal("COMPRA", updated.CodOper);
            Assert.Equal("PEDRO", updated.RepresentateProveedor);
            Assert.Single(updated.PaymentInstruments);
            // 2160 is the new total of 2000 + 320 less the 160 already paid, so the invoice
            // balance rose by 1160 from 1000.
            Assert.Equal(2160, _database.NewContext().SAACXP.Single(e => e.NroUnico == invoice.NroUnico).Saldo);
            // The provider balance of 1500 rises by the same 1160.
            Assert.Equal(2660, _database.NewContext().SAPROV.Single().Saldo);
        }

        public void Dispose()
        {
            _database.Dispose();
        }
    }
}
