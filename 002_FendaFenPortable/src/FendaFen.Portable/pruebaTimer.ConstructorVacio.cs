/*
 * Supplies the pruebaTimer page's parameterless constructor, which only builds its XAML-defined
 * layout.
 */
using System.Runtime.CompilerServices;
using Telerik.XamarinForms.Primitives;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FendaFen.Portable
{
    public partial class pruebaTimer : ContentPage
    {
        public pruebaTimer()
        {
            // Loads the XAML layout; named controls stay null until this runs.
            InitializeComponent();
        }
    }
}
