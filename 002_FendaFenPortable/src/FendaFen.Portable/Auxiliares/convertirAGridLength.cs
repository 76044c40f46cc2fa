/*
 * Binding converter that sizes a grid row or column from a bool, string or int. True or non-blank
 * text gives one star; false, empty text or a single space gives zero.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace FendaFen.Portable.Auxiliares {
    public class convertirAGridLength : IValueConverter {
        //Recibimos 1 o 0, si es 1 ponemos el footer en Auto, y si es 0 en 0, para que quede invisible
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            
            if (value.GetType() == typeof(bool)) {
                return (bool)value == true ? new GridLength(1, GridUnitType.Star) : new GridLength(0);
            } else if (value.GetType() == typeof(string)) {
                if (String.IsNullOrEmpty((string)value) || (string)value == " ") {
                    return new GridLength(0);
                }
                return new GridLength(1, GridUnitType.Star);
            } else {
                // Any other value is unboxed as int. A positive number becomes that many stars,
                // and zero becomes an absolute zero size.
                int temp = (int)value;
                if (temp > 0) {
                    return new GridLength(temp, GridUnitType.Star);
                }
                return new GridLength(temp);
            }
            
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new NotImplementedException();
        }
    }
    
}
