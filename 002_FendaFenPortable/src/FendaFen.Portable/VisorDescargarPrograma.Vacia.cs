using FendaFen.Portable.Idiomas;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FendaFen.Portable
{
    public partial class VisorDescargarPrograma : ContentPage
    {
    }
}
