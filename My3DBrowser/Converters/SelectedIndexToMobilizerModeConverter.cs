using System;
using System.Globalization;
using System.Windows.Data;
using Common;

namespace My3DBrowser.Converters
{
    /// <summary>
    /// The mobilizer list of the view model holds one entry per MobilizerTypes value, in the
    /// enum's order, so the selected index is the value's position.
    /// </summary>
    public class SelectedIndexToMobilizerModeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (int)(MobilizerTypes)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (MobilizerTypes)(int)value;
        }
    }
}
