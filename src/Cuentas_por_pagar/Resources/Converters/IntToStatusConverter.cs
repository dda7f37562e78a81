/*
 * Maps a boxed short status code from 0 to 3 to a fixed Spanish display label; any other value,
 * including non-short values, gets the "No reconocido" label, and converting back is not
 * supported.
 */
using System.Windows.Data;

namespace Cuentas_por_pagar.Resources.Converters
{
    public class IntToStatusConverter : IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only a boxed short matches here, so a boxed int such as 1 falls through to the
            // fallback label.
            if (value is short statusPackingSlip)
            {
                if (statusPackingSlip == 0)
                {
                    return "Sin Despachar";
                }
                else if (statusPackingSlip == 1)
                {
                    return "Despacho Parcial";
                }
                else if (statusPackingSlip == 2)
                {
                    return "Completado";
                }
                else if (statusPackingSlip == 3)
                {
                    return "Fact. Devuelta";
                }
            }

            // Reached for codes outside 0 to 3, such as 4 or -1, and for null.
            return "No reconocido";
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotSupportedException();
        }
    }
}
