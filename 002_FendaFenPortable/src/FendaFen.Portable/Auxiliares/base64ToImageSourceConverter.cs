/*
 * Turns a base64 string into an image source for a binding. A null or empty string yields the file
 * name "img.png". Any other string is decoded lazily, inside the stream factory, and a decoding
 * failure is logged to a text file, mailed as an attachment, and turned into a null stream.
 */
using System;
using System.Globalization;
using System.IO;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace FendaFen.Portable.Auxiliares
{
    public class base64ToImageSourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value is cast to string, so a non-string value throws here rather than falling
            // back.
            if (string.IsNullOrEmpty((string)value))
            {
                return "img.png";
            }
            // Decoding runs inside the factory, each time the image asks for its stream, so a bad
            // string does not fail Convert itself.
            return ImageSource.FromStream(
                () =>
                {
                    try
                    {
                        byte[] bytesArray = System.Convert.FromBase64String((string)value);
                        return new MemoryStream(bytesArray);
                    }
                    catch (Exception exc)
                    {
                        String nombreFichero = "base64ToImageSourceConverter.txt";
                        // The file name written here is the same one attached to the mail below.
                        // The log text combines the converter's ToString with the exception
                        // details.
                        MediaManager.EscribirTextoEnFichero(nombreFichero, ToString() + " Func " + exc.ToString(), true);
                        // The returned task is stored but not awaited, so the factory returns
                        // without waiting for the mail to send.
                        var xx= MediaManager.LastActivitypublic.SendEmailWithFileAttachedAsync("some body", new string[] { MediaManager.EmailAppSettingsxamarin }, "some subject", nombreFichero);
                    }
                    return null;
                });
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
