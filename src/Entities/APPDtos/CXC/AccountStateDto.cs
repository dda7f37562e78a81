/*
 * Account-statement row that keeps MontoBs and SaldoBs with a Factor; Monto and Saldo are computed
 * on read, divided by Factor when MostrarEnDolares is on (the default) and Factor is nonzero.
 * Example: MontoBs 3650 with Factor 36.5 gives 100, while Factor 0 gives 3650.
 */
using System.ComponentModel;

namespace Entities.APPDtos.CXC
{
    public class AccountStateDto : INotifyPropertyChanged
    {
        private bool _mostrarEnDolares = true;

        public int NroUnico { get; set; }
        public string TipoDoc { get; set; } = default!;
        public string? Numero { get; set; }
        public string? Documento { get; set; }
        public DateTime FechaE { get; set; }
        public bool EsDetalle { get; set; }
        public decimal Factor { get; set; }
        public decimal MontoBs { get; set; }
        public decimal SaldoBs { get; set; }

        public decimal Monto => MostrarEnDolares && Factor != 0 ? MontoBs / Factor : MontoBs;
        public decimal Saldo => MostrarEnDolares && Factor != 0 ? SaldoBs / Factor : SaldoBs;

        /// <summary>
        /// Also notifies Monto and Saldo, since they derive from this flag; changing Factor or the
        /// Bs amounts raises nothing.
        /// </summary>
        public bool MostrarEnDolares
        {
            get => _mostrarEnDolares;
            set
            {
                _mostrarEnDolares = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MostrarEnDolares)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Monto)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Saldo)));
            }
        }

        public event PropertyChangedEventHandler? PropertyChanged;
    }
}
