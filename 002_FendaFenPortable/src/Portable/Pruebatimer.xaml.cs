using System.Runtime.CompilerServices;
using Telerik.XamarinForms.Primitives;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FendaFen.Portable
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class pruebaTimer : ContentPage
    {
        public pruebaTimer()
        {
            InitializeComponent();
        }
    }
}
