/*
 * Shows a double as text through a platform service and parses edited text back into a double,
 * falling back to 0. A nested converter passes values through unchanged on display and maps picker
 * integers to other integers on the way back.
 */
using System;
using Xamarin.Forms;
using FendaFen.Portable.Services;
using FendaFen.Portable.Auxiliares;
using FendaFen.Portable.Idiomas;
using FendaFen.Portable.Controls;

namespace FendaFen.Portable.Converters
{
	public class StepToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is double)
            {
                var doubleValue = (double)value;

                // The platform's registered INativeServices is resolved on every call, and the
                // number formatting is left entirely to it.
                var native = DependencyService.Get<FendaFen.Portable.Services.INativeServices>();
                return native.FormatDouble(doubleValue);
            }
            // Non-double values, null included, are returned untouched.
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
                    // The TryParse result is ignored, so unparseable text such as "abc" yields 0.
                    // Parsing uses the thread's current culture, not the culture argument.
                    double.TryParse(stringValue, out doubleValue);
                }
                return doubleValue;
            }
            return value;
        }

        public class FormatActionCantidadesPickerConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                LINEASCANTIDAD ahxPickValues_Estado = (LINEASCANTIDAD)value;
                return value;
            }

            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                int stringValue = 0;
                int intValue = 0;

                // Throws InvalidCastException unless the value is a boxed int.
                stringValue = (int)value;
                
                // Example mappings: 1 becomes 3 and 3 becomes 4, while 2 and any other number
                // become 0.
                if (stringValue == 1)
                {
                    intValue = 3;
                }
                else if (stringValue == 2)
                {
                    intValue = 0;
                }                
                else if (stringValue == 3)
                {
                    intValue = 4;
                }
                else
                {
                    intValue = 0;
                }

                return intValue;         
            }
            
        }
    }
}
