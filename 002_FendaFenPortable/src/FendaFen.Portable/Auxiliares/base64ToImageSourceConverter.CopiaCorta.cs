/*
 * Binding converter that turns a base64 string into an ImageSource. Decoding runs each time the
 * stream factory is called, when the image loads. ConvertBack is not supported.
 */
using System;
using System.Globalization;
using System.IO;
using Xamarin.Forms;

namespace FendaFen.Portable.Auxiliares {
    // Converter of ImageSource from base64String
    public class base64ToImageSourceConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            var base64 = (string)value;
            return ImageSource.FromStream(() => new MemoryStream(System.Convert.FromBase64String(base64)));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new NotImplementedException();
        }
    }
}
