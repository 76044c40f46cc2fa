/*
 * Handles the part of the Turnos page that runs once shifts are chosen: opening machine pages and
 * sending shift clock-in/clock-out changes to the server. irAMaquinas either opens one machine
 * directly over a hidden Maquinas list, or just opens the list. AbrirMaquina2 picks the page for a
 * machine from the panelMaquinas and HmiMaquinas factory dictionaries, and every branch clears the
 * loading overlay and re-enables MaquinasTurnos. UpdateFichajes splits GlobalObject.ListaFichajes
 * into active and finished machines and may stop or resume a preparation through the helpers
 * below. It then posts the lists and shows either conflict alerts or pending notes. Fields such as
 * activos, estado, idMaquinaSeleccionada, objGlobal, paginaMaquinas and tpFechaInicio are shared
 * with the rest of the class.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Telerik.XamarinForms.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FendaFen.Portable.Services;
using FendaFen.Portable.Models;
using FendaFen.Portable.Helpers;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using FendaFen.Portable.Models.MaquinaModels;
using static FendaFen.Portable.Models.MaquinaModel.MaquinaModel;
using FendaFen.Portable.Services.MaquinasService;
using FendaFen.Portable.Models.DistribucionTiempos;
using System.Net.Http.Headers;
using static FendaFen.Portable.Models.GlobalObject;
using Telerik.XamarinForms.DataGrid;
using FendaFen.Portable.Idiomas;

namespace FendaFen.Portable
{
    public partial class Turnos : ContentPage
    {
        async void irAMaquinas()
        {            
            // The loading overlay shows here and is hidden at the end of the list path, or by
            // AbrirMaquina2 on the direct path.
            PopUpCargaStack.IsVisible = true;            
            PopUpCarga.IsVisible = true;
            
            ///////////////////////////////Condiciones de comprobación de tipo de usuario
            bool esResponsable = GlobalObject.UserData.Usuarios_TiposId.Equals("0") || GlobalObject.UserData.Usuarios_TiposId.Equals("1");

            // Opens the machine directly only when exactly one fichaje is visible, the
            // redirigirDirectamenteHMI setting is true and the user type is neither "0" nor "1".
            if (ListaFichajes.visibleLength() == 1 && Convert.ToBoolean(Application.Current.Properties["redirigirDirectamenteHMI"]) && !esResponsable)
            {
                // Stays disabled until one of AbrirMaquina2's branches sets it back to enabled.
                MaquinasTurnos.IsEnabled = false;
                // The direct path always uses the first entry of ListaFichajes.data.
                int idMaquina = GlobalObject.ListaFichajes.data[0].idMaquina;
                // Wraps freshly reloaded machine data as the Parameter of a TappedEventArgs so the
                // tap handler AbrirMaquina can be reused unchanged.
                TappedEventArgs e = new TappedEventArgs(await _maquinaService.recargarDatosMaquina(idMaquina));
                Maquinas mq = new Maquinas(false);
                // The push is not awaited, so the next line takes the top of ModalStack to be this
                // Maquinas page and hides it. The machine page then opens over a hidden list,
                // which AbrirMaquina2 makes visible again.
                Application.Current.MainPage.Navigation.PushModalAsync(mq, false);
                paginaMaquinas = Application.Current.MainPage.Navigation.ModalStack.Last();
                paginaMaquinas.IsVisible = false;
                AbrirMaquina(null, e);

                // Skips the list path, so the overlay stays up until AbrirMaquina2 hides it.
                return;
            }


            // On iOS a "dispose" message goes out through OnDisappearingIOS and again directly
            // before the list page is pushed.
            if (Device.RuntimePlatform == "iOS")
            {
                OnDisappearingIOS();
                MessagingCenter.Send(this, "dispose");
            }
            // List path: the Maquinas page is pushed without a navigation bar and the overlay is
            // cleared right away.
            Maquinas maquinas = new Maquinas(false);
            NavigationPage.SetHasNavigationBar(maquinas, false);    
            Application.Current.MainPage.Navigation.PushModalAsync(maquinas, false);
            PopUpCarga.IsVisible = false;
            PopUpCargaStack.IsVisible = false;
        }

        public void AbrirMaquina(object sender, EventArgs e)
        {
            // The event args must be a TappedEventArgs whose Parameter is a MaquinaData; any other
            // argument makes the cast below fail.
            var eTargetElement = e as Xamarin.Forms.TappedEventArgs;
            MaquinaData maq = (MaquinaData)eTargetElement.Parameter;
            AbrirMaquina2(maq);
        }

        public async void AbrirMaquina2(MaquinaData maq)
        {
            // Checks run in a fixed order: offline station, then a type in neither dictionary,
            // then a type only in HmiMaquinas, then the checks for a type in panelMaquinas.
            if (maq.puestoOffline)
            {
                MaquinaOffline maquina = new MaquinaOffline(maq, null);
                NavigationPage.SetHasNavigationBar(maquina, false);
                OnDisappearingIOS();
                Navigation.PushModalAsync(maquina, false);
                PopUpCargaStack.IsVisible = false;
                PopUpCarga.IsVisible = false;
                MaquinasTurnos.IsEnabled = true;
                paginaMaquinas.IsVisible = true;
                return;
            }

            //Comprobar si hay maquinas que cargar por defecto sin tipo generico
            if (!panelMaquinas.Keys.Contains(maq.tipo_maquina) && !HmiMaquinas.Keys.Contains(maq.tipo_maquina))
            {

                // A type registered in neither dictionary falls back to the plain Maquina page.
                Maquina maquina = new Maquina(maq);
                NavigationPage.SetHasNavigationBar(maquina, false);
                OnDisappearingIOS();
                Navigation.PushModalAsync(maquina, false);
                PopUpCargaStack.IsVisible = false;
                PopUpCarga.IsVisible = false;
                MaquinasTurnos.IsEnabled = true;
                paginaMaquinas.IsVisible = true;                
                return;
            }
            
            //Comprobar si hay maquinas por defecto que cargar controlador generico HMI
            if (!panelMaquinas.Keys.Contains(maq.tipo_maquina) && HmiMaquinas.Keys.Contains(maq.tipo_maquina))
            {
                // HmiMaquinas maps a machine type to a factory that builds its HMI page from the
                // MaquinaData.
                var pagina = HmiMaquinas[maq.tipo_maquina](maq);
                NavigationPage.SetHasNavigationBar(pagina, false);
                OnDisappearingIOS();
                Navigation.PushModalAsync(pagina, false);
                PopUpCargaStack.IsVisible = false;
                PopUpCarga.IsVisible = false;
                MaquinasTurnos.IsEnabled = true;
                paginaMaquinas.IsVisible = true;
                return;
            }

            //Comprobar si la maquina es de tipo generico
            bool esResponsable = GlobalObject.UserData.Usuarios_TiposId.Equals("0") || GlobalObject.UserData.Usuarios_TiposId.Equals("1");
            // permisosMaquinasL is read at the same index as idMaquinasL, so the two lists run in
            // parallel by machine.
            int indexMaquina = GlobalObject.UserData.idMaquinasL.IndexOf(maq.id);
            // Application.Current.Properties must hold an "Interface" entry, otherwise this lookup
            // throws.
            string levelinterfaz = Application.Current.Properties["Interface"].ToString();
            // Because && short-circuits, the permission list is read only when the interface is
            // "Write" and the machine's fichaje is active. The shift counts as started only if the
            // permission is also RealizadorYCodigos.
            bool turnoIniciado = levelinterfaz.Equals("Write") && GlobalObject.ListaFichajes.activo(maq) && GlobalObject.UserData.permisosMaquinasL[indexMaquina] == (int)TipoPermisoOperario.RealizadorYCodigos;

            //Tiempo mas de 8h entrar en modo hmi del usuario
            if (!esResponsable)
            {
                //Obtener las horas de los ultimos fichajes
                TurnosService turnoService = new TurnosService();
                // Asks the server how many hours have passed since this operator's last fichaje on
                // this machine.
                int horasDesdeUltimoFichaje = await turnoService.getHorasUltimoFichaje(maq.id, GlobalObject.UserData.numOperario);

                // For a non-responsable with no started shift, 9 hours opens the HMI page, while
                // exactly 8 falls through to the standard panel.
                if (!turnoIniciado && horasDesdeUltimoFichaje > 8)
                {
                    // The type reaching this point is registered in panelMaquinas, so this lookup
                    // also needs it registered in HmiMaquinas.
                    var pagina = HmiMaquinas[maq.tipo_maquina](maq);
                    NavigationPage.SetHasNavigationBar(pagina, false);
                    OnDisappearingIOS();
                    Navigation.PushModalAsync(pagina, false);
                    PopUpCargaStack.IsVisible = false;
                    PopUpCarga.IsVisible = false;
                    MaquinasTurnos.IsEnabled = true;
                    paginaMaquinas.IsVisible = true;
                    return;
                }
            }

            //Comprobaciones completadas Maquina estandar
            var maquinaNormal = panelMaquinas[maq.tipo_maquina](maq);
            // Standard case: a responsable, or an operator with a started shift or with 8 hours or
            // less since the last fichaje, gets the panelMaquinas page.
            NavigationPage.SetHasNavigationBar(maquinaNormal, false);
            OnDisappearingIOS();
            Navigation.PushModalAsync(maquinaNormal, false);
            PopUpCargaStack.IsVisible = false;
            PopUpCarga.IsVisible = false;
            MaquinasTurnos.IsEnabled = true;
            paginaMaquinas.IsVisible = true;
            return;

        }

        /// <summary>
        /// obj is the start/end button. When it is null, the method stops after handling notes, so
        /// no messages are sent and no button color changes.
        /// </summary>
        public async Task UpdateFichajes(Button obj = null)
        {
            // activos is a field reset on each call; the other lists are local and are sent in the
            // request.
            activos = new List<int>();
            List<int> terminados = new List<int>();
            List<string> notas = new List<string>();
            List<int> idMaquinas = new List<int>();
            int maquinaResponsable = -1;
            int idMaquinaEmpezarTurno = -1;

            // One pass over all fichajes fills the lists and finds the machine the user is leaving
            // and the machine the user is starting.
            for (var i = 0; i < GlobalObject.ListaFichajes.data.Count; i++)
            {
                if (GlobalObject.ListaFichajes.data[i].activo)
                {
                    activos.Add(GlobalObject.ListaFichajes.data[i].idMaquina);
                }
                else
                {
                    terminados.Add(GlobalObject.ListaFichajes.data[i].idMaquina);
                }

                //Comprobacion de operario              

                //Responsable
                if (!String.IsNullOrEmpty(GlobalObject.ListaFichajes.data[i].operario) && GlobalObject.ListaFichajes.data[i].operario != " " &&
                    GlobalObject.ListaFichajes.data[i].operario.Contains(GlobalObject.UserData.Nombre) &&
                GlobalObject.ListaFichajes.data[i].operario.Contains(GlobalObject.UserData.Apellido1) && !GlobalObject.ListaFichajes.data[i].activo)
                {
                    // The last finished fichaje whose operario text contains the user's first name
                    // and first surname wins, marking the machine whose preparation may be
                    // stopped.
                    maquinaResponsable = GlobalObject.ListaFichajes.data[i].idMaquina;
                }

                //Operario
                if (String.IsNullOrEmpty(GlobalObject.ListaFichajes.data[i].operario) || GlobalObject.ListaFichajes.data[i].operario == " " ||
                        !GlobalObject.ListaFichajes.data[i].operario.Contains(GlobalObject.UserData.Nombre) ||
                        !GlobalObject.ListaFichajes.data[i].operario.Contains(GlobalObject.UserData.Apellido1))
                {
                    if (GlobalObject.ListaFichajes.data[i].activo)
                    {
                        // The last active fichaje whose operario is empty, a single space or does
                        // not name the user wins, marking the machine where a pending preparation
                        // may be resumed.
                        idMaquinaEmpezarTurno = GlobalObject.ListaFichajes.data[i].idMaquina;
                    }
                }

                //Generar Las notas
                notas.Add(GlobalObject.ListaFichajes.data[i].nota);
                // notas and idMaquinas are filled at the same index for each fichaje, so they stay
                // aligned.
                idMaquinas.Add(GlobalObject.ListaFichajes.data[i].idMaquina);

            }

            try
            {
                // Stops a running preparation only when the pararPreparacionAlTerminarTurno
                // setting is true and a finished machine was found. Process type 3 is the one
                // ContinuarPreparacion starts as Preparacion.
                if (Convert.ToBoolean(Application.Current.Properties["pararPreparacionAlTerminarTurno"]) && maquinaResponsable > 0)
                {
                    ObservableCollection<OperacionManual> operacionManual = await _operacionesService.Get_Ultima_OperacionManual_ByIdMaquina(maquinaResponsable);
                    if (operacionManual != null && operacionManual.Count() > 0)
                    {
                        OperacionManual maquinaActual = operacionManual[0];

                        if (maquinaActual.idProcesos_Tipo == 3)
                        {
                            await PararPreparacion(maquinaActual);
                        }
                    }                    
                }
            }
            catch (Exception e)
            {
                // The error is only logged, so the fichajes are still sent to the server.
                Console.WriteLine("ERROR UpdateFichajes: " + e.Message);
            }
            //Comprobar si se debe continuar con preparacion pendiente
            await ComprobarPreparacionPendiente(idMaquinaEmpezarTurno);

            //Actualizar Fichajes
            string url = GlobalObject.UserData.mainPath + "FichajesApp/updateFichajes";
            // The body carries the user id, operator number, active ids, finished ids, the aligned
            // ids and notes, false and an empty string.
            var content = new StringContent(JsonConvert.SerializeObject(new CrearTipoFichajesRequest(GlobalObject.UserData.Id, GlobalObject.UserData.numOperario, activos, terminados, idMaquinas, notas, false, "")));

            content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

            var respuesta = await GlobalObject.BypassSendAsync(new HttpRequestMessage(HttpMethod.Post, url) { Content = content });
            if (respuesta.IsSuccessStatusCode)
            {
                string result = await respuesta.Content.ReadAsStringAsync();
                // iniciandoTurno is cleared on both the success path and the error path.
                iniciandoTurno = false;
                // A response naming "activoOtro" means other operators hold some of the requested
                // machines.
                if (result.Contains("activoOtro"))
                {
                    // Entries are machine;operator;operatorNumber, separated by commas. For
                    // example, {"data":"activoOtroM1;Op;12,M2;Op2;15,"} gives "M1;Op;12" and
                    // "M2;Op2;15".
                    List<string> valores = result.Replace("{\"data\":\"activoOtro", "").Replace("\"}", "").TrimEnd(',').Split(',').ToList();

                    numoperarios = new List<int>();

                    string aviso = LangFile.TurnoActivo + " ";

                    for (var i = 0; i < valores.Count; i++)
                    {
                        string operario = valores[i].Split(';')[1];
                        string avisoMaquina = aviso + valores[i].Split(';')[0] + " " + LangFile.Por + " " + operario;
                        avisoMaquina = avisoMaquina + " " + LangFile.CerrarAOtro;

                        try
                        {
                            // A number that fails to parse is logged and skipped, so numoperarios
                            // can have fewer entries than valores.
                            numoperarios.Add(int.Parse(valores[i].Split(';')[2]));
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("Error en Turnos ln 139: " + e.Message);
                        }

                        nombreAux = valores[i].Split(';')[0];
                        // Looks up the fichaje by machine name; the name must match an entry or
                        // the index is -1 and the next line throws.
                        indexAux = GlobalObject.ListaFichajes.data.FindIndex(x => x.nombre.Equals(nombreAux));
                        // Clearing both activo and activoTemp shows the conflicting machine as not
                        // active locally.
                        GlobalObject.ListaFichajes.data[indexAux].activo = false;
                        GlobalObject.ListaFichajes.data[indexAux].activoTemp = false;
                        // The lambda below runs later on the main thread and indexAux is
                        // overwritten on the next iteration, so the index is copied into a local
                        // first.
                        int indexMaquina = indexAux;

                        // One alert is shown per conflicting machine, run on the UI thread.
                        Device.BeginInvokeOnMainThread(() => {
                            alertaTurnoOccupado(indexMaquina, avisoMaquina, operario, terminados, idMaquinas, notas);
                        });
                    }
                }
                else
                {
                    // The data field arrives as a JSON array inside a string. Removing backslashes
                    // and the quotes around the brackets turns {"data":"[{\"texto\":\"x\"}]"} into
                    // {"data":[{"texto":"x"}]}, which listaNotasMaquinas can deserialize.
                    string r = result.Replace("\\", "");
                    r = r.Replace("]\"", "]");
                    r = r.Replace("\"[", "[");

                    listaNotas = new listaNotasMaquinas();

                    try
                    {
                        // A parse failure is swallowed and leaves the empty listaNotas created
                        // above.
                        listaNotas = JsonConvert.DeserializeObject<listaNotasMaquinas>(r);
                    }
                    catch
                    {
                    }

                    if (listaNotas.data == null || listaNotas.data.Count <= 0)
                    {
                        // With no notes, the "fichajes" property is set to "1".
                        Application.Current.Properties["fichajes"] = "1";
                    }
                    else
                    {
                        // AlertasNotas is async void, so ForEach starts one alert per note without
                        // waiting for earlier ones to close.
                        listaNotas.data.ToList().ForEach(AlertasNotas);
                    }


                    if (obj == null) { return; }

                    //para desasignar operario
                    if (estado.Equals("fin"))
                    {
                        // The estado field decides which message goes out for
                        // idMaquinaSeleccionada: "fin" sends comprobarMaquina, "ini" sends
                        // desasignarOperario.
                        MessagingCenter.Send(this, "comprobarMaquina", idMaquinaSeleccionada);
                    }

                    //para asignar operario
                    if (estado.Equals("ini"))
                    {
                        //aqui te cojo el id de la maquina que comprobar
                        MessagingCenter.Send(this, "desasignarOperario", idMaquinaSeleccionada);
                    }

                    // The button's text and color come from the textoEstado and colorEstado
                    // lookups keyed by estado.
                    cambiarColorBoton(estado);
                }
            }
            else
            {
                // A non-success status is logged and shown as an alert on the UI thread.
                logs.log("turnos", "Error respuesta al actualizar los fichajes de las maquinas!, code: " + respuesta.StatusCode);
                Device.BeginInvokeOnMainThread(() => {
                    DisplayAlert("Error", LangFile.ErrorRespuesta, LangFile.Aceptar);
                });
                iniciandoTurno = false;
            }

        }

        /// <summary>
        /// Offers to resume the last manual operation on the starting machine when it is a type-3
        /// preparation flagged continuar. Accepting restarts it and declining reports that choice
        /// to the server by machine id.
        /// </summary>
        private async Task ComprobarPreparacionPendiente(int idMaquinaEmpezarTurno)
        {
            try
            {
                if (Convert.ToBoolean(Application.Current.Properties["pararPreparacionAlTerminarTurno"]) && idMaquinaEmpezarTurno > 0)
                {
                    ObservableCollection<OperacionManual> operacionManual = await _operacionesService.Get_Ultima_OperacionManual_ByIdMaquina(idMaquinaEmpezarTurno);
                    if (operacionManual != null && operacionManual.Count() > 0)
                    {
                        OperacionManual maquinaActual = operacionManual[0];

                        if (maquinaActual.idProcesos_Tipo == 3 && maquinaActual.continuar)
                        {
                            bool continuarPreparacion = await DisplayAlert("", LangFile.DeseaComenzarConPreparacionAnterior + maquinaActual.secuencia + " - " + maquinaActual.nombreOperacion + "?", LangFile.Aceptar, LangFile.Cancelar);
                            if (continuarPreparacion)
                            {
                                await ContinuarPreparacion(maquinaActual);
                            }
                            else
                            {
                                await UpdateContinuarConPreparacion(maquinaActual);
                            }
                        }
                    }
                }                    
            }
            catch (Exception e)
            {
                // Errors are logged with the same prefix as UpdateFichajes and do not stop the
                // caller.
                Console.WriteLine("ERROR UpdateFichajes: " + e.Message);
            }
        }

        /// <summary>
        /// Records a stop state for a preparation: distribution quantities are updated first, then
        /// the machine is set to Parada. Offline stations also get their preparation split.
        /// </summary>
        private async Task PararPreparacion(OperacionManual maquinaActual)
        {
            try
            {
                DateTime fechaFin = new DateTime(1950, 1, 1, 0, 0, 0);
                DateTime fechaIni = DateTime.Now;
                // "-1" is sent as the process type unless the station is offline, where "1" is
                // sent.
                string tipoProceso = "-1";

                await _operacionesService.Update_CantidadesDistribucion_By_idOperacionManual(maquinaActual.idOperacionManual);

                if (maquinaActual.puestoOffline)
                {
                    tipoProceso = "1";
                }

                // A "-" in the numeroSerieHP, coladaHP or loteHP fields is sent as an empty
                // string.
                string numeroSerieHP = maquinaActual.numeroSerieHP == "-" ? "" : maquinaActual.numeroSerieHP;
                string coladaHP = maquinaActual.coladaHP == "-" ? "" : maquinaActual.coladaHP;
                string loteHP = maquinaActual.loteHP == "-" ? "" : maquinaActual.loteHP;

                //preparaMaquina= false para que no inicie el preparar maquina
                await _maquinaService.asignarEstado(maquinaActual.idMaquina, tipoProceso, LangFile.Parada, fechaFin, fechaIni, maquinaActual.idOperacion.ToString(), "-1", maquinaActual.idProceso.ToString(), maquinaActual.nombrePrograma, maquinaActual.puestoOffline,"-1", DateTime.Now, 4, false, null, numeroSerieHP, coladaHP, loteHP, true);

                if (maquinaActual.puestoOffline)
                {
                    // Only offline stations split the preparation, with AsignarOperacion false,
                    // using the operation's own start date and the current user's operator number.
                    PartirPreparacionMultiple partirPreparacionMultiple = new PartirPreparacionMultiple();
                    partirPreparacionMultiple.IdOperacionManual = maquinaActual.idOperacionManual;
                    partirPreparacionMultiple.IdMaquina = maquinaActual.idMaquina;
                    partirPreparacionMultiple.IdOperacion = maquinaActual.idOperacion;
                    partirPreparacionMultiple.IdHistorico_operaciones = maquinaActual.idHistoricoOperaciones;
                    partirPreparacionMultiple.Fechaini = maquinaActual.fechaIni;
                    partirPreparacionMultiple.IdOperario = GlobalObject.UserData.numOperario;
                    partirPreparacionMultiple.AsignarOperacion = false;

                    await _operacionesService.PartirPreparaciónMultiple(partirPreparacionMultiple);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
        }

        /// <summary>
        /// Restarts the preparation state (process type "3") on the machine with its previous
        /// operation and program.
        /// </summary>
        private async Task ContinuarPreparacion(OperacionManual maquinaActual)
        {
            try
            {
                DateTime fechaFin = new DateTime(1950, 1, 1, 0, 0, 0);
                // The start date comes from the start combo, via handle_cambio_tipo, only when
                // TipoInicioSesion is "1". Otherwise the same fixed date used as the end date is
                // sent.
                DateTime fechaIni = tpFechaInicio;
                if (Application.Current.Properties["TipoInicioSesion"].ToString() != "1")
                {
                    fechaIni = new DateTime(1950, 1, 1, 0, 0, 0);
                }

                string numeroSerieHP = maquinaActual.numeroSerieHP == "-" ? "" : maquinaActual.numeroSerieHP;
                string coladaHP = maquinaActual.coladaHP == "-" ? "" : maquinaActual.coladaHP;
                string loteHP = maquinaActual.loteHP == "-" ? "" : maquinaActual.loteHP;

                // fechaIni is passed twice, once as the start date and once as the later date
                // argument.
                await _maquinaService.asignarEstadoAnterior(maquinaActual.idMaquina, "3", LangFile.Preparacion, fechaFin, fechaIni, maquinaActual.idOperacion.ToString(), "-1", "-1", maquinaActual.nombrePrograma, maquinaActual.puestoOffline,"0", fechaIni, 4, false, null, numeroSerieHP, coladaHP, loteHP,true);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
        }

        /// <summary>
        /// Any failure of this server call is only logged.
        /// </summary>
        private async Task UpdateContinuarConPreparacion(OperacionManual maquinaActual)
        {
            try
            {
                await _operacionesService.UpdateContinuarConPreparacion(maquinaActual.idMaquina);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
        }

        /// <summary>
        /// Marking a note as read posts the note item back to the server; choosing Ignorar sends
        /// nothing.
        /// </summary>
        async void AlertasNotas(itemNotasMaquinas item)
        {
            if (await DisplayAlert(LangFile.Nota, item.texto, LangFile.MarcarLeido, LangFile.Ignorar))
            {
                var url = GlobalObject.UserData.mainPath + "FichajesApp/marcarNotaComoLeida";
                var content = new StringContent(JsonConvert.SerializeObject(item));

                content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                await GlobalObject.BypassSendAsync(new HttpRequestMessage(HttpMethod.Post, url) { Content = content });

            }
        }

        public void AceptarSeleccionTurnos(object sender, EventArgs e)
        {
            // irAMaquinas is async void, so this handler returns before navigation finishes.
            irAMaquinas();
        }

        public void cambiarColorBoton(string estado)
        {
            // "Error" replaces only a null text for the state; the color is read from colorEstado
            // with no fallback.
            objGlobal.Text = textoEstado[estado] ?? "Error";
            objGlobal.BackgroundColor = colorEstado[estado];
        }

        private void OnDisappearingIOS()
        {
            // Sends the same "dispose" message as OnDisappearing so it can be fired before a modal
            // page is pushed.
            MessagingCenter.Send(this, "dispose");
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            MessagingCenter.Send(this, "dispose");
        }

        void handle_cambio_tipo(object sender, EventArgs e)
        {
            var sel = (comboFechas)comboFechaIni.SelectedItem;
            // The chosen start date is kept in tpFechaInicio, which ContinuarPreparacion reads.
            tpFechaInicio = sel.fecha;
        }
        void handle_cambio_tipo_fin(object sender, EventArgs e)
        {
            var sel = (comboFechas)comboFechaFin.SelectedItem;

            // The chosen end date is kept in tpFechaFin.
            tpFechaFin = sel.fecha;
        }

        private async void clickRadButtonIniciarTerminarTurno()
        {
            // A short delay runs before reading the list's ItemsSource, and nothing happens when
            // the list is empty.
            await Task.Delay(100);
            var turno = MaquinaslogueableslistView.ItemsSource.Cast<itemFichajeMaquinas>().FirstOrDefault();
            if (turno != null)
            {
                RadButton radButton = GetFirstButtonFromVisualTree();
                // Passes a button built from the item template, not the one on screen, with true
                // as the last argument.
                IniciarTerminarTurno_Clicked_Auxiliar(radButton, EventArgs.Empty, true);
            }
        }

        /// <summary>
        /// Builds a new instance of the item template for each item until one contains
        /// RadButtonIniciarTerminarTurno. It binds that button to the item and returns it, or
        /// returns null when ItemsSource is empty.
        /// </summary>
        private RadButton GetFirstButtonFromVisualTree()
        {
            foreach (var item in MaquinaslogueableslistView.ItemsSource)
            {
                var currentView = MaquinaslogueableslistView.ItemTemplate.CreateContent() as Grid;
                var titleLabel = currentView.FindByName<RadButton>("RadButtonIniciarTerminarTurno");
                if (titleLabel != null)
                {
                    titleLabel.BindingContext = item;
                    return titleLabel;
                }
            }
            return null;
        }
    }
}
