/*
 * Value converter for bindings that reports whether a percentage is above 100. It only converts
 * one way.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace FendaFen.Portable.Auxiliares
{
    // true si el valor (un porcentaje, con o sin %) pasa de 100.
    public class superiorCien : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double porcentaje;
            // Trailing % signs are removed before invariant parsing, so "120%" gives true, while
            // "100", null or unparsable text gives false.
            return value != null && double.TryParse(value.ToString().TrimEnd('%'), NumberStyles.Any, CultureInfo.InvariantCulture, out porcentaje) && porcentaje > 100;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
