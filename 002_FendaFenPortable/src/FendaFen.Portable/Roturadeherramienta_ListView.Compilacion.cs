using FendaFen.Portable.Auxiliares;
using FendaFen.Portable.Models;
using Telerik.XamarinForms.DataControls.ListView;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace FendaFen.Portable
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Roturadeherramienta_ListView : ContentPage
    {
    }
}
