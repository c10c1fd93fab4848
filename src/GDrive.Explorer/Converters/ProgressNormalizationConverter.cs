/*
 * Converts an integer percentage to a 0 to 1 fraction for binding.
 */
using System;
using System.Windows.Data;

namespace GDrive.Explorer.Converters
{
    [ValueConversion(typeof(int), typeof(double))]
    public class ProgressNormalizationConverter : ValueConverterBase, IValueConverter
    {
        public ProgressNormalizationConverter()
            : base()
        {
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
                return value;

            // Parses the value's string form and divides by 100, so 45 becomes 0.45 and 150
            // becomes 1.5; no clamping is applied.
            return double.Parse(value.ToString()) / 100;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Passes values back unchanged, so no conversion from fraction back to percentage
            // happens.
            return value;
        }
    }
}
