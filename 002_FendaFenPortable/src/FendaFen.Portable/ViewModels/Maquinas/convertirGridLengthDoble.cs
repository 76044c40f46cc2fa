using System;
using System.Globalization;
using Xamarin.Forms;

namespace FendaFen.Portable.ViewModels.Maquinas
{
    // Un numero (double) como alto o ancho proporcional de fila o columna; 0 o menos la oculta.
    public class convertirGridLengthDoble : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Strings parse with a dot decimal whatever the device culture; a null value converts
            // to 0.
            double valor = System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
            // NaN fails the comparison, so it hides the row or column just like zero.
            return valor > 0 ? new GridLength(valor, GridUnitType.Star) : new GridLength(0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
