/*
 * Handles the actions of a page that lists a machine's executed processes and losses. It filters
 * the grid through two switches, rewrites the selected rows after an observation or an order is
 * picked, marks selected rows as repeated on the server, opens modal pages to assign an operator,
 * a loss or an order, and closes the page. The shared list listaEjecutados.data is what each
 * action works on. Most handlers first reload it from the grid's ItemsSource, then act on the
 * items whose seleccionado flag is set. filtrarPerdidas only appends to
 * listaEjecutadosItemsSource, so callers clear that collection first. Switch states and some flags
 * are stored in Application.Current.Properties, and the PopUpCarga overlay is shown while an
 * action runs.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Collections.ObjectModel;
using System.Linq;
using Newtonsoft.Json;
using Plugin.LocalNotifications;
using Telerik.XamarinForms.DataGrid;
using FendaFen.Portable.Idiomas;
using FendaFen.Portable.Models;
using FendaFen.Portable.Models.PerdidasModel;
using Xamarin.Essentials;
using Plugin.Connectivity;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FendaFen.Portable.Models.AsignarOFModel;

namespace FendaFen.Portable
{
    public partial class Perdidas : ContentPage
    {
        /// <summary>
        /// Walks every item of listaEjecutados.data and appends the matching ones to
        /// listaEjecutadosItemsSource. With SoloParadas, items of type 2, 6, 7 or 8 that still need
        /// justification are added with visible false. With SoloEjecuciones, items of type 1 or 3
        /// are added with visible true. With both switches off, every item is added with visible
        /// true. Example: both switches on and a type 6 item with justificar false matches neither
        /// branch, so it gets visible false and is left out.
        /// </summary>
        private void filtrarPerdidas(bool SoloParadas, bool SoloEjecuciones)
        {

            // With nothing loaded yet, the method returns and leaves the target collection as it
            // was.
            if (listaEjecutados == null)
                return;

            if (listaEjecutados.data == null)
                return;


            for (int i = 0; i < listaEjecutados.data.Count; i++)
            {
                // Tracks whether the current item was already appended, so no later branch adds it
                // a second time or marks it hidden.
                bool agregado = false;

                if (SoloParadas)
                {
                    if (listaEjecutados.data[i].idTipoProceso == 2 || listaEjecutados.data[i].idTipoProceso == 6
                        || listaEjecutados.data[i].idTipoProceso == 7 || listaEjecutados.data[i].idTipoProceso == 8)
                    {
                        if (listaEjecutados.data[i].justificar == true)
                        {
                            // The same item instance goes into both collections, so visible and
                            // seleccionado set here are seen through either one.
                            listaEjecutados.data[i].visible = false;
                            listaEjecutadosItemsSource.Add(listaEjecutados.data[i]);
                            agregado = true;
                        }
                    }
                }

                // Runs only if the stop branch did not take the item. An item whose type is not 1
                // or 3 falls through to the final branch.
                if (!agregado && SoloEjecuciones)
                {
                    if (listaEjecutados.data[i].idTipoProceso == 1 || listaEjecutados.data[i].idTipoProceso == 3)
                    {
                        listaEjecutados.data[i].visible = true;
                        listaEjecutadosItemsSource.Add(listaEjecutados.data[i]);
                        agregado = true;
                    }
                }

                if (!agregado)
                {
                    // Both switches off means no filter at all. With either switch on, any item no
                    // branch took stays out of the grid.
                    if (!SoloParadas && !SoloEjecuciones)
                    {
                        listaEjecutados.data[i].visible = true;
                        listaEjecutadosItemsSource.Add(listaEjecutados.data[i]);
                    }
                    else
                    {
                        listaEjecutados.data[i].visible = false;
                    }
                }

                // Clears the selection on every source item, so nothing stays selected after a
                // refilter.
                listaEjecutados.data[i].seleccionado = false;

                // Indexes the target collection with the source index, which can run ahead of the
                // target's length once items are skipped. In that case the last appended item is
                // cleared instead, and nothing is touched while the target is empty. Example: at i
                // = 3 with only 2 items appended, the item at index 1 is cleared.
                if (i< listaEjecutadosItemsSource.Count)
                {
                    listaEjecutadosItemsSource[i].seleccionado = false;
                }
                else if(listaEjecutadosItemsSource.Count > 0)
                {
                    listaEjecutadosItemsSource[listaEjecutadosItemsSource.Count-1].seleccionado = false;
                }
            }
        }

        /// <summary>
        /// Stores the new state of the stops switch, then rebuilds the grid using this switch and
        /// the current state of the executions switch.
        /// </summary>
        public void onclickMostrarParadas(object sender, EventArgs e)
        {
            var toggle = (Switch)sender;
            Application.Current.Properties["MostrarParadas"] = toggle.IsToggled;
            // The value is already in the Properties dictionary. The save is not awaited and runs
            // on its own.
            Application.Current.SavePropertiesAsync();

            // The clear is needed because filtrarPerdidas only appends. Without it, each toggle
            // would duplicate rows.
            listaEjecutadosItemsSource.Clear();

            filtrarPerdidas(toggle.IsToggled, ToggleMostrarEjecuciones.IsToggled);
        }
        /// <summary>
        /// Mirrors onclickMostrarParadas for the executions switch. It stores the executions value
        /// and pairs it with the current stops switch.
        /// </summary>
        public void onclickMostrarEjecuciones(object sender, EventArgs e)
        {
            var toggle = (Switch)sender;
            Application.Current.Properties["MostrarEjecuciones"] = toggle.IsToggled;
            Application.Current.SavePropertiesAsync();

            listaEjecutadosItemsSource.Clear();

            filtrarPerdidas(ToggleMostrarParadas.IsToggled, toggle.IsToggled);
        }

        /// <summary>
        /// For each selected item, writes the given observation into descripcion, marks it as
        /// justified, and rebuilds the split two-line display texts. The fields rebuilt are refOF,
        /// descripcion, nombrePrograma, numeroPlano and parte. Every one of these strings is read
        /// through .Length, so none may be null on a selected item.
        /// </summary>
        public void UpdateItemSourceObservacion(string observacion)
        {
            for(int i = 0; i < listaEjecutados.data.Count; i++)
            {
                if (listaEjecutados.data[i].seleccionado)
                {
                    listaEjecutados.data[i].descripcion = observacion;
                    // Clearing justificar is what later takes the item out of the stops filter and
                    // out of the unjustified check in Back.
                    listaEjecutados.data[i].justificar = false;

                    // The flag is written and saved once for each selected item. The value is the
                    // same every time.
                    Application.Current.Properties["perdidaJustificada"] = true;
                    Application.Current.SavePropertiesAsync();

                    //Añadido para ver descripcion de una sola ojeada con varios saltos de linea
                    if (listaEjecutados.data[i].refOF.Length > 10)
                    {
                        // refOF is split into lines of up to 10 characters. Past 20 characters,
                        // the second line is cut to 10 and gets "...". Example: a 25-character
                        // refOF gives characters 0–9 and then 10–19 followed by "...". Unlike the
                        // other fields, refOF never gets a hyphen.
                        listaEjecutados.data[i].refOFPrimeraLinea = listaEjecutados.data[i].refOF.Substring(0, 10);
                        if (listaEjecutados.data[i].refOF.Length > 20)
                        {
                            listaEjecutados.data[i].refOFSegundaLinea = listaEjecutados.data[i].refOF.Substring(10, 10) + "...";
                        }
                        else
                        {
                            listaEjecutados.data[i].refOFSegundaLinea = listaEjecutados.data[i].refOF.Substring(10, listaEjecutados.data[i].refOF.Length - 10);
                        }
                    }
                    else
                    {
                        listaEjecutados.data[i].refOFPrimeraLinea = listaEjecutados.data[i].refOF;
                        listaEjecutados.data[i].refOFSegundaLinea = "";
                    }
                    // descripcion uses 8-character lines. Example: a 12-character text gives the
                    // first 8 characters and then the last 4, and one of 20 characters gives 8,
                    // then 8 plus "...".
                    if (listaEjecutados.data[i].descripcion.Length > 8)
                    {
                        listaEjecutados.data[i].descripcionPrimeraLinea = listaEjecutados.data[i].descripcion.Substring(0, 8);
                        if (listaEjecutados.data[i].descripcion.Length > 16)
                        {
                            listaEjecutados.data[i].descripcionSegundaLinea = listaEjecutados.data[i].descripcion.Substring(8, 8) + "...";
                        }
                        else
                        {
                            listaEjecutados.data[i].descripcionSegundaLinea = listaEjecutados.data[i].descripcion.Substring(8, listaEjecutados.data[i].descripcion.Length - 8);
                        }
                        // A hyphen is appended to the first line when PonerleGuionPalabraDosLineas
                        // returns true for the two pieces. The first line can then be one
                        // character longer than its limit.
                        if (PonerleGuionPalabraDosLineas(listaEjecutados.data[i].descripcionPrimeraLinea, listaEjecutados.data[i].descripcionSegundaLinea))
                        {
                            listaEjecutados.data[i].descripcionPrimeraLinea += "-";
                        }

                    }
                    else
                    {
                        listaEjecutados.data[i].descripcionPrimeraLinea = listaEjecutados.data[i].descripcion;
                        listaEjecutados.data[i].descripcionSegundaLinea = "";
                    }
                    // nombrePrograma uses 15-character lines, but past 30 characters only 14 go on
                    // the second line before "...". Example: a 40-character name gives characters
                    // 0–14 and then 15–28 followed by "...".
                    if (listaEjecutados.data[i].nombrePrograma.Length > 15)
                    {
                        listaEjecutados.data[i].nombreProgramaPrimeraLinea = listaEjecutados.data[i].nombrePrograma.Substring(0, 15);
                        if (listaEjecutados.data[i].nombrePrograma.Length > 30)
                        {
                            listaEjecutados.data[i].nombreProgramaSegundaLinea = listaEjecutados.data[i].nombrePrograma.Substring(15, 14) + "...";
                        }
                        else
                        {
                            listaEjecutados.data[i].nombreProgramaSegundaLinea = listaEjecutados.data[i].nombrePrograma.Substring(15, listaEjecutados.data[i].nombrePrograma.Length - 15);
                        }
                        if (PonerleGuionPalabraDosLineas(listaEjecutados.data[i].nombreProgramaPrimeraLinea, listaEjecutados.data[i].nombreProgramaSegundaLinea))
                        {
                            listaEjecutados.data[i].nombreProgramaPrimeraLinea += "-";
                        }
                    }
                    else
                    {
                        listaEjecutados.data[i].nombreProgramaPrimeraLinea = listaEjecutados.data[i].nombrePrograma;
                        listaEjecutados.data[i].nombreProgramaSegundaLinea = "";
                    }
                    // numeroPlano follows the same 15/14 split and hyphen rule as nombrePrograma.
                    if (listaEjecutados.data[i].numeroPlano.Length > 15)
                    {
                        listaEjecutados.data[i].numeroPlanoPrimeraLinea = listaEjecutados.data[i].numeroPlano.Substring(0, 15);
                        if (listaEjecutados.data[i].numeroPlano.Length > 30)
                        {
                            listaEjecutados.data[i].numeroPlanoSegundaLinea = listaEjecutados.data[i].numeroPlano.Substring(15, 14) + "...";
                        }
                        else
                        {
                            listaEjecutados.data[i].numeroPlanoSegundaLinea = listaEjecutados.data[i].numeroPlano.Substring(15, listaEjecutados.data[i].numeroPlano.Length - 15);
                        }
                        if (PonerleGuionPalabraDosLineas(listaEjecutados.data[i].numeroPlanoPrimeraLinea, listaEjecutados.data[i].numeroPlanoSegundaLinea))
                        {
                            listaEjecutados.data[i].numeroPlanoPrimeraLinea += "-";
                        }
                    }
                    else
                    {
                        listaEjecutados.data[i].numeroPlanoPrimeraLinea = listaEjecutados.data[i].numeroPlano;
                        listaEjecutados.data[i].numeroPlanoSegundaLinea = "";
                    }
                    // When Ocultar_Parte is true, the parte display fields keep whatever values
                    // they had.
                    if (!Ocultar_Parte)
                    {
                        // parte uses 12-character lines. Past 24 characters, 11 characters go on
                        // the second line plus "...". Example: a 30-character part gives
                        // characters 0–11 and then 12–22 followed by "...".
                        if (listaEjecutados.data[i].parte.Length > 12)
                        {
                            listaEjecutados.data[i].partePrimeraLinea = listaEjecutados.data[i].parte.Substring(0, 12);
                            if (listaEjecutados.data[i].parte.Length > 24)
                            {
                                listaEjecutados.data[i].parteSegundaLinea = listaEjecutados.data[i].parte.Substring(12, 11) + "...";
                            }
                            else
                            {
                                listaEjecutados.data[i].parteSegundaLinea = listaEjecutados.data[i].parte.Substring(12, listaEjecutados.data[i].parte.Length - 12);
                            }
                            if (PonerleGuionPalabraDosLineas(listaEjecutados.data[i].partePrimeraLinea, listaEjecutados.data[i].parteSegundaLinea))
                            {
                                listaEjecutados.data[i].partePrimeraLinea += "-";
                            }
                        }
                        else
                        {
                            listaEjecutados.data[i].partePrimeraLinea = listaEjecutados.data[i].parte;
                            listaEjecutados.data[i].parteSegundaLinea = "";
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies the chosen order's reference, piece name, part name and program name onto each
        /// selected item, then rebuilds the same two-line texts as UpdateItemSourceObservacion.
        /// Unlike that method, it leaves justificar and the stored properties untouched. The
        /// strings coming from selectedOF must be non-null because their lengths are read right
        /// after.
        /// </summary>
        public void UpdateItemSourceOF(OFsResponse selectedOF)
        {
            for (int i = 0; i < listaEjecutados.data.Count; i++)
            {
                if (listaEjecutados.data[i].seleccionado)
                {

                    listaEjecutados.data[i].refOF = selectedOF.refOF;
                    // The order's piece name goes into numeroPlano, so the drawing-number columns
                    // show the piece name from now on.
                    listaEjecutados.data[i].numeroPlano = selectedOF.nombrePieza;
                    listaEjecutados.data[i].parte = selectedOF.nombreParte;
                    listaEjecutados.data[i].nombrePrograma = selectedOF.nombrePrograma;


                    //Añadido para ver descripcion de una sola ojeada con varios saltos de linea
                    if (listaEjecutados.data[i].refOF.Length > 10)
                    {
                        // Same split rule as the observation path: lines of 10 characters, with
                        // "..." once refOF passes 20 characters.
                        listaEjecutados.data[i].refOFPrimeraLinea = listaEjecutados.data[i].refOF.Substring(0, 10);
                        if (listaEjecutados.data[i].refOF.Length > 20)
                        {
                            listaEjecutados.data[i].refOFSegundaLinea = listaEjecutados.data[i].refOF.Substring(10, 10) + "...";
                        }
                        else
                        {
                            listaEjecutados.data[i].refOFSegundaLinea = listaEjecutados.data[i].refOF.Substring(10, listaEjecutados.data[i].refOF.Length - 10);
                        }
                    }
                    else
                    {
                        listaEjecutados.data[i].refOFPrimeraLinea = listaEjecutados.data[i].refOF;
                        listaEjecutados.data[i].refOFSegundaLinea = "";
                    }
                    // descripcion is not changed by this method, but its split is rebuilt along
                    // with the other fields.
                    if (listaEjecutados.data[i].descripcion.Length > 8)
                    {
                        listaEjecutados.data[i].descripcionPrimeraLinea = listaEjecutados.data[i].descripcion.Substring(0, 8);
                        if (listaEjecutados.data[i].descripcion.Length > 16)
                        {
                            listaEjecutados.data[i].descripcionSegundaLinea = listaEjecutados.data[i].descripcion.Substring(8, 8) + "...";
                        }
                        else
                        {
                            listaEjecutados.data[i].descripcionSegundaLinea = listaEjecutados.data[i].descripcion.Substring(8, listaEjecutados.data[i].descripcion.Length - 8);
                        }

                        if (PonerleGuionPalabraDosLineas(listaEjecutados.data[i].descripcionPrimeraLinea, listaEjecutados.data[i].descripcionSegundaLinea))
                        {
                            listaEjecutados.data[i].descripcionPrimeraLinea += "-";
                        }

                    }
                    else
                    {
                        listaEjecutados.data[i].descripcionPrimeraLinea = listaEjecutados.data[i].descripcion;
                        listaEjecutados.data[i].descripcionSegundaLinea = "";
                    }
                    // Rebuilt from the program name just copied from the order, with the 15/14
                    // split.
                    if (listaEjecutados.data[i].nombrePrograma.Length > 15)
                    {
                        listaEjecutados.data[i].nombreProgramaPrimeraLinea = listaEjecutados.data[i].nombrePrograma.Substring(0, 15);
                        if (listaEjecutados.data[i].nombrePrograma.Length > 30)
                        {
                            listaEjecutados.data[i].nombreProgramaSegundaLinea = listaEjecutados.data[i].nombrePrograma.Substring(15, 14) + "...";
                        }
                        else
                        {
                            listaEjecutados.data[i].nombreProgramaSegundaLinea = listaEjecutados.data[i].nombrePrograma.Substring(15, listaEjecutados.data[i].nombrePrograma.Length - 15);
                        }
                        if (PonerleGuionPalabraDosLineas(listaEjecutados.data[i].nombreProgramaPrimeraLinea, listaEjecutados.data[i].nombreProgramaSegundaLinea))
                        {
                            listaEjecutados.data[i].nombreProgramaPrimeraLinea += "-";
                        }
                    }
                    else
                    {
                        listaEjecutados.data[i].nombreProgramaPrimeraLinea = listaEjecutados.data[i].nombrePrograma;
                        listaEjecutados.data[i].nombreProgramaSegundaLinea = "";
                    }
                    // Rebuilt from the piece name just stored in numeroPlano.
                    if (listaEjecutados.data[i].numeroPlano.Length > 15)
                    {
                        listaEjecutados.data[i].numeroPlanoPrimeraLinea = listaEjecutados.data[i].numeroPlano.Substring(0, 15);
                        if (listaEjecutados.data[i].numeroPlano.Length > 30)
                        {
                            listaEjecutados.data[i].numeroPlanoSegundaLinea = listaEjecutados.data[i].numeroPlano.Substring(15, 14) + "...";
                        }
                        else
                        {
                            listaEjecutados.data[i].numeroPlanoSegundaLinea = listaEjecutados.data[i].numeroPlano.Substring(15, listaEjecutados.data[i].numeroPlano.Length - 15);
                        }
                        if (PonerleGuionPalabraDosLineas(listaEjecutados.data[i].numeroPlanoPrimeraLinea, listaEjecutados.data[i].numeroPlanoSegundaLinea))
                        {
                            listaEjecutados.data[i].numeroPlanoPrimeraLinea += "-";
                        }
                    }
                    else
                    {
                        listaEjecutados.data[i].numeroPlanoPrimeraLinea = listaEjecutados.data[i].numeroPlano;
                        listaEjecutados.data[i].numeroPlanoSegundaLinea = "";
                    }
                    // Skipped when Ocultar_Parte is true, although parte itself was still
                    // overwritten above.
                    if (!Ocultar_Parte)
                    {
                        if (listaEjecutados.data[i].parte.Length > 12)
                        {
                            listaEjecutados.data[i].partePrimeraLinea = listaEjecutados.data[i].parte.Substring(0, 12);
                            if (listaEjecutados.data[i].parte.Length > 24)
                            {
                                listaEjecutados.data[i].parteSegundaLinea = listaEjecutados.data[i].parte.Substring(12, 11) + "...";
                            }
                            else
                            {
                                listaEjecutados.data[i].parteSegundaLinea = listaEjecutados.data[i].parte.Substring(12, listaEjecutados.data[i].parte.Length - 12);
                            }
                            if (PonerleGuionPalabraDosLineas(listaEjecutados.data[i].partePrimeraLinea, listaEjecutados.data[i].parteSegundaLinea))
                            {
                                listaEjecutados.data[i].partePrimeraLinea += "-";
                            }
                        }
                        else
                        {
                            listaEjecutados.data[i].partePrimeraLinea = listaEjecutados.data[i].parte;
                            listaEjecutados.data[i].parteSegundaLinea = "";
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reloads the list from the grid and asks for confirmation. Only an accepted dialog sends
        /// the repeated marks.
        /// </summary>
        public async void MarcarComoRepetido(object sender, EventArgs e)
        {
            // The cast expects the grid to be bound to an
            // ObservableCollection<ItemAsignOperacionesNew>. Any other source throws
            // InvalidCastException.
            listaEjecutados.data = (ObservableCollection<ItemAsignOperacionesNew>)gridPerdidas.ItemsSource;
            if (await DisplayAlert(LangFile.Validador_Repetido, LangFile.MarcarRepetidoDescripcion, LangFile.Aceptar, LangFile.Cancelar))
            {
                MarcarComoRepetidoConfirmar();
            }
        }

        /// <summary>
        /// Sends one POST per selected item with that item's id and counts attempts and successes
        /// in local counters. A network exception hides the overlay and stops the loop, so later
        /// selected items are not sent. On an Unauthorized reply with a successful token refresh,
        /// the whole method starts over from the first item. Items already sent in the first pass
        /// are then posted again.
        /// </summary>
        public async void MarcarComoRepetidoConfirmar()
        {
            PopUpCarga.IsVisible = true;
            PopUpCargaStack.IsVisible = true;
            // The awaited delay yields to the UI loop, so the overlay can appear before the
            // requests start.
            await System.Threading.Tasks.Task.Delay(300);
            int cont = 0;
            int contRealizado = 0;

            for (int i = 0; i < listaEjecutados.data.Count; i++)
            {
                if (listaEjecutados.data[i].seleccionado)
                {

                    // The endpoint is appended directly to mainPath, which therefore has to end
                    // with its own separator.
                    string uri = GlobalObject.UserData.mainPath + "Perdidas/set_Repetido_historico_procesos";


                    // The body is the JSON form of an idHistorico_ProcesosClass wrapping the item
                    // id. The content type is set to application/json by hand.
                    var contenido = new StringContent(JsonConvert.SerializeObject(new idHistorico_ProcesosClass(listaEjecutados.data[i].id)));
                    contenido.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
                    HttpResponseMessage response;
                    try
                    {
                        response = await GlobalObject.client.PostAsync(uri, contenido);
                    }
                    catch (Exception)
                    {
                        PopUpCarga.IsVisible = false;
                        PopUpCargaStack.IsVisible = false;
                        return;
                    }
                    cont++;
                    if (response.IsSuccessStatusCode)
                    {
                        contRealizado++;
                    }
                    else
                    {
                        // Only a reason phrase of exactly "Unauthorized" leads to the refresh
                        // path. Any other failure leaves the item counted as attempted but not
                        // done, and the loop moves on.
                        if (response.ReasonPhrase.Equals("Unauthorized"))
                        {
                            LogModel log = new LogModel();
                            log.pantalla = "Bonos";
                            log.mensaje = "set_Repetido_historico_procesos";
                            log.token = GlobalObject.UserData.RefreshToken;
                            log.userid = "";
                            if (Application.Current.Properties.ContainsKey("email"))
                            {
                                log.userid = Application.Current.Properties["email"].ToString() + " - " + Application.Current.Properties["idDb"].ToString();
                            }
                            // RefreshAccess returns a bool synchronously. On true, the restart is
                            // not awaited, and this call returns without hiding the overlay, which
                            // the new call hides when it ends. On false, the loop simply continues
                            // with the next item.
                            if (GlobalObject.GestionUsuarios.RefreshAccess())
                            {
                                MarcarComoRepetidoConfirmar();
                                return;
                            }
                        }
                    }
                }
            }
            PopUpCarga.IsVisible = false;
            PopUpCargaStack.IsVisible = false;
        }

        /// <summary>
        /// Opens the operator assignment page as a modal. It passes the list reloaded from the
        /// grid, so the page holds the same collection instance, together with the current machine
        /// id.
        /// </summary>
        public async void AsignarOperario(object sender, EventArgs e)
        {
            PopUpCarga.IsVisible = true;
            PopUpCargaStack.IsVisible = true;
            listaEjecutados.data = (ObservableCollection<ItemAsignOperacionesNew>)gridPerdidas.ItemsSource;

            AsignarOperario pageP = new FendaFen.Portable.AsignarOperario(listaEjecutados.data, maquinaActual.id);

            NavigationPage.SetHasNavigationBar(pageP, true);
            // The overlay is hidden once the modal has been pushed, not when it closes.
            await Application.Current.MainPage.Navigation.PushModalAsync(pageP);
            PopUpCarga.IsVisible = false;
            PopUpCargaStack.IsVisible = false;
        }
        /// <summary>
        /// Opens the loss assignment page for the current selection. When no item is selected, it
        /// hides the overlay and does nothing.
        /// </summary>
        public async void AsignarPerdida(object sender, EventArgs e)
        {
            PopUpCarga.IsVisible = true;
            PopUpCargaStack.IsVisible = true;
            listaEjecutados.data = (ObservableCollection<ItemAsignOperacionesNew>)gridPerdidas.ItemsSource;

            ItemAsignOperacionesNew perdida = listaEjecutados.data.FirstOrDefault(f => f.seleccionado);
            if (perdida == null)
            {
                PopUpCarga.IsVisible = false;
                PopUpCargaStack.IsVisible = false;
                return;
            }
            // The first selected item decides the order relation. Any refOF other than the empty
            // string counts as linked, and that includes null.
            bool relationwithOF = false;
            if (perdida.refOF != "")
            {
                relationwithOF = true;
            }

            // The page gets the whole list and the machine, so it can act on every selected item
            // itself.
            AsignarPerdidas pageP = new AsignarPerdidas(listaEjecutados.data, maquinaActual.id, false, maquinaActual, relationwithOF, false);

            NavigationPage.SetHasNavigationBar(pageP, false);

            await Application.Current.MainPage.Navigation.PushModalAsync(pageP);

            PopUpCarga.IsVisible = false;
            PopUpCargaStack.IsVisible = false;
        }

        /// <summary>
        /// Opens the multi-loss page for the first selected item. This handler is not async and the
        /// push is not awaited, so the overlay is hidden right after navigation starts.
        /// </summary>
        void AsignarMultiPerdida(object sender, EventArgs e)
        {
            PopUpCarga.IsVisible = true;
            PopUpCargaStack.IsVisible = true;
            listaEjecutados.data = (ObservableCollection<ItemAsignOperacionesNew>)gridPerdidas.ItemsSource;

            ItemAsignOperacionesNew ejecutadoFake = listaEjecutados.data.Where(ejecutado => ejecutado.seleccionado).FirstOrDefault();
            if (ejecutadoFake == null)
            {
                PopUpCarga.IsVisible = false;
                PopUpCargaStack.IsVisible = false;
                return;
            }
            // The item id may hold several ids joined by ';'. showCambioPieza is true when the
            // machine's current idProceso is one of them. Example: id "12;15;20" with idProceso 15
            // gives true.
            List<string> idsPrograma = ejecutadoFake.id.Split(';').ToList();

            bool showCambioPieza = idsPrograma.Contains(maquinaActual.idProceso.ToString());

            // This lookup finds the same first selected item as ejecutadoFake. relationwithOF
            // follows the same rule as in AsignarPerdida.
            ItemAsignOperacionesNew perdida = listaEjecutados.data.FirstOrDefault(f => f.seleccionado);
            if (perdida == null)
            {
                PopUpCarga.IsVisible = false;
                PopUpCargaStack.IsVisible = false;
                return;
            }
            bool relationwithOF = false;
            if (perdida.refOF != "")
            {
                relationwithOF = true;
            }

            AsignarMultiPerdida pageP = new AsignarMultiPerdida(ejecutadoFake, maquinaActual.id, showCambioPieza, maquinaActual, relationwithOF);

            NavigationPage.SetHasNavigationBar(pageP, false);

            Application.Current.MainPage.Navigation.PushModalAsync(pageP);
            PopUpCarga.IsVisible = false;
            PopUpCargaStack.IsVisible = false;
            
        }
        /// <summary>
        /// Opens the order assignment page with a time range built from the selection. When no item
        /// is selected, it returns after hiding the overlay.
        /// </summary>
        public async void AsignarOF(object sender, EventArgs e)
        {
            PopUpCarga.IsVisible = true;
            PopUpCargaStack.IsVisible = true;
            listaEjecutados.data = (ObservableCollection<ItemAsignOperacionesNew>)gridPerdidas.ItemsSource;

            if (listaEjecutados.data.FirstOrDefault(f => f.seleccionado) == null)
            {
                PopUpCarga.IsVisible = false;
                PopUpCargaStack.IsVisible = false;
                return;
            }
            AsignarOfABonosClass refPieza = new AsignarOfABonosClass();
            // The start comes from the last selected item's fechaini and the end from the first
            // selected item's fechafin, so the range spans the selection in list order.
            // Convert.ToDateTime throws if a value can't be converted.
            refPieza.fechaInicio = Convert.ToDateTime(listaEjecutados.data.LastOrDefault(f => f.seleccionado).fechaini);
            refPieza.fechaFin = Convert.ToDateTime(listaEjecutados.data.FirstOrDefault(f => f.seleccionado).fechafin);
            
            // The current machine data, the list, the range and fixed flags go to the page. The
            // page can then update the selected rows through UpdateItemSourceOF.
            AsignarOF pageS = new AsignarOF(datosMaq, listaEjecutados.data, "", false, null, false, false, refPieza, false, false);

            NavigationPage.SetHasNavigationBar(pageS, false);

            await Application.Current.MainPage.Navigation.PushModalAsync(pageS);
            PopUpCarga.IsVisible = false;
            PopUpCargaStack.IsVisible = false;
        }

        /// <summary>
        /// Leaves the page. When cerrarSesion is set and any item still needs justification, a
        /// warning is shown, and choosing Aceptar keeps the user on the page. Otherwise every
        /// fichaje is marked inactive and the session is closed before the page is left. Then
        /// messages are sent to other pages, depending on the platform and the flags
        /// fromPerdidasSinJustificar and fromTurnos.
        /// </summary>
        public async void Back(object sender, EventArgs args)
        {
            if(cerrarSesion)
            {
                if(listaEjecutados.data.Where(f=>f.justificar).FirstOrDefault() != null)
                {
                    if (await Application.Current.MainPage.DisplayAlert(LangFile.Aviso, LangFile.AvisoPerdidas, LangFile.Aceptar, LangFile.No)) 
                    {
                        return;
                    }
                }
                // Each fichaje is marked inactive before UpdateFichajes and CerrarSesionTotal run.
                foreach (itemFichajeMaquinas fich in GlobalObject.ListaFichajes.data)
                    fich.activo = false;
                GlobalObject.Turnos.UpdateFichajes(null);
                GlobalObject.Maquinas.CerrarSesionTotal();
            }
            if(Device.RuntimePlatform == Device.iOS)
            {
                // The "volviendoAtras" message is sent on iOS only.
                MessagingCenter.Send<Perdidas>(this, "volviendoAtras");
            }
            // The machine id is sent so the receiving page can reload losses or close the shift
            // for that same machine.
            if (fromPerdidasSinJustificar)
            {
                MessagingCenter.Send<Perdidas, int>(this, "cargarPerdidas", maquinaActual.id);
            }
            if(fromTurnos)
            {
                MessagingCenter.Send<Perdidas, int>(this, "cerrarTurno", maquinaActual.id);
            }

            // Any exception while counting, such as a null list, is swallowed and the count stays
            // false. The update message and the pop still happen.
            bool isAnyProcess = false;
            try
            {
                isAnyProcess = listaEjecutados.data.Where(f => f.justificar).Count() > 0;
            }
            catch { }
            // Tells listeners whether any item still needs justification after the user's changes.
            MessagingCenter.Send<FendaFen.Portable.Perdidas, bool>(this, "actualizarPerdidasSinAsignar", isAnyProcess);
            // The pop is not awaited, so the handler returns as soon as navigation has started.
            Application.Current.MainPage.Navigation.PopModalAsync();
        }


    }
}
