using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace TutorialLogic.Converters
{
    /// <summary>
    /// Maps the bound value's name through ConverterParameter 'Key=Value;Key=Value;…' (e.g.
    /// 'None=Collapsed;Step1=Visible'); a value without a key is Collapsed.
    /// </summary>
    public class ComparisonVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var mapped = Lookup(value, parameter);
            return mapped == null ? Visibility.Collapsed : (Visibility)Enum.Parse(typeof(Visibility), mapped, true);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        /// <summary>The text mapped to value.ToString() in the 'Key=Value;…' parameter, or null.</summary>
        internal static string Lookup(object value, object parameter)
        {
            var key = value == null ? "" : value.ToString();
            foreach (var pair in (parameter as string ?? "").Split(';'))
            {
                var parts = pair.Split('=');
                if (parts.Length == 2 && parts[0].Trim() == key)
                    return parts[1].Trim();
            }
            return null;
        }
    }
}
