/*
 * Reads and writes documents, applications, payment instruments, providers and counters. It holds
 * one long-lived context for writes plus a factory for fresh ones. Every query except
 * ExistsWithholdingNumber goes through Read: while a transaction is open on the shared context,
 * Read queries that context, otherwise a new untracked context per query. Writes only stage
 * changes on the shared context; SaveChanges or ExecuteInTransaction persists them. Inside
 * ExecuteInTransaction, reads return tracked entities of that same context and transaction, so
 * edits to them are saved when the operation ends.
 */
using Entities.SAINTEntities;
using Microsoft.EntityFrameworkCore;
using Repository.BankRepository;
using Repository.DBContextFolder;

namespace Repository.SAACXPRepository
{
    public class SAACXPRepository : ISAACXPRepository
    {
        /// <summary>
        /// Factory for new contexts; the constructor also uses it once to create the shared
        /// context.
        /// </summary>
        private readonly Func<ApplicationDbContext> _newContext;
        /// <summary>
        /// Shared context that every write stages into; it lives as long as the repository.
        /// </summary>
        private readonly ApplicationDbContext _context;
        private readonly IBankRepository _bankRepository;

        public SAACXPRepository(Func<ApplicationDbContext> newContext, IBankRepository bankRepository)
        {
            _newContext = newContext;
            _context = newContext();
            _bankRepository = bankRepository;
        }

        #region Consultas

        public async Task<List<SAACXPEntity>> GetDocuments(string codProv, string[]? tiposCxP, DateTime? from, DateTime? to, bool onlyWithBalance)
        {
            return await Read((IQueryable<SAACXPEntity> documents) =>
            {
                IQueryable<SAACXPEntity> query = documents.Where(e => e.CodProv == codProv);

                if (tiposCxP != null)
                {
                    // A null array skips the type filter, while an empty array returns no
                    // documents because Contains then never matches.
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
                    // Strictly greater than zero, so documents with a negative balance are
                    // excluded as well.
                    query = query.Where(e => e.Saldo > 0);
                }

                // NroUnico breaks ties between equal FechaE values, keeping the order stable
                // between calls.
                return query.OrderBy(e => e.FechaE).ThenBy(e => e.NroUnico).ToListAsync();
            });
        }

        public async Task<List<SAACXPEntity>> GetByNroUnicos(IEnumerable<int> nroUnicos)
        {
            // Unknown keys are skipped, so the list can be shorter than the input and does not
            // follow its order.
            return await Read((IQueryable<SAACXPEntity> documents) => documents.Where(e => nroUnicos.Contains(e.NroUnico)).ToListAsync());
        }

        public async Task<SAACXPEntity?> GetByNroUnico(int nroUnico)
        {
            return await Read((IQueryable<SAACXPEntity> documents) => documents.FirstOrDefaultAsync(e => e.NroUnico == nroUnico));
        }

        public async Task<SAACXPEntity?> GetByNumeroD(string codProv, string tipoCxP, string numeroD)
        {
            // Descending order means that when provider, type and number repeat, the row with the
            // highest NroUnico is returned.
            return await Read((IQueryable<SAACXPEntity> documents) => documents.OrderByDescending(e => e.NroUnico).FirstOrDefaultAsync(e => e.CodProv == codProv && e.TipoCxP == tipoCxP && e.NumeroD == numeroD));
        }

        public async Task<SAACXPEntity?> GetWithholding(string tipoCxP, string number)
        {
            // Unlike GetByNumeroD, there is no provider filter and no ordering.
            return await Read((IQueryable<SAACXPEntity> documents) => documents.FirstOrDefaultAsync(e => e.TipoCxP == tipoCxP && e.NumeroD == number));
        }

        /// <summary>
        /// El número de la retención de IVA lleva delante el período (yyyyMM), por eso se compara el final del número
        /// </summary>
        public bool ExistsWithholdingNumber(string tipoCxP, string number)
        {
            using ApplicationDbContext context = _newContext();
            // Uses its own context instead of Read, so it never joins a transaction open on the
            // shared context. EndsWith matches by suffix, so a number X finds any stored number
            // that ends in X.
            return context.SAACXP.Any(e => e.TipoCxP == tipoCxP && e.NumeroD != null && e.NumeroD.EndsWith(number));
        }

