/*
 * A page collects start and end dates, three piece counts, a piece state and an operation state
 * for the selected order, binding to a view model built from the constructor arguments. On submit
 * it packs these into a request and broadcasts it through MessagingCenter, leaving any processing
 * to subscribers. When the page disappears it sends "dispose" and then "subscribe" messages.
 */
using FendaFen.Portable.Idiomas;
using FendaFen.Portable.Models.AsignarOFIndiferidaRequest;
using FendaFen.Portable.Models.AsignarOFModel;
using FendaFen.Portable.ViewModels.AsignarOFIndiferido;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FendaFen.Portable
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AsignarOFIndiferida : ContentPage
    {
        #region atributos
        AsignarOFIndiferidoViewModel vm;
        #endregion

        #region constructotr
        public AsignarOFIndiferida(OFsResponse OFSeleccionada, string idHistoricoProcesos, DatosMaquinaAsignarOF maquinaActual, string colada, string lote, string nSerie)
        {
            InitializeComponent();

            vm = new AsignarOFIndiferidoViewModel(OFSeleccionada, idHistoricoProcesos, maquinaActual, colada, lote, nSerie);
            this.BindingContext = vm;

            lbl_tituloVentana.Text += ": " + OFSeleccionada.nombrePieza;

            cargarLimitesCalendario();
            cargarEstadosPieza();
            cargarEstadoOperacion();
        }
        #endregion

        #region metodos

        /// <summary>
        /// Limits both pickers to the window from midnight yesterday to 23:59 today; for example,
        /// at 10:00 on day D, the minimum is D-1 00:00 and the maximum is D 23:59.
        /// </summary>
        private void cargarLimitesCalendario()
        {
            var ahora = DateTime.Now;
            ahora = ahora.Date;
            ahora = ahora.AddDays(1);
            var maximo = ahora.AddMinutes(-1);

            ahora = DateTime.Now;
            ahora = ahora.Date;
            var minimo = ahora.AddDays(-1);

            this.fechaFin.MinimumDate = minimo;
            this.fechaFin.MaximumDate = maximo;

            this.fechaInicio.MinimumDate = minimo;
            // Only the start picker is preset to now; the end picker keeps its own default.
            this.fechaInicio.Date = DateTime.Now;
            this.fechaInicio.MaximumDate = maximo;
        }

        private void cargarEstadosPieza()
        {
            // The order matters: indexes 0, 1 and 2 are matched in asingarOFIndiferida to the
            // finished, scrapped and set-aside counters.
            string[] estados = { LangFile.Terminada, LangFile.Achatarrada, LangFile.Apartada};

            this.estadoPieza.ItemsSource = estados;
            estadoPieza.SelectedIndex = 0;
        }

        private void cargarEstadoOperacion()
        {
            // Index 0 is read as finalizado = true, any other index as false.
            string[] estados = { LangFile.Finalizada, LangFile.Parada };

            this.estadoOperacion.ItemsSource = estados;
            estadoOperacion.SelectedIndex = 0;
        }

        void asingarOFIndiferida(object sender, EventArgs e)
        {
            if (this.fechaInicio.Date == null)
            {
                DisplayAlert(LangFile.Error,LangFile.seleccioneFechaIniFechaFin,LangFile.Aceptar);
            }
            else
            {
                var AsignarOFIndiferidaRequest = new AsignarOFIndiferidaRequest();
                AsignarOFIndiferidaRequest.fechaInicio = (DateTime)this.fechaInicio.Date;
                AsignarOFIndiferidaRequest.fechaFin = this.fechaFin.Date != null ?(DateTime)this.fechaFin.Date:DateTime.Now;
                // Casting the stepper values to int drops any fractional part.
                AsignarOFIndiferidaRequest.piezasTerminadas = (int)ntry_PiezasTerminadas.Value;
                AsignarOFIndiferidaRequest.piezasAchatarradas = (int)ntry_PiezasAchatarradas.Value;
                AsignarOFIndiferidaRequest.piezasApartadas = (int)ntry_PiezasApartadas.Value;
                AsignarOFIndiferidaRequest.finalizado = estadoOperacion.SelectedIndex == 0;
                var puestoManual = estadoPieza.SelectedIndex;
                // When vm.NoSeriado is false, the selected piece state adds one piece to its
                // counter; e.g. counts 3,0,0 with index 1 become 3,1,0. Only one branch can match,
                // since the index holds a single value.
                if (!vm.NoSeriado && puestoManual == 0 )
                {
                        AsignarOFIndiferidaRequest.piezasTerminadas++; 
                }if(!vm.NoSeriado && puestoManual == 1 )
                {
                        AsignarOFIndiferidaRequest.piezasAchatarradas++;
                }if(!vm.NoSeriado && puestoManual == 2 )
                {
                        AsignarOFIndiferidaRequest.piezasApartadas++;
                }
                // Subscribers listening for this page type and "asignarOFIndiferida" receive the
                // request; the page does not close itself here.
                MessagingCenter.Send<AsignarOFIndiferida, AsignarOFIndiferidaRequest>(this, "asignarOFIndiferida", AsignarOFIndiferidaRequest);
            }
        }

        public void Back(object sender, EventArgs args)
        {
            // Closes the modal without animation.
            Application.Current.MainPage.Navigation.PopModalAsync(false);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // "dispose" is sent before "subscribe" each time the page disappears.
            MessagingCenter.Send<AsignarOFIndiferida>(this, "dispose");
            MessagingCenter.Send<AsignarOFIndiferida>(this, "subscribe");
        }
        #endregion
    }
}
