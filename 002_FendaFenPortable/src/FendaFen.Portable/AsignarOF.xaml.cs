/*
 * Code-behind for a modal page where the logged-in operator assigns an order to a machine. The
 * constructor stores the mode flags, builds a Planificado_AsignarOF_ViewModel from every argument,
 * makes it the binding context, and sizes the colada/lote popup to a share of the main page. Most
 * UI events do no work here: they post a MessagingCenter message with this page as sender, so the
 * behaviour lives in whatever subscribes to those message names. OnAppearing forwards to the view
 * model, and OnDisappearing sends "dispose" and hides the popups.
 */
using FendaFen.Portable.Idiomas;
using FendaFen.Portable.Models;
using FendaFen.Portable.Models.AsignarOFModel;
using FendaFen.Portable.Models.PerdidasModel;
using Xamarin.Essentials;
using System;
using System.Linq;
using System.Collections.ObjectModel;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FendaFen.Portable.Models.MaquinaModel;
using FendaFen.Portable.ViewModels.Planificado;
using ZXing.Net.Mobile.Forms;
using ZXing.QrCode.Internal;

namespace FendaFen.Portable
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AsignarOF : ContentPage
    {
        #region Variables
        /// <summary>
        /// Machine data from the constructor; the same object is also handed to the view model.
        /// </summary>
        DatosMaquinaAsignarOF maquinaActual;

        Planificado_AsignarOF_ViewModel vm;

        /// <summary>
        /// The mode flags are set once in the constructor and passed on to the view model, so they
        /// are fixed for the life of the page.
        /// </summary>
        private readonly bool multijustificacion;
        private readonly bool justificarPerdida;

        private readonly bool distribucionPreparacion;
        private readonly bool paletizado;

        #endregion

        public AsignarOF(DatosMaquinaAsignarOF datosMaq, ObservableCollection<ItemAsignOperacionesNew> listado = null, string estado = "", bool indiferido = false, MaquinaModel.MaquinaData maq = null, bool multijustificacion = false, bool justificarPerdida = false, AsignarOfABonosClass perdida = null, bool distribucionPreparacion = false, bool paletizado = false)
        {
            InitializeComponent();

            NombreOperario.Text = GlobalObject.UserData.Nombre + " " + GlobalObject.UserData.Apellido1;

            this.multijustificacion = multijustificacion;
            this.justificarPerdida = justificarPerdida;
            this.distribucionPreparacion = distribucionPreparacion;
            this.paletizado = paletizado;

            maquinaActual = datosMaq;
            // The arguments are positional, so their order must match the view model constructor's
            // parameters.
            vm = new Planificado_AsignarOF_ViewModel(datosMaq, listado, estado, indiferido, maq, this.multijustificacion, this.justificarPerdida, perdida, this.distribucionPreparacion, this.paletizado);
            BindingContext = vm;

            // This truncates to a whole number whatever the culture's decimal separator is. For
            // example, a height of 533.7 gives 480.33, printed as "480,33" or "480.33", normalized
            // to "480.33", and split to 480.
            int height = int.Parse((Application.Current.MainPage.Height * 0.90).ToString().Replace(',', '.').Split('.')[0], CultureInfo.InvariantCulture);
            int width = int.Parse((Application.Current.MainPage.Width * 0.85).ToString().Replace(',', '.').Split('.')[0], CultureInfo.InvariantCulture);

            // The title is the localized prefix plus the machine name; a null datosMaq throws
            // here.
            lbl_tituloVentana.Text = LangFile.Asignarof_titulo + " - " + datosMaq.nombre;

            // The popup and its inner grid get the same size, so the grid fills the popup.
            popUpColadaLoteCAF.HeightRequest = height;
            popUpColadaLoteCAF.WidthRequest = width;

            PopUpColadaLoteCAF_Grid.HeightRequest = height;
            PopUpColadaLoteCAF_Grid.WidthRequest = width;

            // This forces a full, blocking garbage collection on the UI thread each time the page
            // is built.
            GC.Collect();
        }

        /// <summary>
        /// Abre la asignación de OF desde el paletizado
        /// </summary>
        public AsignarOF(DatosMaquinaAsignarOF datosMaq, string idOFPlanificada, string desdePlanificado, bool estAsigarOF, object datosPaletizado, bool asignarOFSAT, bool modificarOperacion, int? parteAbiertaId, bool operacionManual, bool desdePaletizado)
            : this(datosMaq, paletizado: desdePaletizado)
        {
        }

        #region Eventos
        /// <summary>
        /// Only the first added item is forwarded, cast to OFsResponse. A failed cast or empty
        /// event data is caught and only logged to the console.
        /// </summary>
        private void gridOF_SelectionChanged(object sender, Telerik.XamarinForms.DataGrid.DataGridSelectionChangedEventArgs e)
        {
            try
            {
                if (e.AddedItems.ToList().Count > 0)
                {
                    OFsResponse itemSeleccionado = (OFsResponse)e.AddedItems.ToList()[0];
                    MessagingCenter.Send(this, "selectRow", itemSeleccionado);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("ERROR:" + ex.Message);
            }
        }

        /// <summary>
        /// The new text is sent as the payload, so the subscriber can filter the colada column
        /// without reading the Entry.
        /// </summary>
        private void FilterGridEntryColada_change(object sender, TextChangedEventArgs e)
        {
            if (sender == null) return;
            MessagingCenter.Send(this, "FilterGridEntryColada_change", e.NewTextValue);
        }
        private void FilterGridEntryLote_change(object sender, TextChangedEventArgs e)
        {
            if (sender == null) return;
            MessagingCenter.Send(this, "FilterGridEntryLote_change", e.NewTextValue);
        }
        /// <summary>
        /// The raw selection event args are forwarded, so the subscriber reads the selected rows
        /// from them.
        /// </summary>
        private void OnClickSeleccionarRow(System.Object sender, Telerik.XamarinForms.DataGrid.DataGridSelectionChangedEventArgs e)
        {
            if (sender == null) return;
            MessagingCenter.Send(this, "OnClickSeleccionarRow", e);
        }
        private void OnClickSeleccionarRow2(System.Object sender, Telerik.XamarinForms.DataGrid.DataGridSelectionChangedEventArgs e)
        {
            if (sender == null) return;
            MessagingCenter.Send(this, "OnClickSeleccionarRow2", e);
        }

        /// <summary>
        /// The toggle messages carry no payload; the subscriber must read the switch state itself.
        /// </summary>
        public void OnClickVerColadaLoteTodos_toggled(object sender, EventArgs e)
        {
            if (sender == null) return;
            MessagingCenter.Send(this, "OnClickVerColadaLoteTodos_toggled");
        }
        public void OnClickVerColadaLoteFinalizados_toggled(object sender, EventArgs e)
        {
            if (sender == null) return;
            MessagingCenter.Send(this, "OnClickVerColadaLoteFinalizados_toggled");
        }

        private void ntry_Nserie_Colada_Lote_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (sender == null) return;
            MessagingCenter.Send(this, "ntry_Nserie_Colada_Lote_TextChanged");
        }

        /// <summary>
        /// Any exception thrown by a subscriber during the send is swallowed.
        /// </summary>
        private void BusquedaAvanzadaEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (sender == null) return;
            try
            {
                MessagingCenter.Send(this, "BusquedaAvanzadaEntry_TextChanged");
            }
            catch (Exception)
            {

            }
        }

        private void OnClickLabelVerOperacionesNoRealizables(object sender, EventArgs e)
        {
            MessagingCenter.Send(this, "actualizarSwitch");
        }

        private void OnClickLabelVerPlanificadosCompatibles(object sender, EventArgs e)
        {
            MessagingCenter.Send(this, "actualizarSwitchCompatibles");
        }


        /// <summary>
        /// Closing also disables the accept button, so a reopened popup starts disabled until the
        /// view model enables it again.
        /// </summary>
        private void OnClickCancelarAsignarNSerieColada(object sender, EventArgs e)
        {
            vm.PopUpNserieColadaLoteOpen = false;
            vm.PopupNserieColadaLote_AceptarEnabled = false;

            //Desmarcamos operación cuando cerramos pop up
            gridOF.DeselectAll();
        }
        /// <summary>
        /// The "volviendoAtras" message is sent only on iOS, before the modal pop. The pop is not
        /// awaited and runs without animation.
        /// </summary>
        public void Back(object sender, EventArgs args)
        {
            if (Device.RuntimePlatform == "iOS")
            {
                MessagingCenter.Send(this, "volviendoAtras");
            }

            Application.Current.MainPage.Navigation.PopModalAsync(false);
        }
        #endregion

        /// <summary>
        /// In Xamarin.Forms this also runs when the scanner pages below are pushed on top of this
        /// page, so "dispose" is sent then as well.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            MessagingCenter.Send(this, "dispose");
            popUpBusquedaAvanzada.IsOpen = false;
            PopUpCarga.IsVisible = false;
            PopUpCargaStack.IsVisible = false;
        }

        /// <summary>
        /// This runs again when returning from a scanner page, so the view model's onAppearing must
        /// tolerate repeated calls.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            vm.onAppearing();
        }

        /// <summary>
        /// The scan result itself is not used. Scanning stops, and the pop is marshalled to the
        /// main thread because the result callback may arrive on another thread.
        /// </summary>
        private void RadButton_Clicked(System.Object sender, System.EventArgs e)
        {
            var scanPage = new ZXingScannerPage();
            scanPage.OnScanResult += (result) =>
            {
                scanPage.IsScanning = false;
                Device.BeginInvokeOnMainThread(() =>
                {
                    Application.Current.MainPage.Navigation.PopAsync();
                });
            };
            Application.Current.MainPage.Navigation.PushAsync(scanPage, false);
        }
        /// <summary>
        /// This is the modal variant. It pushes the scanner modally and hides it before the modal
        /// pop.
        /// </summary>
        private void RadButton_Clicked_1(System.Object sender, System.EventArgs e)
        {
            var scanPage = new ZXingScannerPage();
            scanPage.OnScanResult += (result) =>
            {
                scanPage.IsScanning = false;
                Device.BeginInvokeOnMainThread(() =>
                {
                    scanPage.IsVisible = false;
                    Application.Current.MainPage.Navigation.PopModalAsync(false);
                });
            };
            Application.Current.MainPage.Navigation.PushModalAsync(scanPage, false);
        }


        /// <summary>
        /// The order comes from the CommandParameter of the tapped image's first gesture
        /// recognizer. If any step fails, the catch still shows the popup, with whatever the labels
        /// held before.
        /// </summary>
        private void abrirObservacion(object sender, EventArgs e)
        {
            try
            {
                OFsResponse itemSeleccionado = (OFsResponse)((TapGestureRecognizer)((sender as Image).GestureRecognizers[0])).CommandParameter;

                //Control de las observaciones vacías
                String observaciones = itemSeleccionado.observaciones;
                // An observation that is null, empty, or "-" is shown as the localized
                // no-observations text.
                if (string.IsNullOrEmpty(observaciones) || observaciones.Equals("-"))
                {
                    labelObservacion.Text = LangFile.NoHayObservaciones;
                }
                else
                {
                    labelObservacion.Text = observaciones;
                }

                //Recogida de las variables necesarias
                labelCantidad.Text = itemSeleccionado.cantidad.ToString();
                labelCantidadHechos.Text = itemSeleccionado.hechos.ToString();
                // Day/month/year is written without zero padding; day 5 of month 3 becomes "5/3/"
                // followed by the year.
                labelFechaEntrega.Text = String.Format("{0}/{1}/{2}", itemSeleccionado.fechaEntrega.Day, itemSeleccionado.fechaEntrega.Month, itemSeleccionado.fechaEntrega.Year);

                stackPopUpObservacion.IsVisible = true;
            }
            catch (Exception)
            {
                stackPopUpObservacion.IsVisible = true;
            }

        }

        /// <summary>
        /// This closes the observations popup opened by abrirObservacion.
        /// </summary>
        private void aceptar(object sender, EventArgs e)
        {
            stackPopUpObservacion.IsVisible = false;
        }
        /// <summary>
        /// The checkbox only notifies subscribers; the compatible-machines filter is applied on
        /// their side.
        /// </summary>
        private void checkedChanged(object sender, EventArgs e)
        {
            MessagingCenter.Send(this, "chck_SoloMaqCompatibles_change");
        }
    }
}
