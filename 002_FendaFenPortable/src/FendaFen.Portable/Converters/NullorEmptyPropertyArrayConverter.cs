/*
 * Binding converter that yields true when the bound string is null or empty and false otherwise;
 * converting back is not supported and throws NotSupportedException.
 */
using System;
using Xamarin.Forms;
using FendaFen.Portable.Services;
using FendaFen.Portable.Auxiliares;
using FendaFen.Portable.Idiomas;
using FendaFen.Portable.Controls;

namespace FendaFen.Portable.Converters
{
	public class NullorEmptyPropertyArrayConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Null casts to string without error and gives true; a non-string value makes the cast
            // throw InvalidCastException.
            return ((string)value) == null || ((string)value) == String.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
