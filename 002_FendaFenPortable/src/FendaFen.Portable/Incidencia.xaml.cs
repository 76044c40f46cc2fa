/*
 * Code-behind for the incident page, which creates a new incident for a machine or edits an
 * existing one chosen by id. Both constructors start GetCombos in the background, and it fires
 * three independent loads: the group and type lists from one service call, a fixed three-level
 * severity list, and the OF, piece, operation, part and route rows used by the operation pickers.
 * Data is stored in fields on worker threads and bound to the controls through
 * Device.BeginInvokeOnMainThread. In edit mode CargarIncidencia waits on combosCargados, which
 * only GetComboGruposConPerdidas completes, before it matches the loaded incident's ids against
 * the group and type lists.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using FendaFen.Portable.Auxiliares;
using FendaFen.Portable.Idiomas;
using FendaFen.Portable.Models;
using FendaFen.Portable.Models.MaquinaModel;
using Newtonsoft.Json;
using Telerik.XamarinForms.DataControls;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FendaFen.Portable
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Incidencia : ContentPage
    {
        MaquinaModel.MaquinaData maquinaActual;
        /// <summary>
        /// True in create mode and false in edit mode; each constructor sets it explicitly.
        /// </summary>
        bool crear = true;
        /// <summary>
        /// Stays -1 in create mode; the edit constructor stores the id that CargarIncidencia
        /// appends to the GetIncidenciaXam request path.
        /// </summary>
        int idIncidencia = -1;
        /// <summary>
        /// Holds the current time for a new incident, or the value parsed from the server in edit
        /// mode; it is always shown as yyyy-MM-dd HH:mm:ss.
        /// </summary>
        DateTime fechaIncidencia;
        MyComboGruposDiccionarioPerdidaList comboGrupoIncidenciaList;
        MyComboDiccionarioPerdidaList comboTipoIncidenciaList;
        MyComboList comboGravedadList;
        /// <summary>
        /// Completed at the end of GetComboGruposConPerdidas, whether or not its request succeeded,
        /// so CargarIncidencia is never left waiting; TrySetResult does not throw if it is
        /// completed again.
        /// </summary>
        readonly TaskCompletionSource<bool> combosCargados = new TaskCompletionSource<bool>();
        bool comboChanging = false;
        /// <summary>
        /// Rows from Get_OfsPiezasOperacionesPartesRutas_Xam, stored before
        /// FiltrarCombosOperaciones is dispatched to the main thread.
        /// </summary>
        List<ItemOfsPiezasOperacionesPartesRutas> listaOfsPiezasOperacionesPartesRutas;
        MyComboList comboOfList;
        MyComboList comboPiezaList;
        MyComboList comboParteList;
        MyComboList comboRutaList;
        MyComboList comboOperacionList;

        ItemPiezaIncidencia selectedItemPiezaIncidencia;

        /// <summary>
        /// Bound to RadList_ArchivosAdjuntos. CargarIncidencia replaces this instance, so
        /// ItemsSource is reassigned there as well.
        /// </summary>
        ObservableCollection<ArchivosAdjuntos> listaArchivosAdjuntos;
        ObservableCollection<AccionesTomadas> listaAccionesTomadas;
        // Para crear una incidencia
        public Incidencia(MaquinaModel.MaquinaData maq)
        {
            InitializeComponent();
            maquinaActual = maq;

            fechaIncidencia = DateTime.Now;
            ntry_Fecha.Text = fechaIncidencia.ToString("yyyy-MM-dd HH:mm:ss");
            ntry_Operario.Text = GlobalObject.UserData.Nombre + " " + GlobalObject.UserData.Apellido1;
            // GetCombos only queues three more tasks and returns, so the constructor goes on at
            // once and the combos are filled later on the main thread.
            Task.Run(() =>
            {
                GetCombos();
            });

            // ARCHIVOS ADJUNTOS
            listaArchivosAdjuntos = new ObservableCollection<ArchivosAdjuntos>();

            RadList_ArchivosAdjuntos.ItemsSource = listaArchivosAdjuntos;

            // ACCIONES TOMADAS
            listaAccionesTomadas = new ObservableCollection<AccionesTomadas>();

            RadList_AccionesTomadas.ItemsSource = listaAccionesTomadas;
            // A new incident has no stored record yet, so copy, close and reopen start disabled.
            crear = true;
            btn_Copiar.IsEnabled = false;
            btn_Cerrar.IsEnabled = false;
            btn_Reabrir.IsEnabled = false;
        }
        // Para modificar una incidencia
        public Incidencia(MaquinaModel.MaquinaData maq, int idInc)
        {
            InitializeComponent();
            maquinaActual = maq;
            Task.Run(() =>
            {
                GetCombos();
            });

            // ARCHIVOS ADJUNTOS
            listaArchivosAdjuntos = new ObservableCollection<ArchivosAdjuntos>();

            RadList_ArchivosAdjuntos.ItemsSource = listaArchivosAdjuntos;

            // ACCIONES TOMADAS
            listaAccionesTomadas = new ObservableCollection<AccionesTomadas>();

            RadList_AccionesTomadas.ItemsSource = listaAccionesTomadas;
            // Edit mode works on an existing record, so copy, close and reopen are enabled from
            // the start.
            crear = false;
            btn_Copiar.IsEnabled = true;
            btn_Cerrar.IsEnabled = true;
            btn_Reabrir.IsEnabled = true;
            idIncidencia = idInc;
            // Called without await: the constructor returns while the method waits for the group
            // and type lists and then loads the incident.
            CargarIncidencia();
        }

        /// <summary>
        /// An async void method, so callers cannot await it and every error must be handled inside.
        /// It shows PopUpCarga, waits for the lists, requests the incident by id and fills the form
        /// from the first element of data. A non-success status or an empty data list leaves the
        /// form unchanged and only closes the popup.
        /// </summary>
        public async void CargarIncidencia()
        {
            PopUpCarga.IsOpen = true;
            // The type and group lookups below read comboTipoIncidenciaList and
            // comboGrupoIncidenciaList, so this wait must come before them.
            await combosCargados.Task;

            string relativeUri = GlobalObject.UserData.mainPath + "Incidencias/GetIncidenciaXam/" + idIncidencia;
           
            try
            {
                HttpResponseMessage serviceResponse = await GlobalObject.BypassGetAsync(relativeUri);
                if (serviceResponse.IsSuccessStatusCode)
                {
                    // The response body is passed through Webservices.getTempJson before it is
                    // deserialized.
                    string s = Webservices.getTempJson(await serviceResponse.Content.ReadAsStringAsync());
                    CargarIncidenciaResponse Data = JsonConvert.DeserializeObject<CargarIncidenciaResponse>(s);
                    if (Data.data.Count > 0)
                    {
                        lbl_Of.Text = Data.data[0].numeroOF;
                        lbl_Pieza.Text = Data.data[0].nombrePieza;
                        lbl_Parte.Text = Data.data[0].nombreParte;
                        lbl_Operacion.Text = Data.data[0].nombreOperacion;
                        // If the string cannot be parsed, DateTime.Parse throws FormatException,
                        // which reaches the general catch and shows AlgunError.
                        fechaIncidencia = DateTime.Parse(Data.data[0].fechaIncidencia);
                        ntry_Fecha.Text = fechaIncidencia.ToString("yyyy-MM-dd HH:mm:ss");
                        ntry_Operario.Text = Data.data[0].operario;
                        ntry_Cliente.Text = Data.data[0].cliente;
                        // A causa of "1" ticks the first cause box. Any other value, including
                        // null, ticks the second, so exactly one box ends up checked.
                        if (Data.data[0].causa == "1")
                        {
                            chck_Buhler.IsChecked = true;
                            chck_Geminis.IsChecked = false;
                        }
                        else
                        {
                            chck_Buhler.IsChecked = false;
                            chck_Geminis.IsChecked = true;
                        }
                        // The type is matched by idPerdida. With no match, SelectedItem becomes
                        // null and the group is left untouched. Example: idPerdida 7 selects the
                        // type item whose idPerdida is 7, and that item's idGrupo then selects the
                        // group item with the same id.
                        var selectedTipoIncidencia = comboTipoIncidenciaList.Items.Where(x => x.idPerdida == Data.data[0].idPerdida).FirstOrDefault();
                        Combo_TipoIncidencia.SelectedItem = selectedTipoIncidencia;
                        if(selectedTipoIncidencia!=null)
                        {
                            var selectedItemGrupo = comboGrupoIncidenciaList.Items.Where(x => x.id == selectedTipoIncidencia.idGrupo).FirstOrDefault();
                            Combo_GrupoIncidencia.SelectedItem = selectedItemGrupo;
                            
                        }
                        // gravedad is matched against the ids built in GetComboGravedad (1, 2 or
                        // 3). Any other value clears the selection.
                        var selectedGravedad = comboGravedadList.Items.Where(x => x.value == Data.data[0].gravedad).FirstOrDefault();
                        Combo_Gravedad.SelectedItem = selectedGravedad;

                        chck_AfectaProduccion.IsChecked = Data.data[0].afectaProduccion;

                        chck_Seguimiento.IsChecked = Data.data[0].seguimiento;
                        chck_Observaciones.IsChecked = Data.data[0].observaciones;
                        // The actions tab follows the seguimiento flag and the notes panel follows
                        // observaciones, as the checkbox handlers would set them.
                        tab_AccionesTomadas.IsVisible = Data.data[0].seguimiento;
                        panelObservaciones.IsVisible = Data.data[0].observaciones;
                        edt_Observaciones1.Text = Data.data[0].descripcion;
                        edt_Observaciones2.Text = Data.data[0].acciones;

                        // ARCHIVOS ADJUNTOS
                        List<Adjunto> ll = Data.adjuntos;
                        // The new collection replaces the one made in the constructor. Each
                        // attachment is listed by name only, with an empty second argument. If
                        // adjuntos is null, ll.Count throws and the general catch handles it.
                        listaArchivosAdjuntos = new ObservableCollection<ArchivosAdjuntos>();
                        for (var i = 0; i < ll.Count; i++)
                        {
                            ArchivosAdjuntos item = new ArchivosAdjuntos(ll[i].nombre, "");
                            listaArchivosAdjuntos.Add(item);
                        }

                        RadList_ArchivosAdjuntos.ItemsSource = listaArchivosAdjuntos;

                        // ACCIONES TOMADAS
                        List<Accion> ll2 = Data.acciones;
                        listaAccionesTomadas = new ObservableCollection<AccionesTomadas>();
                        for (var i = 0; i < ll2.Count; i++)
                        {
                            // The action date is passed both as the raw value and as formatted
                            // text for display.
                            AccionesTomadas item = new AccionesTomadas(ll2[i].id, ll2[i].accion, ll2[i].idOperario, ll2[i].operario, ll2[i].fecha, ll2[i].fecha.ToString("yyyy-MM-dd HH:mm:ss"));
                            listaAccionesTomadas.Add(item);
                        }

                        RadList_AccionesTomadas.ItemsSource = listaAccionesTomadas;
                    }
                }

            }
            catch (HttpRequestException reqEx)
            {
                _ = reqEx;
                // A connection failure shows SinConexion. The exception object is discarded.
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.SinConexion, "", LangFile.Aceptar);
            }
            catch (TaskCanceledException TaskEx)
            {
                _ = TaskEx;
                // A cancelled or timed-out request shows TiempoEsperaAgotado.
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.TiempoEsperaAgotado, "", LangFile.Aceptar);
            }
            catch (Exception ex)
            {
                _ = ex;
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.AlgunError, "", LangFile.Aceptar);
            }

            // Reached after success, an empty result and each handled exception, so the loading
            // popup closes in all of these cases.
            PopUpCarga.IsOpen = false;
        }
        /// <summary>
        /// Starts the three loads without awaiting them. They finish in no fixed order, and each
        /// one binds its own controls.
        /// </summary>
        public void GetCombos()
        {
            Task.Run(() =>
            {
                GetComboGruposConPerdidas();
            });
            Task.Run(() =>
            {
                GetComboGravedad();
            });
            Task.Run(() =>
            {
                GetCombosOperaciones();
            });
        }
        /// <summary>
        /// One request returns both the groups (data) and the loss types (data2). The lists are
        /// built on the worker thread, and only the BindingContext assignment is marshalled to the
        /// main thread.
        /// </summary>
        public async void GetComboGruposConPerdidas()
        {
            string relativeUri = GlobalObject.UserData.mainPath + "DiccionarioPerdidas/getGruposDiccionarioPerdidas_diccionarioPerdidas";
            try
            {
                HttpResponseMessage serviceResponse = await GlobalObject.BypassGetAsync(relativeUri);
                if (serviceResponse.IsSuccessStatusCode)
                {
                    string s = Webservices.getTempJson(await serviceResponse.Content.ReadAsStringAsync());
                    GruposConPerdidasResponse Data = JsonConvert.DeserializeObject<GruposConPerdidasResponse>(s);
                    comboGrupoIncidenciaList = new MyComboGruposDiccionarioPerdidaList(Data.data);
                    comboTipoIncidenciaList = new MyComboDiccionarioPerdidaList(Data.data2);
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Combo_GrupoIncidencia.BindingContext = comboGrupoIncidenciaList;
                        Combo_TipoIncidencia.BindingContext = comboTipoIncidenciaList;
                    });
                }

            }
            catch (HttpRequestException reqEx)
            {
                _ = reqEx;
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.SinConexion, "", LangFile.Aceptar);
            }
            catch (TaskCanceledException TaskEx)
            {
                _ = TaskEx;
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.TiempoEsperaAgotado, "", LangFile.Aceptar);
            }
            catch (Exception ex)
            {
                _ = ex;
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.AlgunError, "", LangFile.Aceptar);
            }
            // Placed after the try/catch so CargarIncidencia is released even on a failed or
            // non-success response. In those cases both list fields stay null.
            combosCargados.TrySetResult(true);
        }
        /// <summary>
        /// Builds the severity list locally with ids 1, 2 and 3 and texts from LangFile; no request
        /// is made.
        /// </summary>
        public void GetComboGravedad()
        {
            ObservableCollection<MyCombo> ll = new ObservableCollection<MyCombo>();
            MyCombo current = new MyCombo(1, LangFile.Leve);
            MyCombo current2 = new MyCombo(2, LangFile.Media);
            MyCombo current3 = new MyCombo(3, LangFile.Grave);
            ll.Add(current);
            ll.Add(current2);
            ll.Add(current3);
            comboGravedadList = new MyComboList(ll);
            // This method runs inside Task.Run, so the control binding is posted to the main
            // thread.
            Device.BeginInvokeOnMainThread(() => Combo_Gravedad.BindingContext = comboGravedadList);
        }
        /// <summary>
        /// Sends a POST with no body. Unlike the group load, it signals no completion, so
        /// CargarIncidencia does not wait for it.
        /// </summary>
        public async void GetCombosOperaciones()
        {
            string relativeUri = GlobalObject.UserData.mainPath + "InformeProyectos/Get_OfsPiezasOperacionesPartesRutas_Xam";
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, relativeUri);
            
            try
            {
                HttpResponseMessage serviceResponse = await GlobalObject.BypassSendAsync(request);
                if (serviceResponse.IsSuccessStatusCode)
                {
                    string s = Webservices.getTempJson(await serviceResponse.Content.ReadAsStringAsync());

                    ListaOfsPiezasOperacionesPartesRutas Data = JsonConvert.DeserializeObject<ListaOfsPiezasOperacionesPartesRutas>(s);
                        listaOfsPiezasOperacionesPartesRutas = Data.data;
                        // FiltrarCombosOperaciones is dispatched to the main thread only after the
                        // rows are stored in the field.
                        Device.BeginInvokeOnMainThread(() => FiltrarCombosOperaciones());
                    
                }
            }
            catch (HttpRequestException reqEx)
            {
                _ = reqEx;
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.SinConexion, "", LangFile.Aceptar);
            }
            catch (TaskCanceledException TaskEx)
            {
                _ = TaskEx;
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.TiempoEsperaAgotado, "", LangFile.Aceptar);
            }
            catch (Exception ex)
            {
                _ = ex;
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.AlgunError, "", LangFile.Aceptar);
            }
        }
        
        /// <summary>
        /// Refilters and then clears every selection below OF, so no piece, part, route or
        /// operation stays selected from the previous OF.
        /// </summary>
        private void Combo_Of_SelectionChanged(object sender, EventArgs e)
        {
            FiltrarCombosOperaciones();

            // Reset pantalla seleccionar operación OF
            Combo_Pieza.SelectedItem = null;
            Combo_Parte.SelectedItem = null;
            Combo_Ruta.SelectedItem = null;
            Combo_Operacion.SelectedItem = null;
            // The accept button is enabled only when both OF and piece have a selection.
            if (Combo_Of.SelectedItem != null && Combo_Pieza.SelectedItem != null)
            {
                btn_FiltrarPieza_Aceptar.IsEnabled = true;
            }
            else
            {
                btn_FiltrarPieza_Aceptar.IsEnabled = false;
            }

        }
        /// <summary>
        /// Works like the OF handler one level lower: the OF is kept, while part, route and
        /// operation are cleared.
        /// </summary>
        private void Combo_Pieza_SelectionChanged(object sender, EventArgs e)
        {
            FiltrarCombosOperaciones();

            // Reset pantalla seleccionar operación OF
            Combo_Parte.SelectedItem = null;
            Combo_Ruta.SelectedItem = null;
            Combo_Operacion.SelectedItem = null;
            if(Combo_Of.SelectedItem!=null && Combo_Pieza.SelectedItem!=null)
            {
                btn_FiltrarPieza_Aceptar.IsEnabled = true;
            }
            else
            {
                btn_FiltrarPieza_Aceptar.IsEnabled = false;
            }

        }
        /// <summary>
        /// Part, route and operation selections trigger no action.
        /// </summary>
        private void Combo_Parte_SelectionChanged(object sender, EventArgs e)
        {
        }
        private void Combo_Ruta_SelectionChanged(object sender, EventArgs e)
        {
        }
        private void Combo_Operacion_SelectionChanged(object sender, EventArgs e)
        {
        }
    }
}
