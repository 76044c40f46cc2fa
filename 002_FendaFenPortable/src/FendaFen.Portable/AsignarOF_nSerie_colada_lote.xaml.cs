/*
 * Shows a Xamarin.Forms popup page where the operator picks rows from Telerik data grids; it shows
 * only the colada, lote and serial-number columns that were requested, and sizes the popup by how
 * many of them there are. The constructor passes every option to the view model and binds to it.
 * Grid and checkbox events are not handled here but sent through MessagingCenter with the row
 * model as payload. Search, Back and appearing calls go straight to the view model, and
 * disappearing sends a "dispose" message.
 */
using FendaFen.Portable.Models;
using FendaFen.Portable.Models.AsignarOF_nSerieModel;
using FendaFen.Portable.Models.MaquinaModels;
using FendaFen.Portable.ViewModels.Planificado;
using System;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FendaFen.Portable
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AsignarOF_nSerie_colada_lote : ContentPage
    {
        public AsignarOF_nSerie_colada_lote_ViewModel vm;
        /// <summary>
        /// Set from the constructor argument and read only by Comprobar_Seleccionados, so checkbox
        /// toggles are ignored unless multiple assignment was requested.
        /// </summary>
        private Boolean asignacionMultiple = false;
        public AsignarOF_nSerie_colada_lote(DatosMaquina maquina, int idOperacion, Boolean solicitarColada, Boolean solicitarLote, Boolean solicitarNSerie, Boolean asignarDirectamente = false, Boolean pararOperacionAnterior = false, Boolean finalizarOperacionAnterior = false, Update_CantidadesYEstadoOperacionLista updateLista = null, Boolean piezaAchatarrada = false, Boolean asignacionMultiple = false)
        {
            InitializeComponent();
            vm = new AsignarOF_nSerie_colada_lote_ViewModel(maquina, idOperacion, solicitarColada, solicitarLote, solicitarNSerie, asignarDirectamente, pararOperacionAnterior, finalizarOperacionAnterior, updateLista, piezaAchatarrada, asignacionMultiple);
            BindingContext = vm;
            NombreOperario.Text = GlobalObject.UserData.Nombre + " " + GlobalObject.UserData.Apellido1;
            this.asignacionMultiple = asignacionMultiple;
            var valor = 0.5;
            // The height ratio depends on how many flags are true: 3 gives 0.5*3/3 = 0.5, 2 gives
            // 0.8*2/3 ≈ 0.533, 1 gives 0.9/3 = 0.3. With 0 the else branch yields 0, so the popup
            // height becomes 0.
            var cantidad = new Boolean[] { solicitarColada, solicitarLote, solicitarNSerie }.Where(value => value.Equals(true)).Count();
            if (cantidad == 3)
            {
                valor = 0.5 * cantidad / 3;
            }
            else if (cantidad == 2)
            {
                valor = 0.8 * cantidad / 3;
            }
            else
            {
                valor = 0.9 * cantidad / 3;
            }
            // Truncates the pixel size to an integer by formatting it, turning a comma decimal
            // separator into a dot and keeping the text before the dot. For example 768*0.3 =
            // 230.4 gives "230.4" or "230,4", and both parse to 230.
            var Height = Int32.Parse((Application.Current.MainPage.Height * valor).ToString().Replace(',', '.').Split('.')[0], System.Globalization.CultureInfo.InvariantCulture);
            // The width is always half the main page width and is shared by the popup and its
            // sub-popup.
            var Width = Int32.Parse((Application.Current.MainPage.Width * 0.5).ToString().Replace(',', '.').Split('.')[0], System.Globalization.CultureInfo.InvariantCulture);
            PopUpDatosOperacion.HeightRequest = Height;
            PopUpDatosOperacion.WidthRequest = Width;
            SubPopUpDatosOperacion.WidthRequest = Width;
            columna_lote.IsVisible = solicitarLote;
            columna_colada.IsVisible = solicitarColada;
            columna_nSerie.IsVisible = solicitarNSerie;
        }

        public void Back(object sender, EventArgs args)
        {
            vm.Back();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            MessagingCenter.Send(this, "dispose");
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            vm.onAppearing();
        }

        private void gridOF_SelectionChanged(object sender, Telerik.XamarinForms.DataGrid.DataGridSelectionChangedEventArgs e)
        {
            try
            {
                // Only the first newly selected row is sent as "selectRow". Any other added rows
                // are ignored.
                if (e.AddedItems.ToList().Count > 0)
                {
                    AsignarOF_nSerieModel variable = (AsignarOF_nSerieModel)e.AddedItems.ToList()[0];

                    MessagingCenter.Send(this, "selectRow", variable);
                }
            }
            catch (Exception Ex)
            {
                Console.WriteLine("ERROR:" + Ex.Message);
            }
        }

        private void seleccionar_NSerie(object sender, Telerik.XamarinForms.DataGrid.DataGridSelectionChangedEventArgs e)
        {
            try
            {
                if (e.AddedItems.ToList().Count > 0)
                {
                    foreach (AsignarOF_nSerieModel item in e.AddedItems.ToList())
                    {
                        // Rows whose idEstado is 5 are skipped. The break means each event sends
                        // at most one "Seleccionar_Linea", for the first other added row.
                        if (item.idEstado != 5)
                        {
                            MessagingCenter.Send(this, "Seleccionar_Linea", item);
                            break;
                        }
                    }
                }
                // Deselection is handled on its own, so one event can send both messages. Only the
                // first removed row is sent as "Deseleccionar_Linea".
                if (e.RemovedItems.ToList().Count > 0)
                {
                    foreach (AsignarOF_nSerieModel item in e.RemovedItems.ToList())
                    {
                        MessagingCenter.Send(this, "Deseleccionar_Linea", item);
                        break;
                    }
                }
            }
            catch (Exception Ex)
            {
                Console.WriteLine("ERROR:" + Ex.Message);
            }
        }

        public void Comprobar_Seleccionados(object sender, EventArgs e)
        {
            try
            {
                // The sender's binding context is cast to the row model. Its seleccionado value,
                // already updated by the checkbox binding, chooses between the select and deselect
                // messages. A failed cast is caught and only logged.
                if (asignacionMultiple)
                {
                    var checkBox = (AsignarOF_nSerieModel)((CheckBox)sender).BindingContext;

                    if (checkBox.seleccionado)
                    {
                        MessagingCenter.Send(this, "Seleccionar_Linea", checkBox);
                    }
                    else
                    {
                        MessagingCenter.Send(this, "Deseleccionar_Linea", checkBox);
                    }
                }
            }
            catch (Exception Ex)
            {
                Console.WriteLine("ERROR:" + Ex.Message);
            }
        }

        public void Buscar_SubPopUp(object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            // Skips changes where the old or new text is null, such as the first assignment. The
            // view model is called without the text.
            if (sender == null || e.NewTextValue == null || e.OldTextValue == null) { return; }
            vm.Buscar_SubPopUp();
        }

        public void Buscar(object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            if (sender == null || e.NewTextValue == null || e.OldTextValue == null) { return; }
            vm.Buscar();
        }
    }
}
