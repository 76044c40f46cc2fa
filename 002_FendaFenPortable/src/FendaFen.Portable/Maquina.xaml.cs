/*
 * Code-behind for a Xamarin.Forms page; its constructor does nothing but build the layout declared
 * in the page's XAML.
 */
using FendaFen.Portable.Auxiliares;
using FendaFen.Portable.Idiomas;
using FendaFen.Portable.ViewModels.Maquinas;
using Telerik.XamarinForms.DataGrid;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FendaFen.Portable
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Maquina : ContentPage    {

        public Maquina()
        {
            // Code that uses named XAML elements must run after this call, since it is what
            // creates them.
            InitializeComponent();

            
        }


    }
}
