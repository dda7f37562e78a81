/*
 * Checks the search and lookup services for providers, payment instruments, taxes, operation
 * types, bank accounts, correlatives and stored reports, with each test seeding its own in-memory
 * database. Queries go through service and repository pairs, and only the returned lists, counts
 * and single items are asserted.
 */
using Entities.APPEntities;
using Entities.SAINTEntities;
using Repository.ReportRepository;
using Repository.SACORRELSISRepository;
using Repository.SAOPERRepository;
using Repository.SAPROVRepository;
using Repository.SATARJRepository;
using Repository.SATAXESRepository;
using Repository.SBCTASRepository;
using Services.ReportService;
using Services.SACORRELSISService;
using Services.SAOPERService;
using Services.SAPROVService;
using Services.SATARJService;
using Services.SATAXESService;
using Services.SBCTASService;

namespace Cuentas_por_pagar.Tests
{
    public class SearchTests : IDisposable
    {
        private readonly SaintDatabase _database = new SaintDatabase();

        [Fact]
        public async Task ProvidersAreFilteredByCodeNameOrRifOnlyWithBalanceAndPagedBy30()
        {
            // Odd numbers get Saldo 1, so 18 of the 35 have a balance; X001 adds a 36th row with
            // no Saldo set.
            _database.Seed(Enumerable.Range(1, 35).Select(i => new SAPROVEntity { CodProv = $"P{i:D3}", Descrip = $"PROVEEDOR {i}", ID3 = $"J-{i}", Saldo = i % 2 }).ToArray());
            _database.Seed(new SAPROVEntity { CodProv = "X001", Descrip = "FERRETERIA", ID3 = "J-999" });
            SAPROVService service = new SAPROVService(new SAPROVRepository(_database.NewContext));

            var (firstPage, firstFound, success, _) = await service.GetAllWithFilterAsync(null, false, 0, 30);
            Assert.True(success);
            Assert.Equal(30, firstPage.Count);
            Assert.Equal(36, firstFound);

            // The count is expected to follow the offset: 36 rows from offset 0, but 6 from offset
            // 30.
            var (secondPage, secondFound, _, _) = await service.GetAllWithFilterAsync(null, false, 30, 30);
            Assert.Equal(6, secondPage.Count);
            Assert.Equal(6, secondFound);

            // Text matches on Descrip, ID3 or CodProv, and each search here finds exactly one
            // provider.
            Assert.Equal("X001", (await service.GetAllWithFilterAsync("FERRE", false, 0, 30)).Item1.Single().CodProv);
            Assert.Equal("X001", (await service.GetAllWithFilterAsync("J-999", false, 0, 30)).Item1.Single().CodProv);
            Assert.Equal("P012", (await service.GetAllWithFilterAsync("P012", false, 0, 30)).Item1.Single().CodProv);
            // Filtering by balance keeps the 18 odd-numbered providers.
            Assert.Equal(18, (await service.GetAllWithFilterAsync(null, true, 0, 30)).Item1.Count);
        }

        [Fact]
        public async Task PaymentInstrumentsAreFilteredByTextAndTypeInPagesOf10()
        {
            _database.Seed(Enumerable.Range(1, 12).Select(i => new SATARJEntity { CodTarj = $"T{i:D2}", Descrip = i <= 11 ? $"TRANSFERENCIA {i}" : "EFECTIVO", TipoIns = (short)(i <= 11 ? 3 : 0), Activo = 1 }).ToArray());
            // T99 is inactive, so the count below is 12, not 13.
            _database.Seed(new SATARJEntity { CodTarj = "T99", Descrip = "TRANSFERENCIA INACTIVA", TipoIns = 3, Activo = 0 });
            SATARJService service = new SATARJService(new SATARJRepository(_database.NewContext));

            // A null type applies no type filter; pages hold 10, so offset 10 leaves 2.
            var (page, found, success, _) = await service.SearchPaymentInstrumentsByFilter(null, 0, null);
            Assert.True(success);
            Assert.Equal(10, page.Count);
            Assert.Equal(12, found);
            Assert.Equal(2, (await service.SearchPaymentInstrumentsByFilter(null, 10, null)).Item1.Count);
            // Type 0 matches only the EFECTIVO row, T12.
            Assert.Equal("T12", (await service.SearchPaymentInstrumentsByFilter(null, 0, 0)).Item1.Single().CodTarj);
            // TRANSF with type 3 finds the eleven active transfers and leaves out the inactive
            // T99.
            Assert.Equal(11, (await service.SearchPaymentInstrumentsByFilter("TRANSF", 0, 3)).found);
        }

