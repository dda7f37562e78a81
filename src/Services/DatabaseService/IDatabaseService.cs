/*
 * Declares saving, reading and testing of the database connection string.
 */
namespace Services.DatabaseService
{
    public interface IDatabaseService
    {
        void SaveDatabaseConnection(string connectionString);
        string GetConnectionString();
        Task<bool> TestDataBaseConnectionStringAsync(string connectionString);
    }
}
