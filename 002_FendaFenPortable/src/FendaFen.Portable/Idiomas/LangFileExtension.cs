/*
 * Turns a XAML key into a static LangFile value by reflection, trying a static property, public or
 * not, before a public static field.
 */
using System;
using System.Reflection;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FendaFen.Portable.Idiomas
{
    // {resx:LangFile Clave} in XAML: the text of LangFile with that name.
    [ContentProperty("Clave")]
    public class LangFileExtension : IMarkupExtension
    {
        public string Clave { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            var property = typeof(LangFile).GetProperty(Clave, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
            if (property != null) return property.GetValue(null);
            // Null when neither member exists; TranslateExtension then shows the key itself.
            return typeof(LangFile).GetField(Clave, BindingFlags.Public | BindingFlags.Static)?.GetValue(null);
        }
    }
}
