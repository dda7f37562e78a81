using Entities.SAINTEntities;
using Microsoft.EntityFrameworkCore;
using Repository.BankRepository;
using Repository.DBContextFolder;

namespace Repository.SAACXPRepository
{
    public class SAACXPRepository : ISAACXPRepository
    {
        private readonly ApplicationDbContext _context;
        private readonly IBankRepository _bankRepository;

        public SAACXPRepository(ApplicationDbContext context, IBankRepository bankRepository)
        {
            _context = context;
            _bankRepository = bankRepository;
        }

        #region Consultas

        public async Task<List<SAACXPEntity>> GetDocuments(string codProv, string[]? tiposCxP, DateTime? from, DateTime? to, bool onlyWithBalance)
        {
            IQueryable<SAACXPEntity> query = Query<SAACXPEntity>().Where(e => e.CodProv == codProv);

            if (tiposCxP != null)
            {
                query = query.Where(e => tiposCxP.Contains(e.TipoCxP));
            }

            if (from.HasValue)
            {
                query = query.Where(e => e.FechaE >= from.Value);
            }

            if (to.HasValue)
            {
                query = query.Where(e => e.FechaE <= to.Value);
            }

            if (onlyWithBalance)
            {
                query = query.Where(e => e.Saldo > 0);
            }

            return await query.OrderBy(e => e.FechaE).ThenBy(e => e.NroUnico).ToListAsync();
        }

        public async Task<List<SAACXPEntity>> GetByNroUnicos(IEnumerable<int> nroUnicos)
        {
            return await Query<SAACXPEntity>().Where(e => nroUnicos.Contains(e.NroUnico)).ToListAsync();
        }

        public async Task<SAACXPEntity?> GetByNroUnico(int nroUnico)
        {
            return await Query<SAACXPEntity>().FirstOrDefaultAsync(e => e.NroUnico == nroUnico);
        }

        public async Task<SAACXPEntity?> GetByNumeroD(string codProv, string tipoCxP, string numeroD)
        {
            return await Query<SAACXPEntity>().OrderByDescending(e => e.NroUnico).FirstOrDefaultAsync(e => e.CodProv == codProv && e.TipoCxP == tipoCxP && e.NumeroD == numeroD);
        }

        public async Task<SAACXPEntity?> GetWithholding(string tipoCxP, string number)
        {
            return await Query<SAACXPEntity>().FirstOrDefaultAsync(e => e.TipoCxP == tipoCxP && e.NumeroD == number);
        }

        /// <summary>
        /// El número de la retención de IVA lleva delante el período (yyyyMM), por eso se compara el final del número
        /// </summary>
        public bool ExistsWithholdingNumber(string tipoCxP, string number)
        {
            return _context.SAACXP.Any(e => e.TipoCxP == tipoCxP && e.NumeroD != null && e.NumeroD.EndsWith(number));
        }

        public async Task<List<SAPAGCXPEntity>> GetApplicationsTo(string codProv, string? tipoCxP, string? numeroD)
        {
            IQueryable<SAPAGCXPEntity> query = Query<SAPAGCXPEntity>().Where(e => e.CodProv == codProv);

            if (tipoCxP != null)
            {
                query = query.Where(e => e.TipoCxP == tipoCxP && e.NumeroD == numeroD);
            }

            return await query.OrderBy(e => e.FechaE).ThenBy(e => e.NroUnico).ToListAsync();
        }

        public async Task<List<SAPAGCXPEntity>> GetApplicationsOf(int nroPpal)
        {
            return await Query<SAPAGCXPEntity>().Where(e => e.NroPpal == nroPpal).ToListAsync();
        }

        public async Task<List<SAIPACXPEntity>> GetPaymentInstruments(IEnumerable<int> nroPpales)
        {
            return await Query<SAIPACXPEntity>().Where(e => nroPpales.Contains(e.NroPpal)).OrderBy(e => e.FechaE).ToListAsync();
        }

        public async Task<SAPROVEntity> GetProvider(string codProv)
        {
            return await _context.SAPROV.SingleAsync(e => e.CodProv == codProv);
        }

        #endregion

        #region Escritura

        public async Task AdvanceCorrel(string fieldName, int usedValue)
        {
            foreach (SACORRELSISEntity correl in await _context.SACORRELSIS.Where(e => e.FieldName == fieldName && e.ValueInt <= usedValue).ToListAsync())
            {
                correl.ValueInt = usedValue + 1;
            }
        }

        public void Add(object entity)
        {
            _context.Add(entity);
        }

        public void Remove(object entity)
        {
            _context.Remove(entity);
        }

        public void RegisterBankMovement(SBTRANEntity movement)
        {
            _bankRepository.RegisterBankMovement(_context, movement);
        }

        public async Task SaveChanges()
        {
            await _context.SaveChangesAsync();
        }

        /// <summary>
        /// Ejecuta la operación en una sola transacción: si algo falla no queda nada escrito
        /// </summary>
        public async Task ExecuteInTransaction(Func<Task> operation)
        {
            _context.ChangeTracker.Clear();
            await using var transaction = await _context.Database.BeginTransactionAsync();

            try
            {
                await operation();
                await _context.SaveChangesAsync();
                await transaction.CommitAsync();
            }
            catch
            {
                await transaction.RollbackAsync();
                throw;
            }
            finally
            {
                _context.ChangeTracker.Clear();
            }
        }

        /// <summary>
        /// Fuera de una transacción las consultas no se rastrean, para leer siempre lo que hay en la base de datos
        /// </summary>
        private IQueryable<T> Query<T>() where T : class
        {
            return _context.Database.CurrentTransaction == null ? _context.Set<T>().AsNoTracking() : _context.Set<T>();
        }

        #endregion
    }
}
