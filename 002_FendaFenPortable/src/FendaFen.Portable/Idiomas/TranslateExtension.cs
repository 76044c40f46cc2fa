using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FendaFen.Portable.Idiomas
{
    // {resx:Translate Clave} in XAML: the text of LangFile with that name, or the name itself when LangFile has none.
    [ContentProperty("Clave")]
    public class TranslateExtension : IMarkupExtension
    {
        public string Clave { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
            => new LangFileExtension { Clave = Clave }.ProvideValue(serviceProvider) ?? Clave;
    }
}
