using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FendaFen.Portable.Extensions;
using FendaFen.Portable.Models.IncidenciasXaml;
using static FendaFen.Portable.Models.MaquinaModel.MaquinaModel;
using FendaFen.Portable.Herramientas;

namespace FendaFen.Portable
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Cambioplaca : ContentPage
    {
        public Cambioplaca(MaquinaData maquinaActual)
        {
            InitializeComponent();
            this.lbl_tituloVentana.Text = Idiomas.LangFile.CambioPlaca + " - " + maquinaActual.nombre;
        }
    }
}
