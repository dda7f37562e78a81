/*
 * Turns a boxed short into a boolean that is true for any nonzero code; any other type, including
 * a boxed int or null, yields false, and converting back returns null.
 */
using System.Windows.Data;

namespace Cuentas_por_pagar.Resources.Converters
{
    public class IntToBooleanConverter : IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is short code)
            {
                return code != 0;
            }

            return false;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
