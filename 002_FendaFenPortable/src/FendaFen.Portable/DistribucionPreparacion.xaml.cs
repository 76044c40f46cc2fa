/*
 * Xamarin.Forms page that builds a DistribucionPreparacionViewModel from its constructor arguments
 * and decides which grid columns are visible. Columns are set once in the constructor, then again
 * whenever the view model sends "configurarColumnas" while the page is shown. OnAppearing
 * subscribes to that message and OnDisappearing unsubscribes and broadcasts "dispose".
 */
using FendaFen.Portable.Models;
using FendaFen.Portable.Models.DistribucionTiempos;
using FendaFen.Portable.ViewModels.DistribucionTiempos;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FendaFen.Portable
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DistribucionPreparacion : ContentPage
    {
        public DistribucionPreparacionViewModel vm;
        /// <summary>
        /// Kept so configurarColumnas can choose between the percentage and action columns and the
        /// three quantity columns.
        /// </summary>
        bool terminar;

        public DistribucionPreparacion(DatosMaquina maquina, bool terminar = false, bool esPaletizado = false, bool asignarOperacion = false)
        {
            InitializeComponent();
            vm = new DistribucionPreparacionViewModel(maquina, terminar, esPaletizado, asignarOperacion);
            BindingContext = vm;

            gridAsignacionMultiple.Commands.Add(new DistribucionTiemposGrid());
            this.terminar = terminar;
            NombreOperario.Text = GlobalObject.UserData.Nombre + " " + GlobalObject.UserData.Apellido1;

            configurarColumnas();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            MessagingCenter.Subscribe<DistribucionPreparacionViewModel>(this, "configurarColumnas", (sender) =>
            {
                configurarColumnas();
            }); ;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Pairs with the subscription in OnAppearing, so repeated appearances don't add
            // duplicate handlers.
            MessagingCenter.Unsubscribe<DistribucionPreparacionViewModel>(this, "configurarColumnas");
            MessagingCenter.Send(this, "dispose");
        }

        #region Métodos
        public void configurarColumnas()
        {
            // Indexes 0 to 2 are read, so the array needs at least three flags.
            bool[] visibilidad = vm.visibilidadColumnas();

            columna_nSerie.IsVisible = visibilidad[0];
            columna_colada.IsVisible = visibilidad[1];
            columna_lote.IsVisible = visibilidad[2];
            // If terminar is true, these two columns hide and the three quantity columns show; if
            // false, the reverse.
            columna_porcentaje.IsVisible = !terminar;
            columna_accion.IsVisible = !terminar;
            columna_cantidadTerminada.IsVisible = terminar;
            columna_cantidadAchatarrada.IsVisible = terminar;
            columna_cantidadApartada.IsVisible = terminar;
        }

        public void ValueChangeCheck(object sender, TextChangedEventArgs e)
        {

        }

        #endregion
    }
}
