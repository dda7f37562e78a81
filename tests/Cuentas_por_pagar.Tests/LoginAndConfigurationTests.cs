/*
 * Checks the startup services against real collaborators. It covers DatabaseService saving,
 * reading and testing connection strings through CryptographyUtility, SSUSRSService login outcomes
 * and current user, SACONFService's rate, operation-type flag and month update, and
 * CXPConfiguratorService save and load. xUnit builds a new instance per test, so each test gets
 * its own SaintDatabase, which Dispose releases afterwards. Assertions about what was stored read
 * through a fresh context rather than the service's own.
 */
using Entities.APPEntities;
using Entities.SAINTEntities;
using Repository.CXPConfiguratorRepository;
using Repository.DBContextFolder;
using Repository.SACONFRepository;
using Repository.SSUSRSRepository;
using Services.CXPConfiguratorService;
using Services.DatabaseService;
using Services.SACONFService;
using Services.SSUSRSService;
using System.Net;
using Utilities.CryptographyUtility;

namespace Cuentas_por_pagar.Tests
{
    public class LoginAndConfigurationTests : IDisposable
    {
        private readonly SaintDatabase _database = new SaintDatabase();

        [Fact]
        public async Task SavedConnectionIsEncryptedAndReadBack_AndAConnectionThatCannotOpenIsFalse()
        {
            DatabaseService service = new DatabaseService(new CryptographyUtility());
            // The connection file is shared with the application, so its content is saved first
            // and restored in the finally block.
            string? previous = File.Exists(ApplicationDbContext.ConnectionFilePath) ? File.ReadAllText(ApplicationDbContext.ConnectionFilePath) : null;
            const string connectionString = "Data Source=SERVIDOR;Initial Catalog=SAINT;User ID=sa;Password=clave;";

            try
            {
                service.SaveDatabaseConnection(connectionString);

                Assert.Equal(connectionString, service.GetConnectionString());
                // The plain password text must not appear in the file, although the service reads
                // the string back unchanged.
                Assert.DoesNotContain("clave", File.ReadAllText(ApplicationDbContext.ConnectionFilePath));
            }
            finally
            {
                // A file that did not exist before is deleted again rather than left behind.
                if (previous == null)
                {
                    File.Delete(ApplicationDbContext.ConnectionFilePath);
                }
                else
                {
                    File.WriteAllText(ApplicationDbContext.ConnectionFilePath, previous);
                }
            }

            // Nothing is expected to listen on port 1, and the 3-second timeout keeps the failed
            // attempt short; the result must be false, not an exception.
            Assert.False(await service.TestDataBaseConnectionStringAsync("Data Source=localhost,1;Initial Catalog=SAINT;User ID=sa;Password=x;Connect Timeout=3;"));
            // Text that is not a connection string must also give false instead of throwing.
            Assert.False(await service.TestDataBaseConnectionStringAsync("esto no es una cadena de conexión"));
        }

        [Fact]
        public async Task LoginGivesItsFourOutcomesAndKeepsTheCurrentUser()
        {
            _database.Seed(new SSUSRSEntity { CodUsua = "001", Descrip = "ADMINISTRADOR", Password = "1234", Activo = 1 });
            SSUSRSService service = new SSUSRSService(new SSUSRSRepository(_database.NewContext()));

            // The expected codes are 0 for valid credentials, 1 for an unknown user and 2 for a
            // wrong password.
            Assert.Equal(0, (await service.VerificationLogin(new NetworkCredential("001", "1234"))).type);
            Assert.Equal(1, (await service.VerificationLogin(new NetworkCredential("999", "1234"))).type);
            Assert.Equal(2, (await service.VerificationLogin(new NetworkCredential("001", "4321"))).type);

            service.SetCurrentUser("001");
            Assert.Equal("ADMINISTRADOR", service.GetCurrentUser().Descrip);

            // The database is disposed under the live service, so the next login must report code
            // 3 with a message instead of throwing.
            _database.Dispose();
            (int type, string msg) = await service.VerificationLogin(new NetworkCredential("001", "1234"));
            Assert.Equal(3, type);
            Assert.NotEmpty(msg);
        }

        [Fact]
        public async Task SaintConfigurationGivesTheRateSetsTheCurrentMonthAndAsksForOperationTypesOnlyWhenActive()
        {
            // One operation type exists but is inactive, so operation types are expected not to be
            // required yet.
            _database.Seed(new SACONFEntity { CodSucu = "00000", Factor = 36.5m, MesCurso = "202001" },
                new SAOPEREntity { CodOper = "OP1", TipoOpe = 10, Clase = 1, Activo = 0 });
            SACONFService service = new SACONFService(new SACONFRepository(_database.NewContext()));

            Assert.Equal(36.5m, await service.GetCurrentExchangedRate());
            Assert.False(await service.GetOperationTypeAreRequieredValue());

            await service.SetSystemCurrentMonth();
            // Read through a new context so the assertion checks the stored month, not the
            // service's tracked entity.
            Assert.Equal(DateTime.Now.ToString("yyyyMM"), _database.NewContext().SACONF.Single().MesCurso);

            // Adding one active operation type is enough to turn the requirement on.
            _database.Seed(new SAOPEREntity { CodOper = "OP2", TipoOpe = 10, Clase = 1, Activo = 1 });
            Assert.True(await service.GetOperationTypeAreRequieredValue());
        }

        [Fact]
        public async Task ConfigurationSavedIsLoadedAndSavingAgainReplacesIt()
        {
            CXPConfiguratorService service = new CXPConfiguratorService(new CXPConfiguratorRepository(_database.NewContext()));
            // With no configuration saved, the configuration part of the result is null.
            Assert.Null((await service.GetCurrentConfiguration()).Item1);

            Assert.True((await service.SaveConfiguration(new CXPConfiguratorEntity { RegisterInBank = true, CodCta = "BAN01" })).Item1);
            // The second save carries a different account and the transaction flag, to show that
            // it replaces the first.
            Assert.True((await service.SaveConfiguration(new CXPConfiguratorEntity { RegisterInBank = true, CodCta = "BAN02", TakeAccountInTransaction = true })).Item1);

            (CXPConfiguratorEntity? configuration, bool success, _) = await new CXPConfiguratorService(new CXPConfiguratorRepository(_database.NewContext())).GetCurrentConfiguration();
            Assert.True(success);
            // Loaded through a new service and context, so the values come from the database.
            Assert.Equal("BAN02", configuration!.CodCta);
            Assert.True(configuration.TakeAccountInTransaction);
            // A single row shows that saving again replaced the configuration instead of adding
            // one.
            Assert.Single(_database.NewContext().CXPConfigurator);
        }

        public void Dispose()
        {
            _database.Dispose();
        }
    }
}
