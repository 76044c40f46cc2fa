using System;
using System.Globalization;
using Xamarin.Forms;

namespace FendaFen.Portable.Auxiliares
{
    // La fecha un minuto después (la fecha fin de un tramo no puede ser la de su inicio).
    public class AddMinuteConverter : IValueConverter
    {
        /// <summary>
        /// A DateTime moves forward one minute, so 10:59 becomes 11:00. Any other value, null
        /// included, passes through unchanged.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is DateTime fecha)
            {
                return fecha.AddMinutes(1);
            }
            return value;
        }

        /// <summary>
        /// The minute is not taken back off here.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
