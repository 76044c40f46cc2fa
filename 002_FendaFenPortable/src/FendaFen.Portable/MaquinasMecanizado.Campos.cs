using System.Collections.Generic;
using Xamarin.Forms;

namespace FendaFen.Portable
{
    public partial class MaquinasMecanizado : ContentPage
    {
        // Color de cada tipo de proceso en los graficos de porcentaje.
        private Dictionary<int, Color> proceso2Color;
    }
}
