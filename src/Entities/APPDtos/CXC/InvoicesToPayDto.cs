/*
 * Represents one invoice offered for payment, bindable through INotifyPropertyChanged. Its amounts
 * are kept in Bs. Getters pass them through Show, which divides by Factor while MostrarEnDivisas
 * is on, and setters pass input through ToBs, so the stored values never change when the display
 * mode flips. Setting the paid amount or a withholding re-raises SaldoPendiente. Two events report
 * a changed ISLR withholding and a rejected IVA withholding to the owner.
 */
using System.ComponentModel;

namespace Entities.APPDtos.CXC
{
    public class InvoicesToPayDto : INotifyPropertyChanged
    {
        /// <summary>
        /// True by default, so a freshly built invoice already shows amounts divided by Factor.
        /// </summary>
        private bool _mostrarEnDivisas = true;
        private decimal _monto;
        private decimal _saldo;
        private decimal _montoAbonado;
        private decimal _retenciones;
        private decimal _retencionIVA;

        public int NroUnico { get; set; }
        public string TipoDoc { get; set; } = default!;
        public string NumeroD { get; set; } = default!;
        public DateTime FechaE { get; set; }
        public DateTime FechaV { get; set; }
        public decimal Factor { get; set; }
        public decimal TExento { get; set; }
        public decimal BaseImpo { get; set; }
        public decimal MtoTax { get; set; }
        public decimal RetenIVA { get; set; }
        public decimal BaseImpoServicios { get; set; }
        public ICollection<OperationWithholdingsDto>? Withholdings { get; set; }

        public bool MostrarEnDivisas
        {
            get => _mostrarEnDivisas;
            set
            {
                _mostrarEnDivisas = value;
                OnPropertyChanged(nameof(MostrarEnDivisas));
                // Every amount getter depends on the mode, so each one is re-announced for
                // bindings to re-read.
                OnPropertyChanged(nameof(Monto));
                OnPropertyChanged(nameof(Saldo));
                OnPropertyChanged(nameof(MontoAbonado));
                OnPropertyChanged(nameof(Retenciones));
                OnPropertyChanged(nameof(RetencionIVA));
                OnPropertyChanged(nameof(SaldoPendiente));
            }
        }

        /// <summary>
        /// Init values are stored exactly as given, without ToBs. An initializer with Saldo = 1160
        /// and Factor = 10 therefore shows 116.
        /// </summary>
        public decimal Monto { get => Show(_monto); init => _monto = value; }
        public decimal Saldo { get => Show(_saldo); init => _saldo = value; }

        public decimal MontoAbonado
        {
            get => Show(_montoAbonado);
            set
            {
                // The payment is capped at the balance less both withholdings, all in Bs. With a
                // balance of 1160 and 120 of IVA withheld, 2000 becomes 1040. The cap reads
                // _saldo, so in an initializer Saldo must come before MontoAbonado.
                _montoAbonado = Math.Min(ToBs(value), _saldo - _retenciones - _retencionIVA);
                OnPropertyChanged(nameof(MontoAbonado));
                OnPropertyChanged(nameof(SaldoPendiente));
            }
        }

        public decimal Retenciones
        {
            get => Show(_retenciones);
            set
            {
                decimal previous = _retenciones;
                _retenciones = ToBs(value);
                OnPropertyChanged(nameof(Retenciones));
                OnPropertyChanged(nameof(SaldoPendiente));

                // Raised only on a real change to a nonzero value, so clearing the withholding to
                // 0 stays silent.
                if (_retenciones != previous && _retenciones != 0)
                {
                    WithholdingTaxAmountChanged?.Invoke(NroUnico);
                }
            }
        }

        public decimal RetencionIVA
        {
            get => Show(_retencionIVA);
            set
            {
                // MtoTax is kept raw, so it is compared against the converted input. With factor
                // 10 in currency mode, 16.1 becomes 161 and is refused against a tax of 160.
                if (ToBs(value) > MtoTax)
                {
                    OnIVAWithholdingAmountIsInvalid?.Invoke($"La retención de IVA no puede ser mayor al impuesto del documento ({MtoTax:N2} Bs.).");
                }
                else
                {
                    _retencionIVA = ToBs(value);
                }
                // Raised even after a refusal, so the bound field re-reads and shows the kept
                // value instead of the rejected input.
                OnPropertyChanged(nameof(RetencionIVA));
                OnPropertyChanged(nameof(SaldoPendiente));
            }
        }

        /// <summary>
        /// Built from the displayed getters, so it is in the same unit as the other amounts on
        /// screen.
        /// </summary>
        public decimal SaldoPendiente => Saldo - MontoAbonado - Retenciones - RetencionIVA;

        public event Action<int>? WithholdingTaxAmountChanged;
        public event Action<string>? OnIVAWithholdingAmountIsInvalid;
        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// A zero Factor shows the raw amount in both modes.
        /// </summary>
        public decimal Show(decimal amount) => MostrarEnDivisas && Factor != 0 ? amount / Factor : amount;

        /// <summary>
        /// The inverse of Show; a zero Factor stores input unchanged.
        /// </summary>
        public decimal ToBs(decimal amount) => MostrarEnDivisas && Factor != 0 ? amount * Factor : amount;

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
