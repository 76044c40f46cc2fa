/*
 * Page for one machine: the constructor loads the XAML layout, then titles it with localized text
 * and the machine's name.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static FendaFen.Portable.Models.MaquinaModel.MaquinaModel;

namespace FendaFen.Portable
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Cambioplaca : ContentPage
    {
        public Cambioplaca(MaquinaData maquinaActual)
        {
            // Must run first, since it creates lbl_tituloVentana, which would still be null on the
            // next line.
            InitializeComponent();
            this.lbl_tituloVentana.Text = Idiomas.LangFile.CambioPlaca + " - " + maquinaActual.nombre;
        }
    }
}
