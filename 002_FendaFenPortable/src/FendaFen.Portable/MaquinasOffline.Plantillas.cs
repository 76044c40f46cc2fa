using Xamarin.Forms;

namespace FendaFen.Portable
{
    public partial class MaquinasOffline : ContentPage
    {
        // Fila de la lista de parametros de la maquina.
        private sealed partial class PlantillaParametro
        {
            internal object[] parentValues;
            /// <summary>
            /// Page whose resources and activarGuardar the row uses.
            /// </summary>
            internal MaquinasOffline root;
        }
    }
}
