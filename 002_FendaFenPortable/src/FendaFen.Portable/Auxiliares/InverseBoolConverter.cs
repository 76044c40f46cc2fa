/*
 * Negates a boolean binding value, so a view can be enabled or shown while a flag is false. Any
 * non-boolean value, including null, is returned unchanged. ConvertBack returns the value as
 * given, without negating it.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace FendaFen.Portable.Auxiliares
{
    public class InverseBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool)
            {
                return !(((bool)value));
            }
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
