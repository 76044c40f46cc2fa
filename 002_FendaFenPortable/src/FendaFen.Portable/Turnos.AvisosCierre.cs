/*
 * Runs the closing steps for a machine on the shifts page. ACCIONJustificar first deals with
 * losses that still need justifying, and only then, if operations are open, hands over to
 * ACCIONcerrarOrden, which asks about closing them. Whether justifying is forced or optional
 * depends on the flags of every clocked entry. Both methods read and change the page's shared
 * ListaFichajes, estado, objGlobal and loading popups, and each path hides the popups once its
 * page is pushed or the list is refreshed.
 */
using FendaFen.Portable.Idiomas;
using PerdidasModel = FendaFen.Portable.Models.PerdidasModel;
using FendaFen.Portable.Models;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.LocalNotifications;
using static FendaFen.Portable.Models.GlobalObject;

namespace FendaFen.Portable
{
    public partial class Turnos : ContentPage
    {
        /// <summary>
        /// Asks whether to close the open operations of the entry at indexMaquina, which must be a
        /// valid index into ListaFichajes.data. Yes opens the multi-finish page, and No deactivates
        /// the entry and refreshes the list.
        /// </summary>
        async Task ACCIONcerrarOrden(int indexMaquina, int idMaquina)
        {
            bool isCerrarOrden = await Application.Current.MainPage.DisplayAlert(LangFile.Aviso, LangFile.AvisoOperaciones, LangFile.Si, LangFile.No);
            if (isCerrarOrden)
            {
                // Copies the entry's offline flag and time-distribution settings into a
                // DatosMaquina, because the finish page reads them from that object.
                DatosMaquina maquina = new DatosMaquina();
                maquina.id = idMaquina;
                maquina.puestoOffline = ListaFichajes.data[indexMaquina].puestoOffline;
                maquina.distribuirTiempoOperacion = ListaFichajes.data[indexMaquina].distribuirTiempoOperacion;
                maquina.distribuirTiempoPreparacion = ListaFichajes.data[indexMaquina].distribuirTiempoPreparacion;
                OnDisappearingIOS();

                TerminarAsignacionMultiple pagTerminarMulti = new TerminarAsignacionMultiple(maquina, true, false, true, true, true, false, true, false, null,null);
                NavigationPage.SetHasNavigationBar(pagTerminarMulti, true);
                // The awaited task ends once the modal is shown, not when it is closed, so the
                // popups are hidden and the button restored straight away.
                await Application.Current.MainPage.Navigation.PushModalAsync(pagTerminarMulti);

                PopUpCarga.IsVisible = false;
                PopUpCargaStack.IsVisible = false;
                // Restores the status button's text and colour from lookups keyed by the current
                // estado.
                objGlobal.Text = textoEstado[estado];
                objGlobal.BackgroundColor = colorEstado[estado];

            }
            else
            {
                // Both activo and activoTemp are cleared so the entry stops counting as active,
                // and estado goes back to "ini".
                ListaFichajes.data[indexMaquina].activo = false;

                ListaFichajes.data[indexMaquina].activoTemp = false;
                estado = "ini";
                // AsyncContext.Run blocks until UpdateFichajes completes, so the list is refreshed
                // before the popups are hidden.
                Nito.AsyncEx.AsyncContext.Run(() => UpdateFichajes(objGlobal));
                PopUpCarga.IsVisible = false;
                PopUpCargaStack.IsVisible = false;
            }
        }
        /// <summary>
        /// Decides how pending losses are handled before the machine's work can be closed.
        /// perdidasSinJustificar.data must not be null, and indexMaquina must index
        /// ListaFichajes.data.
        /// </summary>
        async void ACCIONJustificar(PerdidasModel.listadAsignOperacionesNew perdidasSinJustificar, bool tieneOperacionesAbiertas, int indexMaquina)
        {
            // True when any loss has justificar set; for example, three losses with one flagged
            // gives true.
            bool operacionessinJustificar = perdidasSinJustificar.data.Count(f => f.justificar) > 0;

            bool isModalidadJustifica = false;
            listaFichajeMaquinas lstFichajes = ListaFichajes;
            // Justifying becomes mandatory if any clocked entry has justificar_paradas_app, not
            // only the entry at indexMaquina; once the flag is set, later entries leave it true.
            for (int i = 0; i <= lstFichajes.data.Count - 1; i++)
            {
                if (!isModalidadJustifica && lstFichajes.data[i].justificar_paradas_app)
                {
                    isModalidadJustifica = true;
                }
            }

            int totalFichajes = ListaFichajes.data.Where(fichaje => fichaje.activo).Count();

            if (operacionessinJustificar)
            {
                if (isModalidadJustifica)
                {
                    // In mandatory mode the user gets no choice, and the justification list page
                    // opens with the error alert.
                    cambiarColorBoton(estado);
                    Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.ErrorPerdidas, LangFile.Justificar);
                    IsBusy = false;
                    OnDisappearingIOS();
                    PerdidasSinJustificar pagPerdidasSinJustificarNoInicarMultiple = new PerdidasSinJustificar(perdidasSinJustificar, tieneOperacionesAbiertas, false);
                    NavigationPage.SetHasNavigationBar(pagPerdidasSinJustificarNoInicarMultiple, true);
                    await Application.Current.MainPage.Navigation.PushModalAsync(pagPerdidasSinJustificarNoInicarMultiple);

                    PopUpCarga.IsVisible = false;
                    PopUpCargaStack.IsVisible = false;
                    objGlobal.Text = textoEstado[estado];
                    objGlobal.BackgroundColor = colorEstado[estado];
                    // This return skips the open-operations step at the end, so closing the order
                    // is not offered in mandatory mode.
                    return;
                }
                else
                {
                    bool isCerrarPerdidaSinOperacionesAbiertas = await Application.Current.MainPage.DisplayAlert(LangFile.Aviso, LangFile.AvisoPerdidas, LangFile.Si, LangFile.No);
                    // If the user declines and nothing is open, nothing remains to close, so the
                    // entry is deactivated and refreshed here.
                    if (!isCerrarPerdidaSinOperacionesAbiertas && !tieneOperacionesAbiertas)
                    {
                        ListaFichajes.data[indexMaquina].activo = false;

                        ListaFichajes.data[indexMaquina].activoTemp = false;
                        estado = "ini";
                        await UpdateFichajes(objGlobal);
                        PopUpCarga.IsVisible = false;
                        PopUpCargaStack.IsVisible = false;
                        return;
                    }
                    else
                    {
                        if (isCerrarPerdidaSinOperacionesAbiertas)
                        {
                            // A single pending loss goes straight to the loss page with its
                            // machine data, while several open the list page so the user can pick
                            // one. Declining with operations still open skips both pages.
                            if (perdidasSinJustificar.data.Count == 1)
                            {
                                DatosMaquina maquina = new DatosMaquina();
                                maquina.id = perdidasSinJustificar.data[0].idMaquina;
                                maquina.nombre = perdidasSinJustificar.data[0].nombre_Maquina;
                                maquina.idProceso = -1;
                                maquina.puestoOffline = perdidasSinJustificar.data[0].puestoOffline;
                                maquina.multipuesto = perdidasSinJustificar.data[0].multipuesto;
                                maquina.escaneoPegatina_hmi = perdidasSinJustificar.data[0].escaneoPegatina_hmi;
                                maquina.numeroSerieHP = perdidasSinJustificar.data[0].nSerie;
                                maquina.idOperacion = perdidasSinJustificar.data[0].idOperacion;
                                maquina.idHistoricoOperaciones = perdidasSinJustificar.data[0].idHO;
                                maquina.idProcesos_Tipo = perdidasSinJustificar.data[0].idTipoProceso;
                                Perdidas pagPerdidasMulti = new Perdidas(maquina, false, true, false, false);
                                NavigationPage.SetHasNavigationBar(pagPerdidasMulti, true);

                                Application.Current.MainPage.Navigation.PushModalAsync(pagPerdidasMulti);
                            }
                            else
                            {
                                OnDisappearingIOS();
                                PerdidasSinJustificar pagPerdidasSinJustificar = new PerdidasSinJustificar(perdidasSinJustificar, tieneOperacionesAbiertas, false);

                                NavigationPage.SetHasNavigationBar(pagPerdidasSinJustificar, true);
                                await Application.Current.MainPage.Navigation.PushModalAsync(pagPerdidasSinJustificar);

                                PopUpCarga.IsVisible = false;
                                PopUpCargaStack.IsVisible = false;
                                objGlobal.Text = textoEstado[estado];
                                objGlobal.BackgroundColor = colorEstado[estado];
                            }

                        }
                    }
                }
            }

            // Reached unless a return above fired. For example, with optional mode, Yes and open
            // operations, the loss page is pushed and the close question is asked as well.
            if (tieneOperacionesAbiertas)
            {
                int idMaquina1 = ListaFichajes.data[indexMaquina].idMaquina;
                ACCIONcerrarOrden(indexMaquina, idMaquina1);
            }
        }
    }
}
