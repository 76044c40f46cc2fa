/*
 * Backs a XAML page whose entry fields and combo boxes edit rows of a quality history grid. The
 * constructor stores the caller's parameters and uses the passed view model as binding context, so
 * the page shares that view model's data with whoever opened it. The input handlers check nothing
 * themselves. Each one builds a small GridTerceroHistoricoModel holding the row's
 * idOFs_Operaciones_Valor and publishes it through MessagingCenter under a message name, so the
 * work is done by subscribers to that name.
 */
using System;
using FendaFen.Portable.Models.HistoricoCalidad;
using FendaFen.Portable.ViewModels;
using FendaFen.Portable.ViewModels.HistoricoCalidad;
using Telerik.XamarinForms.Input;
using Telerik.XamarinForms.Primitives;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FendaFen.Portable
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CalidadHistorico_cotas : ContentPage
    {
        historicoCalidadViewModel vm;
        int idOfs_Operacion;
        string idsValores;
        int frecuencia;
        string observacionResponsable;
        bool noValidada;

        public CalidadHistorico_cotas(int idOfs_Operacion1, string idsValores1, int frecuencia1, historicoCalidadViewModel vm1, string observacionResponsable1, bool noValidada1)
		{
			InitializeComponent ();
            vm = vm1;
            idOfs_Operacion = idOfs_Operacion1;
            idsValores = idsValores1;
            frecuencia = frecuencia1;
            observacionResponsable = observacionResponsable1;
            noValidada = noValidada1;
            // The page binds to the caller's view model instance instead of creating its own, so
            // changes made here are visible to the caller.
            this.BindingContext = vm;
        }

        protected override void OnAppearing()
        {
            // Both editing buttons stay disabled for an already validated record; this is
            // reapplied each time the page appears.
            botonValidar.IsEnabled = noValidada;
            botonGuardar.IsEnabled = noValidada;
        }
        protected override void OnDisappearing()
        {
            // Closes the loading popup if it is still open, so it does not stay visible after the
            // page is left.
            if (PopUpCarga != null)
            {
                if (PopUpCarga.IsOpen)
                {
                    PopUpCarga.IsOpen = false;
                }
            }
        }

        public void ValueChangeCheck(object sender, TextChangedEventArgs e)
        {
            if (sender == null) { return; }
            RadEntry entry = sender as RadEntry;
            try
            {

                // Replaces a comma decimal separator with a point, e.g. "12,5" becomes "12.5". If
                // Text is null, Replace throws and the field is reset to an empty string.
                entry.Text = entry.Text.Replace(',', '.');
            }
            catch (Exception)
            {
                entry.Text = "";
            }
        }

        public void ValueCompleteCheck(object sender, EventArgs e)
        {
            if (sender == null) { return; }
            RadEntry entry = sender as RadEntry;
            GridTerceroHistoricoModel valorModel = new GridTerceroHistoricoModel();
            // Only the row id is sent, so subscribers must find the full row themselves.
            valorModel.idOFs_Operaciones_Valor = ((GridTerceroHistoricoModel)entry.BindingContext).idOFs_Operaciones_Valor;
            
            MessagingCenter.Send<CalidadHistorico_cotas, GridTerceroHistoricoModel>(this, "checkValueComplete", valorModel);

        }

        public void FocusOutCheck(object sender, FocusEventArgs e)
        {
            if (sender == null) { return; }
            RadEntry entry = sender as RadEntry;
            GridTerceroHistoricoModel valorModel = new GridTerceroHistoricoModel();
            valorModel.idOFs_Operaciones_Valor = ((GridTerceroHistoricoModel)entry.BindingContext).idOFs_Operaciones_Valor;
            // Same payload as the completion handler under a different message name, so
            // subscribers can tell a lost focus from a completed entry.
            MessagingCenter.Send<CalidadHistorico_cotas, GridTerceroHistoricoModel>(this, "checkFocusOut", valorModel);


        }

        async void handle_dropdown_utillaje(RadComboBox sender, ComboBoxSelectionChangedEventArgs e)
        {
            // A cleared selection sends no message.
            if (sender.SelectedItem != null)
            {
                GridTerceroHistoricoModel valorModel = new GridTerceroHistoricoModel();
                // Carries the selected position in the combo's list, not an id taken from the
                // selected item.
                valorModel.idUtillajeNSerie = sender.SelectedIndex;
                valorModel.idOFs_Operaciones_Valor = ((GridTerceroHistoricoModel)sender.BindingContext).idOFs_Operaciones_Valor;
                MessagingCenter.Send<CalidadHistorico_cotas, GridTerceroHistoricoModel>(this, "cambioCombo", valorModel);
            }

        }
    }
}
