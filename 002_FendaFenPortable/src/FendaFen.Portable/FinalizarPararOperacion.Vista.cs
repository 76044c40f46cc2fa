/*
 * Builds the page's interface at run time by loading its XAML markup, binding each named control
 * to its field, and adding a Continue button to the button grid. CrearBotonContinuar reads
 * gridBotones, which only __InitComponentRuntime assigns, so the loading method must run first.
 */
using FendaFen.Portable.Idiomas;
using Telerik.XamarinForms.Input;
using Xamarin.Forms;

namespace FendaFen.Portable
{
    public partial class FinalizarPararOperacion : ContentPage
    {
        /// <summary>
        /// The control fields stay null until this runs, and each lookup relies on a matching
        /// x:Name in the markup.
        /// </summary>
        private void __InitComponentRuntime()
        {
            // This must come before the lookups, because FindByName can only find names once the
            // markup has built the element tree.
            Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(FinalizarPararOperacion));
            // Each explicit cast throws InvalidCastException if the named element has another type
            // in the markup, while a name that is not found leaves the field null.
            this.test_Menu_button = ((Telerik.XamarinForms.Input.RadButton)(this.FindByName("test_Menu_button")));
            this.lbl_tituloVentana = ((Xamarin.Forms.Label)(this.FindByName("lbl_tituloVentana")));
            this.main = ((Xamarin.Forms.ScrollView)(this.FindByName("main")));
            this.panel_conteo = ((Xamarin.Forms.Grid)(this.FindByName("panel_conteo")));
            this.ntry_PiezasTerminadas = ((Telerik.XamarinForms.Input.RadNumericInput)(this.FindByName("ntry_PiezasTerminadas")));
            this.ntry_PiezasAchatarradas = ((Telerik.XamarinForms.Input.RadNumericInput)(this.FindByName("ntry_PiezasAchatarradas")));
            this.ntry_PiezasApartadas = ((Telerik.XamarinForms.Input.RadNumericInput)(this.FindByName("ntry_PiezasApartadas")));
            this.lbl_PiezasContadorEstimado = ((Xamarin.Forms.Label)(this.FindByName("lbl_PiezasContadorEstimado")));
            this.lbl_PiezasConfirmadas = ((Xamarin.Forms.Label)(this.FindByName("lbl_PiezasConfirmadas")));
            this.lbl_PiezasAchatarradasTurno = ((Xamarin.Forms.Label)(this.FindByName("lbl_PiezasAchatarradasTurno")));
            this.lbl_PiezasAProducir = ((Xamarin.Forms.Label)(this.FindByName("lbl_PiezasAProducir")));
            this.lbl_PiezasRestantes = ((Xamarin.Forms.Label)(this.FindByName("lbl_PiezasRestantes")));
            this.lbl_PiezasAchatarradasTotal = ((Xamarin.Forms.Label)(this.FindByName("lbl_PiezasAchatarradasTotal")));
            this.panel_Proceso = ((Xamarin.Forms.Grid)(this.FindByName("panel_Proceso")));
            this.gridBotones = ((Xamarin.Forms.Grid)(this.FindByName("gridBotones")));
            this.PopUpCargaStack = ((Xamarin.Forms.StackLayout)(this.FindByName("PopUpCargaStack")));
            this.PopUpCarga = ((Xamarin.Forms.ActivityIndicator)(this.FindByName("PopUpCarga")));
        }

        /// <summary>
        /// Every call creates a new button, so calling this twice puts two buttons in the same grid
        /// cell.
        /// </summary>
        private async void CrearBotonContinuar()
        {
            //Creacion y personalizacion de los botones para la ventana de preguntas. 
            Telerik.XamarinForms.Input.RadButton test_Aceptar_button = new Telerik.XamarinForms.Input.RadButton();
            test_Aceptar_button.HorizontalContentAlignment = Xamarin.Forms.TextAlignment.Center;
            // The three-argument FromArgb sets alpha to 255, so the background is fully opaque.
            test_Aceptar_button.BackgroundColor = System.Drawing.Color.FromArgb(54, 168, 132);
            test_Aceptar_button.Clicked += ClickContinuar;
            test_Aceptar_button.Text = LangFile.Continuar;// Texto del botón.
            Grid.SetRow(test_Aceptar_button, 0);  // Establece la fila en la que aparecerá el botón.
            Grid.SetColumn(test_Aceptar_button, 2);  // Establece la columna en la que aparecerá el botón.
            // This throws NullReferenceException if gridBotones has not yet been assigned by
            // __InitComponentRuntime.
            this.gridBotones.Children.Add(test_Aceptar_button);
        }
    }
}
