/*
 * Entity Framework Core context over SQL Server. It exposes one set per mapped table and takes its
 * connection string from an encrypted file when no options are given. It stores every decimal with
 * precision 28 and scale 4, and declares the composite keys of the two tables that lack [Key].
 * Options passed to the second constructor take precedence, because OnConfiguring falls back to
 * the file only when the builder is not yet configured.
 */
using Entities.APPEntities;
using Entities.SAINTEntities;
using Microsoft.EntityFrameworkCore;
using Utilities.CryptographyUtility;

namespace Repository.DBContextFolder
{
    public class ApplicationDbContext : DbContext
    {
        /// <summary>
        /// Archivo (cifrado) donde se guarda la cadena de conexión a la base de datos de Saint
        /// </summary>
        public static readonly string ConnectionFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Cuentas_por_pagar", "connection.dat");

        public DbSet<SAPROVEntity> SAPROV { get; set; }
        public DbSet<SAACXPEntity> SAACXP { get; set; }
        public DbSet<SAPAGCXPEntity> SAPAGCXP { get; set; }
        public DbSet<SAIPACXPEntity> SAIPACXP { get; set; }
        public DbSet<SAOPEREntity> SAOPER { get; set; }
        public DbSet<SATARJEntity> SATARJ { get; set; }
        public DbSet<SATAXESEntity> SATAXES { get; set; }
        public DbSet<SACORRELSISEntity> SACORRELSIS { get; set; }
        public DbSet<SACONFEntity> SACONF { get; set; }
        public DbSet<SAESTAEntity> SAESTA { get; set; }
        public DbSet<SSUSRSEntity> SSUSRS { get; set; }
        public DbSet<SBCTASEntity> SBCTAS { get; set; }
        public DbSet<SBBANCEntity> SBBANC { get; set; }
        public DbSet<SBTRANEntity> SBTRAN { get; set; }
        public DbSet<ReportEntity> Reports { get; set; }
        public DbSet<CXPConfiguratorEntity> CXPConfigurator { get; set; }

        /// <summary>
        /// Used without options; OnConfiguring then reads the saved connection string.
        /// </summary>
        public ApplicationDbContext()
        {
        }

        public ApplicationDbContext(DbContextOptions<ApplicationDbContext> options) : base(options)
        {
        }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            if (!optionsBuilder.IsConfigured)
            {
                optionsBuilder.UseSqlServer(SavedConnectionString());
            }
        }

        /// <summary>
        /// Cadena de conexión guardada (descifrada), o vacía si no se ha guardado ninguna
        /// </summary>
        public static string SavedConnectionString()
        {
            // Reads and decrypts the file on each call, so every new context built without options
            // picks up the latest saved string.
            return File.Exists(ConnectionFilePath)
                ? new CryptographyUtility().Decrypt(File.ReadAllText(ConnectionFilePath))
                : string.Empty;
        }

        protected override void ConfigureConventions(ModelConfigurationBuilder configurationBuilder)
        {
            // Applies to every decimal property of every entity, so no entity needs its own
            // precision setting.
            configurationBuilder.Properties<decimal>().HavePrecision(28, 4);
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // These two entities have no [Key] attribute, and the model needs a key for each of
            // them, which these composite keys provide.
            modelBuilder.Entity<SACORRELSISEntity>().HasKey(e => new { e.CodSucu, e.FieldName });
            modelBuilder.Entity<SBTRANEntity>().HasKey(e => new { e.CodBanc, e.NOpe });
        }
    }
}
