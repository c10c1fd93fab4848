/*
 * Formats a byte count bound from the view as a size string, repeatedly dividing by 1024 up to GB
 * and using the current thread's culture; conversion back is not supported.
 */
using System;
using System.Threading;
using System.Windows.Data;

namespace GDrive.Explorer.Converters
{
    public class FileSizeConverter : ValueConverterBase, IValueConverter
    {
        public FileSizeConverter()
            : base()
        {
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string output = null;
            if (value != null)
            {
                output = value.ToString();
                // -1 means no known size, so the result is null instead of text.
                if (output.Equals("-1"))
                    output = null;

                double len;
                // A value that is non-numeric, zero or negative is returned as its own text, for
                // example "0" stays "0".
                if (double.TryParse(output, out len) && len > 0)
                {
                    string[] sizes = { " Bytes", " KB", " MB", " GB" };
                    int order = 0;                    
                    output = len.ToString("0", Thread.CurrentThread.CurrentCulture) + sizes[order++];

                    // Strictly greater than 1024, so 1024 shows as "1024 Bytes". For 1536 the
                    // first pass gives "1536 Bytes", then one division gives "1.50 KB". The order
                    // bound stops at GB, so 2048 GB shows as "2048.00 GB".
                    while (len > 1024 && order < sizes.Length)
                    {
                        len = len / 1024;
                        output = len.ToString("0.00", Thread.CurrentThread.CurrentCulture) + sizes[order++];
                    }
                }

               
            }

            return output;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
