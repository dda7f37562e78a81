/*
 * Gives each test an isolated SQLite in-memory database with the ApplicationDbContext schema, plus
 * factories for contexts and a helper that seeds rows.
 */
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Repository.DBContextFolder;

namespace Cuentas_por_pagar.Tests
{
    /// <summary>
    /// Base de datos de Saint en SQLite en memoria, creada desde el modelo de ApplicationDbContext;
    /// cada contexto abre su propia conexión, como en SQL Server
    /// </summary>
    public sealed class SaintDatabase : IDisposable
    {
        /// <summary>
        /// The Guid name keeps databases of different tests apart, while the shared cache lets
        /// every connection with this string reach the same data.
        /// </summary>
        private readonly string _connectionString = $"DataSource={Guid.NewGuid()};Mode=Memory;Cache=Shared";
        private readonly SqliteConnection _connection;

        public SaintDatabase()
        {
            _connection = new SqliteConnection(_connectionString);
            // This connection stays open for the object's lifetime because SQLite drops a shared
            // in-memory database once its last connection closes.
            _connection.Open();
            using ApplicationDbContext context = NewContext();
            context.Database.EnsureCreated();
        }

        public ApplicationDbContext NewContext()
        {
            return NewContext([]);
        }

        public ApplicationDbContext NewContext(params IInterceptor[] interceptors)
        {
            return new ApplicationDbContext(new DbContextOptionsBuilder<ApplicationDbContext>().UseSqlite(_connectionString).AddInterceptors(interceptors).Options);
        }

        public void Seed(params object[] entities)
        {
            using ApplicationDbContext context = NewContext();
            context.AddRange(entities);
            // Saved through one short-lived context, after which generated keys are set on the
            // passed entities.
            context.SaveChanges();
        }

        public void Dispose()
        {
            _connection.Dispose();
        }
    }
}
