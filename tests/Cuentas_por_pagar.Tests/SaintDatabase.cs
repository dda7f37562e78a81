using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Repository.DBContextFolder;

namespace Cuentas_por_pagar.Tests
{
    /// <summary>
    /// Base de datos de Saint en SQLite en memoria, creada desde el modelo de ApplicationDbContext
    /// </summary>
    public sealed class SaintDatabase : IDisposable
    {
        private readonly SqliteConnection _connection = new SqliteConnection("DataSource=:memory:");

        public SaintDatabase()
        {
            _connection.Open();
            using ApplicationDbContext context = NewContext();
            context.Database.EnsureCreated();
        }

        public ApplicationDbContext NewContext()
        {
            return new ApplicationDbContext(new DbContextOptionsBuilder<ApplicationDbContext>().UseSqlite(_connection).Options);
        }

        public void Seed(params object[] entities)
        {
            using ApplicationDbContext context = NewContext();
            context.AddRange(entities);
            context.SaveChanges();
        }

        public void Dispose()
        {
            _connection.Dispose();
        }
    }
}
