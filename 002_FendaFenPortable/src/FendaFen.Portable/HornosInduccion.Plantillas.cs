/*
 * Gives the parameter template a reference to its owning page.
 */
namespace FendaFen.Portable
{
    public partial class HornosInduccion : global::Xamarin.Forms.ContentPage
    {
        private sealed partial class PlantillaParametro {
            internal HornosInduccion root;
        }
    }
}