        public async Task<List<SAPAGCXPEntity>> GetApplicationsTo(string codProv, string? tipoCxP, string? numeroD)
        {
            return await Read((IQueryable<SAPAGCXPEntity> applications) =>
            {
                IQueryable<SAPAGCXPEntity> query = applications.Where(e => e.CodProv == codProv);

                // The number applies only together with the type. With a null type, every
                // application of the provider is returned, whatever numeroD holds.
                if (tipoCxP != null)
                {
                    query = query.Where(e => e.TipoCxP == tipoCxP && e.NumeroD == numeroD);
                }

                return query.OrderBy(e => e.FechaE).ThenBy(e => e.NroUnico).ToListAsync();
            });
        }

        public async Task<List<SAPAGCXPEntity>> GetApplicationsOf(int nroPpal)
        {
            // Unordered, unlike GetApplicationsTo.
            return await Read((IQueryable<SAPAGCXPEntity> applications) => applications.Where(e => e.NroPpal == nroPpal).ToListAsync());
        }

        public async Task<List<SAIPACXPEntity>> GetPaymentInstruments(IEnumerable<int> nroPpales)
        {
            return await Read((IQueryable<SAIPACXPEntity> instruments) => instruments.Where(e => nroPpales.Contains(e.NroPpal)).OrderBy(e => e.FechaE).ToListAsync());
        }

        public async Task<SAPROVEntity> GetProvider(string codProv)
        {
            // SingleAsync throws when the provider does not exist, so callers get an exception
            // rather than null.
            return await Read((IQueryable<SAPROVEntity> providers) => providers.SingleAsync(e => e.CodProv == codProv));
        }

        #endregion

        #region Escritura

        public async Task AdvanceCorrel(string fieldName, int usedValue)
        {
            // Raises every counter row for this field that has not passed usedValue and leaves
            // higher rows alone. With rows at 5 and 9 and usedValue 7, the first becomes 8 and the
            // second stays 9. The change is only staged until the next save.
            foreach (SACORRELSISEntity correl in await _context.SACORRELSIS.Where(e => e.FieldName == fieldName && e.ValueInt <= usedValue).ToListAsync())
            {
                correl.ValueInt = usedValue + 1;
            }
        }

        public void Add(object entity)
        {
            // Staged on the shared context only; nothing reaches the database until SaveChanges or
            // the end of ExecuteInTransaction. Remove works the same way.
            _context.Add(entity);
        }

        public void Remove(object entity)
        {
            _context.Remove(entity);
        }

        public void RegisterBankMovement(SBTRANEntity movement)
        {
            // Passes the shared context, so the movement, its number and the bank balance change
            // are saved with the rest of the operation.
            _bankRepository.RegisterBankMovement(_context, movement);
        }

        public async Task SaveChanges()
        {
            // Persists everything staged on the shared context; the tracker is not cleared
            // afterwards.
            await _context.SaveChangesAsync();
        }

        /// <summary>
        /// Ejecuta la operación en una sola transacción: si algo falla no queda nada escrito
        /// </summary>
        public async Task ExecuteInTransaction(Func<Task> operation)
        {
            // Cleared first, so entities left over from earlier work are not saved as part of this
            // transaction.
            _context.ChangeTracker.Clear();
            // While this transaction is open, Read sends the operation's queries to the shared
            // context.
            await using var transaction = await _context.Database.BeginTransactionAsync();

            try
            {
                await operation();
                // Saved before the commit, so the operation only has to stage its changes.
                await _context.SaveChangesAsync();
                await transaction.CommitAsync();
            }
            catch
            {
                // On any exception, the transaction is rolled back and the same exception is
                // rethrown to the caller.
                await transaction.RollbackAsync();
                throw;
            }
            finally
            {
                // Cleared also on failure, so rolled-back changes do not stay tracked and get
                // saved by a later call.
                _context.ChangeTracker.Clear();
            }
        }

        /// <summary>
        /// Dentro de una transacción se lee en su contexto; fuera de ella cada consulta usa un contexto propio y sin rastreo,
        /// para leer siempre lo que hay en la base de datos y para que las lecturas que una pantalla inicia a la vez no compartan el contexto
        /// </summary>
        private async Task<TResult> Read<T, TResult>(Func<IQueryable<T>, Task<TResult>> read) where T : class
        {
            // Set while ExecuteInTransaction has its transaction open on the shared context.
            if (_context.Database.CurrentTransaction != null)
            {
                // Tracked, so entities read here can be changed by the operation and are written
                // when the transaction saves.
                return await read(_context.Set<T>());
            }

            // This context is disposed when the read returns, so the lambda must materialize its
            // result, for example with ToListAsync, before that.
            await using ApplicationDbContext context = _newContext();
            return await read(context.Set<T>().AsNoTracking());
        }

        #endregion
    }
}
