/*
 * Binding converter returning true only when the bound string is neither null nor empty;
 * ConvertBack always throws NotSupportedException.
 */
using System;
using Xamarin.Forms;
using FendaFen.Portable.Services;
using FendaFen.Portable.Auxiliares;
using FendaFen.Portable.Idiomas;

namespace FendaFen.Portable.Converters
{
	public class StringNotNullOrEmptyPropertyConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A non-string value makes the cast throw InvalidCastException.
            return !string.IsNullOrEmpty((string)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
