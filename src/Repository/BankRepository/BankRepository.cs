using Entities.SAINTEntities;
using Repository.DBContextFolder;

namespace Repository.BankRepository
{
    public class BankRepository : IBankRepository
    {
        /// <summary>
        /// Registra el movimiento en el contexto (y la transacción) de quien lo llama y descuenta su monto del saldo de la cuenta
        /// </summary>
        public void RegisterBankMovement(ApplicationDbContext context, SBTRANEntity movement)
        {
            SBBANCEntity bank = context.SBBANC.Single(e => e.CodBanc == movement.CodBanc);
            movement.NOpe = (context.SBTRAN.Where(e => e.CodBanc == movement.CodBanc).Max(e => (int?)e.NOpe) ?? 0) + 1;
            bank.SaldoAct -= movement.Monto;
            context.SBTRAN.Add(movement);
        }
    }
}
