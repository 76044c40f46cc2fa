/*
 * Finishes the current piece on the machine and starts a new one with the chosen colada and lote,
 * and also drives the grid filters and switches that feed that choice. Page fields carry state
 * between handlers: the state buttons set piezaTerminada, which decides the suggested count sent
 * when finishing, and terminandoPieza blocks a second run while one is in progress.
 * cargarColadaLotes refills listaLoteColada from one of three service queries picked by two
 * switches, then rebuilds the colada and lote lists. Every exit of the finish-and-start flow calls
 * volviendo before popping the modal page.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using FendaFen.Portable.Auxiliares;
using FendaFen.Portable.Idiomas;
using FendaFen.Portable.Models;
using FendaFen.Portable.Models.AsignarOFModel;
using FendaFen.Portable.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FendaFen.Portable
{
    public partial class FinalizarPieza : ContentPage
    {

        /// <summary>
        /// Runs in two awaited stages, finish and then start; the start stage only runs if
        /// TerminarPieza returns true.
        /// </summary>
        private async void acabarYEmpezarPieza(string coladaSeleccionada, string loteSeleccionado)//Terminar la pieza y empezar una nueva
        {
            // Re-entry guard, e.g. against a double tap: the flag is set before the first await
            // and cleared on each of the three exits, so a call made during the awaits returns at
            // once.
            if (terminandoPieza)
                return;
            terminandoPieza = true;
            // Suggested count is 1 when the piece was marked Finalizada through
            // btn_Finalizada_Clicked, and 0 when it was marked Parada or left unmarked.
            int numerPiezasSugeridos = 0;
            if (piezaTerminada)
                numerPiezasSugeridos = 1;

                
            // A false result ends the flow here, so no new piece is assigned.
            if (!(await TerminarPieza(maquinaActual.numeroSerieHP, maquinaActual.loteHP, maquinaActual.coladaHP, numerPiezasSugeridos, 0, 0)))
            {
                this.volviendo();
                Xamarin.Forms.Application.Current.MainPage.DisplayAlert(LangFile.Error, "No se puedo terminar la pieza actual!", LangFile.Aceptar);
                Xamarin.Forms.Application.Current.MainPage.Navigation.PopModalAsync();
                terminandoPieza = false;
                return;
            }

            // Copies the machine fields the assignment service needs; nSerie carries the same
            // serial that was used to finish the piece.
            DatosMaquinaAsignarOF datosMaquina = new DatosMaquinaAsignarOF()
            {
                nombre = maquinaActual.nombre,
                id = maquinaActual.id,
                idProceso = maquinaActual.idProceso,
                idProcesosTipo = maquinaActual.idProcesos_Tipo,
                puestoOffline = maquinaActual.puestoOffline,
                multipuesto = maquinaActual.multipuesto,
                nSerie = maquinaActual.numeroSerieHP
            };

            // Only the current operation id and an id of -1 are set on this OF request.
            OFsResponse of = new OFsResponse()
            {
                idOperacion = maquinaActual.idOperacion.ToString(),
                id = -1
            };

            bool resultadoOperacionnSndNPz = false;

            // Empty strings and a default DateTime fill the other arguments and estado is false; a
            // negative returned id means the new piece could not be started.
            int idPz = await _planificado_AsignarOFService.AsignarOF_a_operacion(of, "", datosMaquina, coladaSeleccionada, "", loteSeleccionado, new DateTime(), null,
                                                                                    estado: false, resultadoOperacion: resultadoOperacionnSndNPz);

            if (idPz < 0)
            {
                this.volviendo();
                Xamarin.Forms.Application.Current.MainPage.DisplayAlert(LangFile.Error, "No se puedo comenzar la pieza seleccionada!", LangFile.Aceptar);
                Xamarin.Forms.Application.Current.MainPage.Navigation.PopModalAsync();
                terminandoPieza = false;
                return;
            }

            this.volviendo();
            Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Exito", "Pieza nueva comenzada !", LangFile.Aceptar);
            Xamarin.Forms.Application.Current.MainPage.Navigation.PopModalAsync();
            terminandoPieza = false;
        }

        void FilterGridEntryColada_change(System.Object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(e.NewTextValue))
            {
                rdgColadas.ItemsSource = listaColadas;
            }
            else
            {
                // Copies the full list and keeps the entries whose colada contains the typed text,
                // with case-sensitive ordinal matching; an empty box restores the original
                // collection instance instead.
                rdgColadas.ItemsSource = listaColadas.ToList().FindAll(x => x.colada.Contains(e.NewTextValue)).ToObservableCollection();
            }
        }

        void FilterGridEntryLote_change(System.Object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(e.NewTextValue))
            {
                rdgLotes.ItemsSource = listaLotes;
            }
            else
            {
                // Same rule as the colada filter, applied to the lote column.
                rdgLotes.ItemsSource = listaLotes.ToList().FindAll(x => x.lote.Contains(e.NewTextValue)).ToObservableCollection();
            }
        }

        void OnClickVerColadaLoteTodos_toggled(System.Object sender, EventArgs e)
        {
            // Either switch reloads both lists from the service.
            cargarColadaLotes();
        }

        private async void cargarColadaLotes()
        {
            bool verNoRealizablesToogled = verNoRealizables.IsToggled;
            bool verColadasFinalizadasToogled = verFinalizadas.IsToggled;
            // Both switches on gives every entry; only the finished switch on gives finished
            // entries; otherwise unfinished entries are loaded, for any machine (idMaquina -1)
            // when the non-realizable switch is on, or only for this machine's id when both are
            // off.
            if (verColadasFinalizadasToogled == true && verNoRealizablesToogled == true)
            {
                listaLoteColada = await _planificado_AsignarOFService.get_lote_colada_todos(maquinaActual.idOperacion);
                // getListaLotes takes the page field coladaSeleccionada, so after each reload the
                // lote list follows the colada already selected.
                getListaColada();
                getListaLotes(coladaSeleccionada);
            }
            else if (verColadasFinalizadasToogled == true)
            {
                listaLoteColada = await _planificado_AsignarOFService.get_lote_colada_Finalizado(maquinaActual.idOperacion);
                getListaColada();
                getListaLotes(coladaSeleccionada);
            }
            else
            {
                if (verNoRealizablesToogled == true)
                {
                    listaLoteColada = await _planificado_AsignarOFService.get_lote_colada_sinFinalizar(maquinaActual.idOperacion, idMaquina: -1);
                    getListaColada();
                    getListaLotes(coladaSeleccionada);
                }
                else
                {
                    listaLoteColada = await _planificado_AsignarOFService.get_lote_colada_sinFinalizar(maquinaActual.idOperacion, idMaquina: maquinaActual.id);
                    getListaColada();
                    getListaLotes(coladaSeleccionada);
                }
            }
        }

        void volviendo()
        {
            // The volviendoAtras message, with this page as sender, is only sent on iOS; on other
            // platforms nothing happens.
            if (Device.RuntimePlatform == Device.iOS)
            {
                MessagingCenter.Send<FinalizarPieza>(this, "volviendoAtras");
            }
        }

        void btn_Finalizada_Clicked(System.Object sender, System.EventArgs e)
        {
            // Setting piezaTerminada here makes acabarYEmpezarPieza send a suggested count of 1.
            cerrarPopUpEstadoPieza();
            estadoPieza.Text = LangFile.Finalizada;
            piezaTerminada = true;
        }

        void btn_Parada_Clicked(System.Object sender, System.EventArgs e)
        {
            cerrarPopUpEstadoPieza();
            estadoPieza.Text = LangFile.Parada;
            piezaTerminada = false;
        }

        void cerrarPopUpEstadoPieza()
        {
            // Also closes PopUpCarga, which abrirPopUpEstadoPieza does not open.
            PopUpEstadoPieza.IsOpen = false;
            PopUpEstadoPiezaWrapper.IsVisible = false;
            PopUpCarga.IsOpen = false;
        }

        void abrirPopUpEstadoPieza(System.Object sender, System.EventArgs e)
        {
            PopUpEstadoPieza.IsOpen = true;
            PopUpEstadoPiezaWrapper.IsVisible = true;
        }

        public void Back(object sender = null, EventArgs args = null)
        {
            this.volviendo();
            // Sends the same iOS message before popping, as the exits of acabarYEmpezarPieza do.
            Xamarin.Forms.Application.Current.MainPage.Navigation.PopModalAsync();
        }

        private void navegarCalidad()
        {
            Page calidad;
            // A serial equal to "-" opens Calidad; any other value opens CalidadSeriado with the
            // same machine.
            if (!maquinaActual.numeroSerieHP.Equals("-"))
            {
                calidad = new CalidadSeriado(maquinaActual);
            }
            else
            {
                calidad = new Calidad(maquinaActual);
            }

            // The quality page is pushed modally with its navigation bar hidden.
            NavigationPage.SetHasNavigationBar(calidad, false);
            Xamarin.Forms.Application.Current.MainPage.Navigation.PushModalAsync(calidad);
        }

        private async Task<bool> avisoManualYAutomaticoDiferentes()
        {
            // Starts as true, so the method returns true whenever no warning applies.
            bool guardar = true;

            // The prompt only appears when the typed count differs from piezasSugeridas, the
            // machine has an automatic counter and the avisoContadorDiferente app property is
            // true; e.g. typed 5 against a counted 4 shows it, and choosing Cancelar returns
            // false.
            if (piezasSugeridas != ntry_PiezasTerminadas.Value && maquinaActual.tieneContadorAutomatico && Convert.ToBoolean(Xamarin.Forms.Application.Current.Properties["avisoContadorDiferente"]))
            {
                guardar = await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("",
                        $"Las piezas manualmente imputadas son {ntry_PiezasTerminadas.Value}. Y las contabilizadas por el contador" +
                        $" automático son {piezasSugeridas}. ¿Seguro que desea continuar?", LangFile.Aceptar, LangFile.Cancelar);
                return guardar;
            }

            return guardar;
        }
    }
}
