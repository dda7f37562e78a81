/*
 * Multi-binding converter that yields true only when the first two bound values are both non-null
 * and equal by Equals; it cannot convert back.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Cuentas_por_pagar.Resources.Converters
{
    public class EqualityToBoolConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values.Length < 2)
                return false;

            // Null on either side gives false, so two nulls never count as equal.
            if (values[0] == null || values[1] == null)
                return false;

            return values[0].Equals(values[1]);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
