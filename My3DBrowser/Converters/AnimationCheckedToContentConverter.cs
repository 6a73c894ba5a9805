/*
 * Turns a checked flag into the label for the toggle that controls the loading animation.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace My3DBrowser.Converters
{
    public class AnimationCheckedToContentConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be a boxed bool. A null or other type throws here.
            bool state = (bool) value;
            if (state)
            {
                return "disable loading animation";
            }
            else
            {
                return "enable loading animation";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Binding back is not supported, so only one-way bindings work.
            throw new NotSupportedException();
        }
    }
}
