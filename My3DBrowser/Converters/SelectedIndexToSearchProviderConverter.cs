/*
 * Converts between a SearchProviderTypes value and a list index for a two-way binding, with Google
 * at index 0 and Bing at index 1.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Common;

namespace My3DBrowser.Converters
{
    public class SelectedIndexToSearchProviderConverter : IValueConverter
    {
        #region IValueConverter Members

        /// <summary>
        /// Google maps to 0 and Bing to 1. Any other provider also gives 0, so it shows as Google.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Unboxing to the enum means a null value throws here.
            var provider = (SearchProviderTypes)value;
            switch (provider)
            {
                case SearchProviderTypes.Google:
                    return 0;
                case SearchProviderTypes.Bing:
                    return 1;
                default:
                    return 0;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be a boxed int, or the cast throws.
            var index = (int)value;
            switch (index)
            {
                case 0:
                    return SearchProviderTypes.Google;
                case 1:
                    return SearchProviderTypes.Bing;
                // Any index other than 0 or 1, such as -1 or 2, is read as Google. An unknown
                // provider therefore comes back as Google after a round trip.
                default:
                    return SearchProviderTypes.Google;
            }
        }

        #endregion
    }
}
