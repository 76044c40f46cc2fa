/*
 * Handles the incident page. Five cascading filter combos are rebuilt from
 * listaOfsPiezasOperacionesPartesRutas, the filter popup posts the chosen ids to the server to
 * list matching pieces, and the ticked piece is kept as selectedItemPiezaIncidencia. Loss group,
 * type and severity combos update each other, with the comboChanging flag stopping their
 * SelectionChanged handlers from running inside one another. btn_Guardar_Clicked turns the
 * attachment and action lists into DataTables, posts to the create or edit endpoint depending on
 * crear, and closes the page on success.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using FendaFen.Portable.Auxiliares;
using FendaFen.Portable.Idiomas;
using FendaFen.Portable.Models;
using Newtonsoft.Json;
using Telerik.XamarinForms.DataControls.ListView;
using Xamarin.Essentials;
using Xamarin.Forms;
using Telerik.XamarinForms.Input;

namespace FendaFen.Portable
{
    public partial class Incidencia : ContentPage
    {
        /// <summary>
        /// Builds each combo from the flat OF/piece/part/route/operation rows, one entry per id,
        /// keeping the first name seen. The OF list is never filtered. Piece, route and operation
        /// keep only rows of the selected OF, and part also requires the selected piece. With
        /// nothing selected, every combo holds all distinct ids.
        /// </summary>
        public void FiltrarCombosOperaciones()
        {
            ObservableCollection<MyCombo> listCombo_Of = new ObservableCollection<MyCombo>();
            ObservableCollection<MyCombo> listCombo_Pieza = new ObservableCollection<MyCombo>();
            ObservableCollection<MyCombo> listCombo_Parte = new ObservableCollection<MyCombo>();
            ObservableCollection<MyCombo> listCombo_Ruta = new ObservableCollection<MyCombo>();
            ObservableCollection<MyCombo> listCombo_Operacion = new ObservableCollection<MyCombo>();
            for (int i = 0; i < listaOfsPiezasOperacionesPartesRutas.Count; i++)
            {
                ItemOfsPiezasOperacionesPartesRutas it = listaOfsPiezasOperacionesPartesRutas[i];
                // The duplicate check scans the list built so far, so the cost grows with the
                // number of rows times distinct ids.
                if (listCombo_Of.Where(x => x.value == it.idOf).FirstOrDefault() == null)
                {
                    MyCombo myCombo = new MyCombo(it.idOf, it.nombreOf);
                    listCombo_Of.Add(myCombo);
                }

                if (listCombo_Pieza.Where(x => x.value == it.idPieza).FirstOrDefault() == null)
                {
                    // A null selection means no OF filter. The cast assumes Combo_Of holds MyCombo
                    // items.
                    if (Combo_Of.SelectedItem == null || (Combo_Of.SelectedItem != null && ((MyCombo)Combo_Of.SelectedItem).value == it.idOf))
                    {
                        MyCombo myCombo = new MyCombo(it.idPieza, it.nombrePieza);
                        listCombo_Pieza.Add(myCombo);
                    }
                }

                if (listCombo_Parte.Where(x => x.value == it.idParte).FirstOrDefault() == null)
                {
                    if (Combo_Of.SelectedItem == null || (Combo_Of.SelectedItem != null && ((MyCombo)Combo_Of.SelectedItem).value == it.idOf))
                    {
                        // Part is the only list narrowed by the selected piece as well as the OF.
                        if (Combo_Pieza.SelectedItem == null || (Combo_Pieza.SelectedItem != null && ((MyCombo)Combo_Pieza.SelectedItem).value == it.idPieza))
                        {
                            MyCombo myCombo = new MyCombo(it.idParte, it.nombreParte);
                            listCombo_Parte.Add(myCombo);
                        }
                    }
                }

                if (listCombo_Ruta.Where(x => x.value == it.idRuta).FirstOrDefault() == null)
                {
                    if (Combo_Of.SelectedItem == null || (Combo_Of.SelectedItem != null && ((MyCombo)Combo_Of.SelectedItem).value == it.idOf))
                    {
                        MyCombo myCombo = new MyCombo(it.idRuta, it.nombreRuta);
                        listCombo_Ruta.Add(myCombo);
                    }
                }

                if (listCombo_Operacion.Where(x => x.value == it.idOperacion).FirstOrDefault() == null)
                {
                    if (Combo_Of.SelectedItem == null || (Combo_Of.SelectedItem != null && ((MyCombo)Combo_Of.SelectedItem).value == it.idOf))
                    {
                        MyCombo myCombo = new MyCombo(it.idOperacion, it.nombreOperacion);
                        listCombo_Operacion.Add(myCombo);
                    }
                }
            }

            // Each list is sorted by display text and wrapped in a new MyComboList that replaces
            // the combo's BindingContext, so the shown items are rebuilt on every call.
            listCombo_Of = new ObservableCollection<MyCombo>(listCombo_Of.OrderBy(x => x.text).ToList());
            comboOfList = new MyComboList(listCombo_Of);
            Combo_Of.BindingContext = comboOfList;

            listCombo_Pieza = new ObservableCollection<MyCombo>(listCombo_Pieza.OrderBy(x => x.text).ToList());
            comboPiezaList = new MyComboList(listCombo_Pieza);
            Combo_Pieza.BindingContext = comboPiezaList;

            listCombo_Parte = new ObservableCollection<MyCombo>(listCombo_Parte.OrderBy(x => x.text).ToList());
            comboParteList = new MyComboList(listCombo_Parte);
            Combo_Parte.BindingContext = comboParteList;

            listCombo_Ruta = new ObservableCollection<MyCombo>(listCombo_Ruta.OrderBy(x => x.text).ToList());
            comboRutaList = new MyComboList(listCombo_Ruta);
            Combo_Ruta.BindingContext = comboRutaList;

            listCombo_Operacion = new ObservableCollection<MyCombo>(listCombo_Operacion.OrderBy(x => x.text).ToList());
            comboOperacionList = new MyComboList(listCombo_Operacion);
            Combo_Operacion.BindingContext = comboOperacionList;
        }


        /// <summary>
        /// Setting comboChanging first makes the other combo handlers, fired by the SelectedItem
        /// changes below, return at once. The type list is filtered from the full
        /// comboTipoIncidenciaList rather than the currently bound subset, so moving to another
        /// group still finds that group's types.
        /// </summary>
        private void Combo_GrupoIncidencia_SelectionChanged(object sender, EventArgs e)
        {
            if (!comboChanging)
            {
                comboChanging = true;

                var selectedGrupo = (ItemGrupoDiccionarioPerdida)Combo_GrupoIncidencia.SelectedItem;
                var selectedTipoIncidencia = (ItemDiccionarioPerdida)Combo_TipoIncidencia.SelectedItem;

                var filteredTIList = comboTipoIncidenciaList.Items.Where(x => x.idGrupo == selectedGrupo.id);
                ObservableCollection<ItemDiccionarioPerdida> newFilteredTIList = new ObservableCollection<ItemDiccionarioPerdida>(filteredTIList);

                Combo_TipoIncidencia.BindingContext = new MyComboDiccionarioPerdidaList(newFilteredTIList);

                ItemDiccionarioPerdida newSelectedTipoIncidencia = null;

                // The chosen type is kept only if the same idPerdida exists under the new group.
                // Otherwise the type selection becomes null and severity is left as it was.
                if (selectedTipoIncidencia != null)
                {
                    newSelectedTipoIncidencia = comboTipoIncidenciaList.Items.Where(x => x.idPerdida == selectedTipoIncidencia.idPerdida && x.idGrupo == selectedGrupo.id).FirstOrDefault();
                }

                Combo_TipoIncidencia.SelectedItem = Combo_TipoIncidencia.SelectedItem = newSelectedTipoIncidencia;

                // Severity follows the kept type's gravedad, matched against MyCombo.value.
                if (newSelectedTipoIncidencia != null)
                {
                    var selectedGravedad = comboGravedadList.Items.Where(x => x.value == newSelectedTipoIncidencia.gravedad).FirstOrDefault();
                    Combo_Gravedad.SelectedItem = selectedGravedad;
                }

                comboChanging = false;
            }
        }

        /// <summary>
        /// Choosing a type sets severity to the combo entry whose value equals the type's gravedad,
        /// or to null when none matches.
        /// </summary>
        private void Combo_TipoIncidencia_SelectionChanged(object sender, EventArgs e)
        {
            if (!comboChanging)
            {
                comboChanging = true;

                var selectedTipoIncidencia = (ItemDiccionarioPerdida)Combo_TipoIncidencia.SelectedItem;

                var selectedGravedad = comboGravedadList.Items.Where(x => x.value == selectedTipoIncidencia.gravedad).FirstOrDefault();

                Combo_Gravedad.SelectedItem = selectedGravedad;

                comboChanging = false;
            }
        }

        private void Combo_Gravedad_SelectionChanged(object sender, EventArgs e)
        {
            if (!comboChanging)
            {
                comboChanging = true;

                var selectedGravedad = (MyCombo)Combo_Gravedad.SelectedItem;

                comboChanging = false;
            }
        }

        /// <summary>
        /// Opens the filter popup, whose combos are the ones FiltrarCombosOperaciones fills.
        /// </summary>
        private void btn_SeleccionarPieza_Clicked(object sender, EventArgs e)
        {
            popup_FiltrarPieza.IsOpen = true;
        }

        private void btn_FiltrarPieza_Cancelar_Clicked(object sender, EventArgs e)
        {
            popup_FiltrarPieza.IsOpen = false;
        }

        /// <summary>
        /// The loading popup opens on the main thread, and the 300 ms delay gives it time to appear
        /// before the request. Each combo left unselected sends -1.
        /// </summary>
        private async void btn_FiltrarPieza_Aceptar_Clicked(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(new Action(() =>
            {
                PopUpCarga.IsOpen = true;
            }));
            await Task.Delay(300);

            int idOF = -1;
            int idPieza = -1;
            int idParte = -1;
            int idRuta = -1;
            int idOperacion = -1;

            if (Combo_Of.SelectedItem != null)
            {
                idOF = ((MyCombo)Combo_Of.SelectedItem).value;
            }

            if (Combo_Pieza.SelectedItem != null)
            {
                idPieza = ((MyCombo)Combo_Pieza.SelectedItem).value;
            }

            if (Combo_Parte.SelectedItem != null)
            {
                idParte = ((MyCombo)Combo_Parte.SelectedItem).value;
            }

            if (Combo_Ruta.SelectedItem != null)
            {
                idRuta = ((MyCombo)Combo_Ruta.SelectedItem).value;
            }

            if (Combo_Operacion.SelectedItem != null)
            {
                idOperacion = ((MyCombo)Combo_Operacion.SelectedItem).value;
            }

            string url = GlobalObject.UserData.mainPath + "Incidencias/getTablaPiezasIncidencias";
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, url);
            // The five ids go into an IncidenciasPiezaResponse, serialized as the JSON body of a
            // POST to mainPath plus Incidencias/getTablaPiezasIncidencias.
            var incidenciaToSend = new IncidenciasPiezaResponse(idOF, idPieza, idParte, idRuta, idOperacion);
            var json = JsonConvert.SerializeObject(incidenciaToSend);
            request.Content = new StringContent(json);
            request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

            var result = await GlobalObject.BypassSendAsync(request);

            if (result.IsSuccessStatusCode)
            {
                // The reply passes through Webservices.getTempJson before being deserialized into
                // ListaPiezaIncidencia.
                var jsonResult = await result.Content.ReadAsStringAsync();
                jsonResult = Webservices.getTempJson(jsonResult);
                ListaPiezaIncidencia listaPiezasIncidencias = JsonConvert.DeserializeObject<ListaPiezaIncidencia>(jsonResult);

                gridPiezas.ItemsSource = listaPiezasIncidencias.data;

                // The accept button starts disabled every time the list loads.
                // CheckBox_CheckedChanged enables it once a row is ticked.
                btn_SeleccionarPieza_Aceptar.IsEnabled = false;

                Device.BeginInvokeOnMainThread(new Action(() =>
                {
                    PopUpCarga.IsOpen = false;
                }));

                popup_SeleccionarPieza.IsOpen = true;
            }
            else
            {
                // On a failed status only the loader closes, and the filter popup stays open.
                PopUpCarga.IsOpen = false;
            }
        }

        /// <summary>
        /// The two process checkboxes mirror each other: each sets the other to its negation, so
        /// one is checked and the other unchecked, and an indeterminate null is copied as null. The
        /// pair becomes idProceso at save time.
        /// </summary>
        private void chck_Buhler_IsCheckedChanged(object sender, Telerik.XamarinForms.Primitives.CheckBox.IsCheckedChangedEventArgs e)
        {
            chck_Geminis.IsChecked = chck_Buhler.IsChecked == null ? (bool?)null : !chck_Buhler.IsChecked.GetValueOrDefault();
        }
        
        private void chck_Geminis_IsCheckedChanged(object sender, Telerik.XamarinForms.Primitives.CheckBox.IsCheckedChangedEventArgs e)
        {
            chck_Buhler.IsChecked = chck_Geminis.IsChecked == null ? (bool?)null : !chck_Geminis.IsChecked.GetValueOrDefault();
        }

        /// <summary>
        /// The taken-actions tab shows only while follow-up is checked. The same checkbox decides
        /// at save time whether the actions are sent.
        /// </summary>
        private void chck_Seguimiento_IsCheckedChanged(object sender, Telerik.XamarinForms.Primitives.CheckBox.IsCheckedChangedEventArgs e)
        {
            if (chck_Seguimiento.IsChecked.Value == true)
            {
                tab_AccionesTomadas.IsVisible = true;
            }
            else
            {
                tab_AccionesTomadas.IsVisible = false;
            }
        }

        /// <summary>
        /// Panel visibility follows the checkbox, which also decides whether the observation texts
        /// are saved.
        /// </summary>
        private void chck_Observaciones_IsCheckedChanged(object sender, Telerik.XamarinForms.Primitives.CheckBox.IsCheckedChangedEventArgs e)
        {
            if (chck_Observaciones.IsChecked.Value == true)
            {
                panelObservaciones.IsVisible = true;
            }
            else
            {
                panelObservaciones.IsVisible = false;
            }
        }

        /// <summary>
        /// Builds the save payload from the form and posts it. As in the piece filter, the loader
        /// opens on the main thread with a 300 ms delay first.
        /// </summary>
        private async void btn_Guardar_Clicked(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(new Action(() =>
            {
                PopUpCarga.IsOpen = true;
            }));
            await Task.Delay(300);

            // Attachments go as rows of ruta (file name) and rutaCont (base64 content), and are
            // always included whatever the checkboxes say.
            DataTable dtFicherosAdjuntos = new DataTable();
            dtFicherosAdjuntos.Clear();
            dtFicherosAdjuntos.Columns.Add("ruta", typeof(string));
            dtFicherosAdjuntos.Columns.Add("rutaCont", typeof(string));

            for (int j = 0; j < listaArchivosAdjuntos.Count; j++)
            {
                DataRow toAdd = dtFicherosAdjuntos.NewRow();
                toAdd["ruta"] = listaArchivosAdjuntos[j].nombre;
                toAdd["rutaCont"] = listaArchivosAdjuntos[j].fichero;
                dtFicherosAdjuntos.Rows.Add(toAdd);
            }

            DataTable dtAccionesTomadas = new DataTable();
            dtAccionesTomadas.Clear();
            dtAccionesTomadas.Columns.Add("idOperario", typeof(int));
            dtAccionesTomadas.Columns.Add("accion", typeof(string));
            dtAccionesTomadas.Columns.Add("fecha", typeof(string));

            // Actions are sent only when follow-up is checked, with dates in 24-hour yyyy-MM-dd
            // HH:mm:ss. When it is unchecked, the table still goes with its columns and no rows.
            if (chck_Seguimiento.IsChecked.Value)
            {
                for (int j = 0; j < listaAccionesTomadas.Count; j++)
                {
                    DataRow toAdd = dtAccionesTomadas.NewRow();
                    toAdd["idOperario"] = listaAccionesTomadas[j].idOperario;
                    toAdd["accion"] = listaAccionesTomadas[j].accion;
                    toAdd["fecha"] = listaAccionesTomadas[j].fecha.ToString("yyyy-MM-dd HH:mm:ss");
                    dtAccionesTomadas.Rows.Add(toAdd);
                }
            }

            //idProceso == 1 significa que es Buhler; idProceso == 2 significa que es Géminis
            var idProceso = "1";
            if (chck_Geminis.IsChecked.Value)
            {
                idProceso = "2";
            }

            // Observation texts default to empty strings and are taken from the editors only when
            // the observations box is checked.
            var observaciones1 = "";
            var observaciones2 = "";
            
            if (chck_Observaciones.IsChecked.Value)
            {
                observaciones1 = edt_Observaciones1.Text;
                observaciones2 = edt_Observaciones2.Text;
            }

            // idHo, idTipoIncidencia and gravedad stay -1 when no piece, type or severity is
            // chosen.
            int idHo = -1;

            if(selectedItemPiezaIncidencia != null)
            {
                idHo = selectedItemPiezaIncidencia.idHo;
            }

            int idTipoIncidencia = -1;
            int gravedad = -1;

            if (Combo_TipoIncidencia.SelectedItem != null)
            {
                idTipoIncidencia = ((ItemDiccionarioPerdida)Combo_TipoIncidencia.SelectedItem).idPerdida;
            }
            if (Combo_Gravedad.SelectedItem != null)
            {
                gravedad = ((MyCombo)Combo_Gravedad.SelectedItem).value;
            }

            try
            {
                // crear chooses the endpoint and the id: -1 with Incidencias/crear for a new
                // incident, or idIncidencia with Incidencias/editar. All other constructor
                // arguments are the same in both branches.
                if (crear)
                {
                    IncidenciasResponse newIncidencia = new IncidenciasResponse(-1, GlobalObject.UserData.Id, -1, fechaIncidencia.ToString("yyyy-MM-dd HH:mm:ss"),
                    idProceso, chck_AfectaProduccion.IsChecked.Value, observaciones1, "1950-01-01 00:00:00", false, maquinaActual.id, -1, ntry_Cliente.Text, observaciones2, false, idTipoIncidencia,
                    gravedad, chck_Seguimiento.IsChecked.Value, chck_Observaciones.IsChecked.Value, idHo, dtAccionesTomadas, dtFicherosAdjuntos);

                    string url = GlobalObject.UserData.mainPath + "Incidencias/crear/false";
                    System.Net.Http.HttpRequestMessage request = new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Post, url);
                    var json = JsonConvert.SerializeObject(newIncidencia);
                    request.Content = new StringContent(json);
                    request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

                    var result = await GlobalObject.BypassSendAsync(request);

                    if (result.IsSuccessStatusCode)
                    {
                        // On success the body is read and passed through getTempJson but not used
                        // further; the loader closes and Back pops the page.
                        var jsonResult = await result.Content.ReadAsStringAsync();
                        jsonResult = Webservices.getTempJson(jsonResult);

                        Device.BeginInvokeOnMainThread(new Action(() =>
                        {
                            PopUpCarga.IsOpen = false;
                        }));
                        Back(sender, e);
                    }
                    else
                    {
                        // A non-success status leaves the page open and shows the localized save
                        // error.
                        PopUpCarga.IsOpen = false;
                        await Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.ErrorGuardar, "", LangFile.Aceptar);
                    }
                }
                else
                {
                    IncidenciasResponse editIncidencia = new IncidenciasResponse(idIncidencia, GlobalObject.UserData.Id, -1, fechaIncidencia.ToString("yyyy-MM-dd HH:mm:ss"),
                    idProceso, chck_AfectaProduccion.IsChecked.Value, observaciones1, "1950-01-01 00:00:00", false, maquinaActual.id, -1, ntry_Cliente.Text, observaciones2, false, idTipoIncidencia,
                    gravedad, chck_Seguimiento.IsChecked.Value, chck_Observaciones.IsChecked.Value, idHo, dtAccionesTomadas, dtFicherosAdjuntos);

                    System.Net.Http.HttpRequestMessage request = new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Post, GlobalObject.UserData.mainPath + "Incidencias/editar/false");
                    var json = JsonConvert.SerializeObject(editIncidencia);
                    request.Content = new StringContent(json);
                    request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

                    var result = await GlobalObject.BypassSendAsync(request);

                    if (result.IsSuccessStatusCode)
                    {
                        var jsonResult = await result.Content.ReadAsStringAsync();
                        jsonResult = Webservices.getTempJson(jsonResult);

                        Device.BeginInvokeOnMainThread(new Action(() =>
                        {
                            PopUpCarga.IsOpen = false;
                        }));
                        Back(sender, e);

                    }
                    else
                    {
                        PopUpCarga.IsOpen = false;
                        await Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.ErrorGuardar, "", LangFile.Aceptar);
                    }
                }
            
            }
            catch (HttpRequestException httpEx)
            {
                // A failed HTTP request shows the no-connection message. These specific catch
                // clauses must stay above the general Exception clause, and each one returns after
                // its alert.
                PopUpCarga.IsOpen = false;
                await Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.SinConexion, "", LangFile.Aceptar);
                return;
            }
            catch (TaskCanceledException taskEx)
            {
                // A cancelled task, as raised when a send times out, shows the time-out message.
                PopUpCarga.IsOpen = false;
                await Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.TiempoEsperaAgotado, "", LangFile.Aceptar);
                return;
            }
            catch (Exception error)
            {
                // Any other exception in the save block shows the generic error message.
                PopUpCarga.IsOpen = false;
                await Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.AlgunError, "", LangFile.Aceptar);
                return;
            }
        }

        private void btn_Copiar_Clicked(object sender, EventArgs e)
        {

        }

        private void btn_Cerrar_Clicked(object sender, EventArgs e)
        {

        }

        private void btn_Reabrir_Clicked(object sender, EventArgs e)
        {

        }

        private void btn_Cancelar_Clicked(object sender, EventArgs e)
        {
            // Cancel closes the page without saving anything.
            Back(sender, e);
        }

        public void Back(object sender, EventArgs args)
        {
            // Pops the modal page without awaiting the returned task.
            Application.Current.MainPage.Navigation.PopModalAsync();
        }

        private void CheckBox_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            // Enables the accept button while at least one row has seleccionado set. The cast
            // requires the grid's ItemsSource to be an ObservableCollection<ItemPiezaIncidencia>.
            if (((ObservableCollection<ItemPiezaIncidencia>)gridPiezas.ItemsSource).Where(x => x.seleccionado == true).FirstOrDefault() != null)
            {
                btn_SeleccionarPieza_Aceptar.IsEnabled = true;
            }
            else
            {
                btn_SeleccionarPieza_Aceptar.IsEnabled = false;
            }
        }

        private void btn_SeleccionarPieza_Cancelar_Clicked(object sender, EventArgs e)
        {
            popup_SeleccionarPieza.IsOpen = false;
        }

        private void btn_SeleccionarPieza_Aceptar_Clicked(object sender, EventArgs e)
        {
            // When several rows are ticked, the first in list order is used. Its OF, piece, part
            // and operation fill the labels, it supplies idHo on save, and both popups close.
            var seleccion = ((ObservableCollection<ItemPiezaIncidencia>)gridPiezas.ItemsSource).Where(x => x.seleccionado == true).FirstOrDefault();

            if(seleccion != null)
            {
                lbl_Of.Text = seleccion.numeroOf;
                lbl_Pieza.Text = seleccion.pieza;
                lbl_Parte.Text = seleccion.parte;
                lbl_Operacion.Text = seleccion.operacion;

                selectedItemPiezaIncidencia = seleccion;

                popup_FiltrarPieza.IsOpen = false;
                popup_SeleccionarPieza.IsOpen = false;
            }
        }

        /// <summary>
        /// Lets the user pick one file, reads it whole and stores it with its name, base64-encoded,
        /// in listaArchivosAdjuntos for the save.
        /// </summary>
        private async void AñadirAdjunto_Clicked(object sender, EventArgs e)
        {

            try
            {
                var result = await FilePicker.PickAsync();
                if (result != null)
                {
                    var fileName = result.FileName;
                    var fileStream = await result.OpenReadAsync();

                    // The buffer is sized from fileStream.Length. Stream.Read may return fewer
                    // bytes than asked, so the loop keeps reading at the current offset until the
                    // buffer is full or Read returns 0 at end of stream.
                    var getData = new byte[fileStream.Length];
                    int leidos = 0, leido;
                    while (leidos < getData.Length && (leido = fileStream.Read(getData, leidos, getData.Length - leidos)) > 0) leidos += leido;
                    fileStream.Close();
                    var convData = Convert.ToBase64String(getData);

                    ArchivosAdjuntos toAdd = new ArchivosAdjuntos(fileName, convData);

                    listaArchivosAdjuntos.Add(toAdd);
                }
            }
            catch (Exception ex)
            {
                // The user canceled or something went wrong
            }
        }

        private void EliminarAdjunto_Clicked(object sender, EventArgs e)
        {
            // The remove button carries its row's ArchivosAdjuntos in CommandParameter. A missing
            // or differently typed parameter gives null, and nothing is removed.
            ArchivosAdjuntos it = ((Button)sender).CommandParameter as ArchivosAdjuntos;
            if (it != null)
            {
                listaArchivosAdjuntos.Remove(it);
            }
        }

        private void AñadirAccion_Clicked(object sender, EventArgs e)
        {
            // A new action starts with id -1 and empty text. It is attributed to the signed-in
            // user by id and full name, and stamped with the current local time both as a DateTime
            // and as text.
            AccionesTomadas newItem = new AccionesTomadas(-1, "", GlobalObject.UserData.Id, GlobalObject.UserData.Nombre + " " + GlobalObject.UserData.Apellido1, DateTime.Now, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            listaAccionesTomadas.Add(newItem);
        }

        private void EliminarAccion_Clicked(object sender, EventArgs e)
        {
            // Same CommandParameter pattern as attachments, here for taken actions.
            AccionesTomadas it = ((Button)sender).CommandParameter as AccionesTomadas;
            if (it != null)
            {
                listaAccionesTomadas.Remove(it);
            }
        }

    }
}
