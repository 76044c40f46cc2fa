/*
 * Formats a bound double through the platform service for display and parses edited text back into
 * a double. Null, empty or unparseable text becomes 0.
 */
using System;
using Xamarin.Forms;
using FendaFen.Portable.Services;
using FendaFen.Portable.Auxiliares;
using FendaFen.Portable.Idiomas;

namespace FendaFen.Portable.Converters
{
    public class StringToDoubleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is double)
            {
                var doubleValue = (double)value;

                // The formatting implementation is looked up from DependencyService on each
                // conversion.
                var native = DependencyService.Get<FendaFen.Portable.Services.INativeServices>();
                return native.FormatDouble(doubleValue);
            }
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is string)
            {
                var stringValue = (string)value;
                var doubleValue = 0.0;
                if (!string.IsNullOrEmpty(stringValue))
                {
                    // The parse result is ignored, so bad input leaves 0. The current culture
                    // decides the decimal separator.
                    double.TryParse(stringValue, out doubleValue);
                }
                return doubleValue;
            }
            return value;
        }
    }
}
