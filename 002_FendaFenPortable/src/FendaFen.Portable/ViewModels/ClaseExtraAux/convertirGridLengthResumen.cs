/*
 * Maps a bound bool to a grid row or column size for layout bindings; converting back always
 * throws.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
namespace FendaFen.Portable.ViewModels
{
    public class convertirGridLengthResumen : IValueConverter
    {
        public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            // True collapses the row or column to zero size, while false gives it four
            // star-weighted shares of the space. A null or non-bool value throws on the cast.
            return ((bool)value) ? new GridLength(0) : new GridLength(4, GridUnitType.Star);
        }

        public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
