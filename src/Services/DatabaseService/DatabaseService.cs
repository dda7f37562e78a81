/*
 * Stores, reads and tests the database connection string. Saving encrypts it with
 * ICryptographyUtility into the file at ApplicationDbContext.ConnectionFilePath. Reading is
 * delegated to ApplicationDbContext.SavedConnectionString.
 */
using Microsoft.Data.SqlClient;
using Repository.DBContextFolder;
using Utilities.CryptographyUtility;

namespace Services.DatabaseService
{
    public class DatabaseService : IDatabaseService
    {
        private readonly ICryptographyUtility _cryptographyUtility;

        public DatabaseService(ICryptographyUtility cryptographyUtility)
        {
            _cryptographyUtility = cryptographyUtility;
        }

        public void SaveDatabaseConnection(string connectionString)
        {
            // The folder of the target file is created first so the write does not fail when it is
            // missing; File.WriteAllText then replaces any existing file.
            Directory.CreateDirectory(Path.GetDirectoryName(ApplicationDbContext.ConnectionFilePath)!);
            File.WriteAllText(ApplicationDbContext.ConnectionFilePath, _cryptographyUtility.Encrypt(connectionString));
        }

        public string GetConnectionString()
        {
            return ApplicationDbContext.SavedConnectionString();
        }

        public async Task<bool> TestDataBaseConnectionStringAsync(string connectionString)
        {
            // Any failure gives false without the reason, including a malformed string rejected by
            // the SqlConnection constructor. The using declaration disposes the connection when
            // the try block ends.
            try
            {
                using SqlConnection connection = new SqlConnection(connectionString);
                await connection.OpenAsync();
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
