/*
 * Lets a boolean binding such as a check box show whether a flags enum value contains the flag
 * passed as the converter parameter.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace ZentralAudiometer
{
    public class EnumFlagToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Enum e = (Enum)value;
            return e.HasFlag((Enum)parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Unchecking returns DoNothing, so the source keeps its flag.
            if (value.Equals(true))
                return parameter;
            else
                return Binding.DoNothing;
        }
    }
}
