/*
 * Turns a bound boolean into a font weight: true gives Bold and false gives Normal. A non-boolean
 * value fails the cast, and converting back leaves the source unchanged.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace RFASTSetupWizard.Utilities
{
    public class BooleanToFontWeightsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return (bool)value ? FontWeights.Bold : FontWeights.Normal;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