        [Fact]
        public async Task WithholdingSearchListsOnlyActiveWithholdingsOutOfTheIVABook()
        {
            _database.Seed(new SATAXESEntity { CodTaxs = "R01", Descrip = "HONORARIOS", EsReten = 1, EsLibroI = 0, Activo = 1, MtoTax = 5 },
                new SATAXESEntity { CodTaxs = "R02", Descrip = "FLETES", EsReten = 1, EsLibroI = 0, Activo = 1, MtoTax = 3 },
                new SATAXESEntity { CodTaxs = "IVA", Descrip = "IVA", EsReten = 0, EsLibroI = 1, Activo = 1, MtoTax = 16 },
                new SATAXESEntity { CodTaxs = "RIV", Descrip = "RETENCION IVA", EsReten = 1, EsLibroI = 1, Activo = 1, MtoTax = 75 });
            SATAXESService service = new SATAXESService(new SATAXESRepository(_database.NewContext));

            // IVA is left out because it is not a withholding, and RIV because it belongs to the
            // IVA book, which leaves R01 and R02.
            Assert.Equal(["R01", "R02"], (await service.GetAllWithFilter(null, 0, 1)).Item1.Select(e => e.CodTaxs));
            Assert.Equal("R02", (await service.GetAllWithFilter("FLET", 0, 1)).Item1.Single().CodTaxs);
        }

        [Fact]
        public async Task OperationTypesAndBankAccountsAreFoundByCodeAndListed()
        {
            _database.Seed(new SAOPEREntity { CodOper = "PAGO", TipoOpe = 10, Clase = 1, Activo = 1 },
                new SAOPEREntity { CodOper = "VENTA", TipoOpe = 9, Clase = 1, Activo = 1 },
                new SBCTASEntity { CodCta = "BAN01", Descripcion = "BANCO 1" },
                new SBCTASEntity { CodCta = "BAN02", Descripcion = "BANCO 2" });
            // These repositories take one context instance, not a factory.
            SAOPERService operations = new SAOPERService(new SAOPERRepository(_database.NewContext()));
            SBCTASService accounts = new SBCTASService(new SBCTASRepository(_database.NewContext()));

            Assert.Equal("PAGO", (await operations.GetByCodOper(10, 1, "PAGO")).Item1!.CodOper);
            // VENTA exists but has TipoOpe 9, so a lookup for type 10 returns null.
            Assert.Null((await operations.GetByCodOper(10, 1, "VENTA")).Item1);
            Assert.Equal("PAGO", (await operations.GetAll(10, 1)).Item1.Single().CodOper);

            Assert.Equal("BANCO 2", (await accounts.SearchBankAccountByCodCta("BAN02", 0)).Item1!.Descripcion);
            Assert.Null((await accounts.SearchBankAccountByCodCta("BAN09", 0)).Item1);
            Assert.Equal(2, (await accounts.GetAll(0)).Item1.Count);
        }

        [Fact]
        public async Task CorrelativeIsPaddedWithZerosToItsLength()
        {
            _database.Seed(new SACORRELSISEntity { CodSucu = "00000", FieldName = "PrxRetenIVA", ValueInt = 123, LenCorrel = 8 });
            SACORRELSISService service = new SACORRELSISService(new SACORRELSISRepository(_database.NewContext()));

            // ValueInt 123 is padded with zeros to LenCorrel 8.
            Assert.Equal("00000123", await service.GetCurrentCorrel("PrxRetenIVA"));
        }

        [Fact]
        public async Task ReportsAreAddedReplacedFoundByNameAndDeleted()
        {
            ReportService service = new ReportService(new ReportRepository(_database.NewContext()));

            Assert.True((await service.AddReport(new ReportEntity { Name = "CXP_Comprobante_PAG", Report = "<v1/>" })).Item1);
            ReportEntity existing = (await service.GetReportByName("CXP_Comprobante_PAG")).Item1!;

            // Two updates on the same ID replace the content in place, leaving one row holding the
            // last version.
            Assert.True((await service.UpdateReport(new ReportEntity { ID = existing.ID, Name = "CXP_Comprobante_PAG", Report = "<v2/>" })).Item1);
            Assert.True((await service.UpdateReport(new ReportEntity { ID = existing.ID, Name = "CXP_Comprobante_PAG", Report = "<v3/>" })).Item1);
            Assert.Equal("<v3/>", (await service.GetAllReports()).Item1.Single().Report);
            Assert.Null((await service.GetReportByName("Otro")).Item1);

            // Deleting by ID empties the table.
            Assert.True((await service.DeleteReport(existing.ID)).Item1);
            Assert.Empty((await service.GetAllReports()).Item1);
        }

        public void Dispose()
        {
            // Closes the database seeded by this test.
            _database.Dispose();
        }
    }
}
