using System;
using System.Globalization;
using System.Windows.Data;

namespace TutorialLogic.Converters
{
    /// <summary>
    /// Maps the bound value's name through ConverterParameter 'Key=Number;…' (e.g.
    /// 'None=0;Step1=300'); a value without a key is 0.
    /// </summary>
    public class ComparisonToMarginDoubleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var mapped = ComparisonVisibilityConverter.Lookup(value, parameter);
            return mapped == null ? 0d : double.Parse(mapped, CultureInfo.InvariantCulture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
