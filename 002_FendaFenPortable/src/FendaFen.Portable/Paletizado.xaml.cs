/*
 * Code-behind for a page that shows the operator's name and binds to a PaletizadoViewModel built
 * from the machine and three flags. It sets column visibility from those flags and from the view
 * model. Checkbox handlers pass select-all and per-item changes to the view model, and a text
 * handler turns decimal commas into dots.
 */
using FendaFen.Portable.Models;
using FendaFen.Portable.ViewModels.PaletizadoVM;
using Plugin.LocalNotifications;
using System;
using Telerik.XamarinForms.DataGrid;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Telerik.XamarinForms.Input;
using FendaFen.Portable.ViewModels;


namespace FendaFen.Portable
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Paletizado : ContentPage
    {
        public PaletizadoViewModel vm;
        private bool iniciarPreparacion;
        private bool empezarOperacion;
        public Paletizado(DatosMaquina maquina, bool asignarOperacion, bool iniciarPreparacion = false, bool empezarOperacion = false)
        {
            // This must run first, because it creates the named controls used below.
            InitializeComponent();
            NombreOperario.Text = GlobalObject.UserData.Nombre + " " + GlobalObject.UserData.Apellido1;
            this.iniciarPreparacion = iniciarPreparacion;
            this.empezarOperacion = empezarOperacion;
            // The flags are stored before configurarColumnas runs, since that method reads them
            // along with the view model.
            vm = new PaletizadoViewModel(maquina,asignarOperacion, iniciarPreparacion, empezarOperacion);
            BindingContext = vm;
            configurarColumnas();
        }
        public void configurarColumnas()
        {
            var visibilidad = vm.visibilidadColumnas();
            // Only the first entry of the view model's array is read here. The other two columns
            // depend only on the constructor flags.
            columna_nSerie.IsVisible = visibilidad[0];
            columna_porcentaje.IsVisible = iniciarPreparacion;
            columna_accion.IsVisible = !empezarOperacion;
            
        }
        void CheckBox_CheckedChanged(object sender = null, CheckedChangedEventArgs e = null)
        {
            bool isChecked = ((CheckBox)sender).IsChecked;
            vm.SeleccionarTodos(isChecked);
        }
        void CheckBoxIndividual_CheckedChanged(object sender = null, CheckedChangedEventArgs e = null)
        {
            bool isChecked = ((CheckBox)sender).IsChecked;
            vm.actualizarPorcentajes();
        }
        public void ValueChangeCheck(object sender, TextChangedEventArgs e)
        {
            if (sender == null)
                return;
            VisualElement entry = (sender as VisualElement);
            // This turns input such as "3,5" into "3.5". If the replacement throws, for example on
            // null Text, the field is cleared.
            try
            {
                ((RadEntry)entry).Text = ((RadEntry)entry).Text.Replace(',', '.');
            }
            catch (Exception ex)
            {
                ((RadEntry)entry).Text = "";
            }

        }
    }
}
