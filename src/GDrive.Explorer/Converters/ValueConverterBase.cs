using System;
using System.Windows.Markup;

namespace GDrive.Explorer.Converters
{
    /// <summary>
    /// Lets XAML use a converter inline, as {conv:FileSizeConverter}
    /// </summary>
    public abstract class ValueConverterBase : MarkupExtension
    {
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
