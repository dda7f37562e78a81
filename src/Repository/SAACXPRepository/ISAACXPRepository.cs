/*
 * Contract for document data: queries by provider, key or number, lookups of applications and
 * payment instruments, and writes. Add, Remove, AdvanceCorrel and RegisterBankMovement only stage
 * changes, which SaveChanges or ExecuteInTransaction then persist.
 */
using Entities.SAINTEntities;

namespace Repository.SAACXPRepository
{
    public interface ISAACXPRepository
    {
        Task<List<SAACXPEntity>> GetDocuments(string codProv, string[]? tiposCxP, DateTime? from, DateTime? to, bool onlyWithBalance);
        Task<List<SAACXPEntity>> GetByNroUnicos(IEnumerable<int> nroUnicos);
        Task<SAACXPEntity?> GetByNroUnico(int nroUnico);
        Task<SAACXPEntity?> GetByNumeroD(string codProv, string tipoCxP, string numeroD);
        /// <summary>
        /// Matches the whole number, while ExistsWithholdingNumber matches only its end and runs
        /// synchronously.
        /// </summary>
        Task<SAACXPEntity?> GetWithholding(string tipoCxP, string number);
        bool ExistsWithholdingNumber(string tipoCxP, string number);
        Task<List<SAPAGCXPEntity>> GetApplicationsTo(string codProv, string? tipoCxP, string? numeroD);
        Task<List<SAPAGCXPEntity>> GetApplicationsOf(int nroPpal);
        Task<List<SAIPACXPEntity>> GetPaymentInstruments(IEnumerable<int> nroPpales);
        Task<SAPROVEntity> GetProvider(string codProv);
        Task AdvanceCorrel(string fieldName, int usedValue);
        void Add(object entity);
        void Remove(object entity);
        void RegisterBankMovement(SBTRANEntity movement);
        Task SaveChanges();
        Task ExecuteInTransaction(Func<Task> operation);
    }
}
