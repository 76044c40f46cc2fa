/*
 * Opens the machine screen's modal pages and stops the user from starting two navigations at once.
 * Most entry points first pass canNavigate, which clears the primerPlano flag and cancels the
 * token source given through setTokenSource. They then call onDisappearingIOS so that, on iOS, the
 * machine model is refreshed when the new page sends volviendoAtras. Finally they build the page
 * from datosMaquina and push it modally without awaiting. The flag returns to true only through
 * the constructors, setPrimerPlano and the quality redirect in the two finish methods, so the
 * owner calls setPrimerPlano(true) once the screen is in front again. datosMaquina must be set, by
 * the second constructor or by setMaquina, before any method that reads it.
 */
using System;
using FendaFen.Portable.Idiomas;
using FendaFen.Portable.ViewModels;
using FendaFen.Portable.ViewModels.Maquina;
using Xamarin.Forms;
using static FendaFen.Portable.Models.MaquinaModel.MaquinaModel;
using FendaFen.Portable.Models;
using FendaFen.Portable.Models.MaquinaModel;
using System.Collections.ObjectModel;
using FendaFen.Portable.ViewModels.Calidad;
using static FendaFen.Portable.Models.MaquinaModels.AsignacionMultiple;
using FendaFen.Portable.Models.MaquinaModels;
using FendaFen.Portable.FuncionalidadesMaquina;
using System.Threading;
using FendaFen.Portable.Models.AsignarOFModel;

namespace FendaFen.Portable.FuncionalidadesMaquina
{
    public class NavegacionMaquina
    {
        private DatosMaquina datosMaquina;

        /// <summary>
        /// Created once and reused, so every navigation from this object re-arms the same return
        /// handlers.
        /// </summary>
        private readonly AppearingDissapearingIOS appearingDissapearingIOS;

        /// <summary>
        /// Write-only from outside. When true, navegarTerminarOperacion and navegarTerminarPieza
        /// first ask whether to record quality instead.
        /// </summary>
        public bool calidadPorInputar { private get; set; }

        /// <summary>
        /// True while the screen may navigate; canNavigate sets it to false on every call, whether
        /// or not it allows the navigation.
        /// </summary>
        private bool primerPlano = true;

        /// <summary>
        /// Cancelled on each navigation that is allowed and never replaced here. A cancelled source
        /// cannot be reset, so new work needs a fresh source passed through setTokenSource.
        /// </summary>
        CancellationTokenSource tokenSource;

        public NavegacionMaquina(MaquinaModel maquinaViewModel)
        {
            primerPlano = true;
            appearingDissapearingIOS = new AppearingDissapearingIOS(maquinaViewModel);
        }

        public NavegacionMaquina(DatosMaquina datosMaquina, MaquinaModel maquinaViewModel)
        {
            this.datosMaquina = datosMaquina;
            appearingDissapearingIOS = new AppearingDissapearingIOS(maquinaViewModel);
            primerPlano = true;
        }

        public bool getPrimerPlano()
        {
            return primerPlano;
        }

        public void setPrimerPlano(bool primerPlano)
        {
            this.primerPlano = primerPlano;
        }

        public void setMaquina(DatosMaquina datosMaquinas)
        {
            this.datosMaquina = datosMaquinas;
        }
        public void setTokenSource(CancellationTokenSource tokenSource)
        {
            this.tokenSource = tokenSource;
        }

        /// <summary>
        /// Test-and-clear gate: the flag is read and then forced to false. Example: with the flag
        /// true, the first call returns true and leaves it false, and a second call returns false
        /// without cancelling anything.
        /// </summary>
        private bool canNavigate()
        {
            bool primerPlanoAux = this.primerPlano;

            primerPlano = false;
            if (!primerPlanoAux)
            {
                return false;
            }

            // Cancels whatever holds this source's token before leaving the screen; a null source
            // is skipped.
            if (tokenSource != null)
            {
                tokenSource.Cancel();
            }

            return true;
        }

        public void navegarAsignarOF(string estado)
        {
            if (!canNavigate()) //no ir hacia atras si no estas en primer plano
            {
                return;
            }

            // Registering the return handlers before the push means they are already listening
            // when the new page sends volviendoAtras.
            appearingDissapearingIOS.onDisappearingIOS();

            // Copies only the fields AsignarOF needs, renaming several: idProcesos_Tipo becomes
            // idProcesosTipo, escaneoPegatina_hmi becomes verLectorPegatina and numeroSerieHP
            // becomes nSerie.
            DatosMaquinaAsignarOF datosMaquinaAsignarOF = new DatosMaquinaAsignarOF()
            {
                nombre = this.datosMaquina.nombre,
                id = this.datosMaquina.id,
                idProceso = datosMaquina.idProceso,
                idProcesosTipo = datosMaquina.idProcesos_Tipo,
                puestoOffline = this.datosMaquina.puestoOffline,
                multipuesto = this.datosMaquina.multipuesto,
                verLectorPegatina = this.datosMaquina.escaneoPegatina_hmi,
                nSerie = datosMaquina.numeroSerieHP
            };

            var asignarOF = new AsignarOF(datosMaquinaAsignarOF, null, estado, false, null, false, false, null, false, false);

            // Pushed without animation and not awaited, so the method returns before the page is
            // shown.
            Application.Current.MainPage.Navigation.PushModalAsync(asignarOF, false);
        }

        //Terminar operacion
        public async void navegarTerminarOperacion()
        {
            if (!canNavigate()) //no ir hacia atras si no estas en primer plano
            {
                return;
            }

            // Stays false when no quality is pending, so the finish page opens with no prompt.
            bool isCalidad = false;
            if (calidadPorInputar)
            {
                isCalidad = await Application.Current.MainPage.DisplayAlert("", LangFile.calidadPorHacer, LangFile.Aceptar, LangFile.Cancelar);
            }

            appearingDissapearingIOS.onDisappearingIOS();

            if (isCalidad)
            {
                // canNavigate has already cleared the flag, so it is set back to true here;
                // otherwise navegarCalidad's own gate would refuse the redirect.
                primerPlano = true;
                navegarCalidad(false, false);
                return;
            }

            var finalizarOperacion = new FinalizarPararOperacion(datosMaquina, false, false, false, false);
            NavigationPage.SetHasNavigationBar(finalizarOperacion, true);
            Application.Current.MainPage.Navigation.PushModalAsync(finalizarOperacion);
        }

        public async void navegarTerminarPieza()
        {
            if (!canNavigate()) //no ir hacia atras si no estas en primer plano
            {
                return;
            }

            bool isCalidad = false;
            if (calidadPorInputar)
            {
                isCalidad = await Application.Current.MainPage.DisplayAlert("", LangFile.calidadPorHacer, LangFile.Aceptar, LangFile.Cancelar);
            }

            appearingDissapearingIOS.onDisappearingIOS();

            if (isCalidad)
            {
                primerPlano = true;
                navegarCalidad(false, false);
                return;
            }

            FinalizarPieza finalizarPieza = new FinalizarPieza(datosMaquina);
            NavigationPage.SetHasNavigationBar(finalizarPieza, true);
            Application.Current.MainPage.Navigation.PushModalAsync(finalizarPieza);
        }

        //Asignacion multiple
        public async void navegarTerminarOperacionAsignacionMultiple(DatosMaquina datosMaquina, bool terminarPararOperacion = false, bool terminarPararPieza = false, bool operacionesActivas = false,
            bool operacionesPendientes = false, bool permitirContinuar = false, bool cerrarTurnoDirectamente = false, bool cerrarTurno = false, bool esResumen = false,
            ObservableCollection<AsignacionMultiple> infAsignacionMultiple = null, ObservableCollection<AsignacionMultiple> infAsignacionMultiplePendiente = null)
        {
            // Unlike most entry points, this method and navegarAsignarOF_nSerie_colada_lote skip
            // canNavigate. They open even when the flag is false, leave the flag unchanged and do
            // not cancel the token source.
            appearingDissapearingIOS.onDisappearingIOS();

            TerminarAsignacionMultiple terminarAsignacionMultiple = new TerminarAsignacionMultiple(datosMaquina, terminarPararOperacion, terminarPararPieza, operacionesActivas,
                operacionesPendientes, permitirContinuar, cerrarTurnoDirectamente, cerrarTurno, esResumen, infAsignacionMultiple, infAsignacionMultiplePendiente);
            NavigationPage.SetHasNavigationBar(terminarAsignacionMultiple, true);
            Application.Current.MainPage.Navigation.PushModalAsync(terminarAsignacionMultiple);
        }

        public async void navegarAsignarOF_nSerie_colada_lote(DatosMaquina datosMaquina, int idOperacion, bool solicitarColada, bool solicitarLote, bool solicitarNSerie,
            bool asignarDirectamente = false, bool pararOperacionAnterior = false, bool finalizarOperacionAnterior = false, Update_CantidadesYEstadoOperacionLista updateLista = null,
            bool piezaAchatarrada = false, bool asignacionMultiple = false)
        {
            appearingDissapearingIOS.onDisappearingIOS();

            // Every argument goes straight to the page unchanged, and that page is shown with its
            // navigation bar hidden.
            AsignarOF_nSerie_colada_lote oF_NSerieColadaLote = new AsignarOF_nSerie_colada_lote(datosMaquina, idOperacion, solicitarColada, solicitarLote,
                solicitarNSerie, asignarDirectamente, pararOperacionAnterior, finalizarOperacionAnterior, updateLista, piezaAchatarrada, asignacionMultiple);
            NavigationPage.SetHasNavigationBar(oF_NSerieColadaLote, false);
            Application.Current.MainPage.Navigation.PushModalAsync(oF_NSerieColadaLote);
        }

        //Planificado
        public void navegarPlanificado()
        {
            if (!canNavigate()) //no ir hacia atras si no estas en primer plano
            {
                return;
            }

            appearingDissapearingIOS.onDisappearingIOS();

            Planificado planificado = new Planificado(datosMaquina);
            NavigationPage.SetHasNavigationBar(planificado, false);
            Application.Current.MainPage.Navigation.PushModalAsync(planificado);
        }

        //Gestor documental
        public void navegarGestorDocumental()
        {
            if (!canNavigate()) //no ir hacia atras si no estas en primer plano
            {
                return;
            }

            appearingDissapearingIOS.onDisappearingIOS();

            GestorDocumental gestorDocumental = new GestorDocumental(datosMaquina, "", "");
            NavigationPage.SetHasNavigationBar(gestorDocumental, false);
            Application.Current.MainPage.Navigation.PushModalAsync(gestorDocumental);
        }

        //Calidad
        public void navegarCalidad(bool desdeTerminarOperacion = false, bool desdeTerminarPreparacion = false)
        {
            if (!canNavigate()) //no ir hacia atras si no estas en primer plano
            {
                return;
            }

            appearingDissapearingIOS.onDisappearingIOS();

            // Picks the page in order: CalidadTiempo when tieneCalidadTiempo is set, else
            // CalidadSeriado when numeroSerieHP is anything but "-", else Calidad. Example:
            // tieneCalidadTiempo false and numeroSerieHP "-" give Calidad. A null numeroSerieHP
            // throws at Equals once the first test fails.
            if (datosMaquina.tieneCalidadTiempo)
            {
                // Only this page receives the two origin flags; the other two are built from
                // datosMaquina alone.
                CalidadTiempo calidadTiempo = new CalidadTiempo(datosMaquina, desdeTerminarOperacion, desdeTerminarPreparacion);
                NavigationPage.SetHasNavigationBar(calidadTiempo, false);
                Application.Current.MainPage.Navigation.PushModalAsync(calidadTiempo);
            }
            else if (!datosMaquina.numeroSerieHP.Equals("-"))
            {
                CalidadSeriado calidadSeriado = new CalidadSeriado(datosMaquina);
                NavigationPage.SetHasNavigationBar(calidadSeriado, false);
                Application.Current.MainPage.Navigation.PushModalAsync(calidadSeriado);
            }
            else
            {
                Calidad calidad = new Calidad(datosMaquina);
                NavigationPage.SetHasNavigationBar(calidad, false);
                Application.Current.MainPage.Navigation.PushModalAsync(calidad);
            }
        }

        //Perdidas
        public void navegarPerdidas()
        {
            if (!canNavigate()) //no ir hacia atras si no estas en primer plano
            {
                return;
            }

            appearingDissapearingIOS.onDisappearingIOS();

            Perdidas Perdidas = new Perdidas(datosMaquina, false, false, false, false);
            NavigationPage.SetHasNavigationBar(Perdidas, false);
            Application.Current.MainPage.Navigation.PushModalAsync(Perdidas);
        }

        //Mantenimientos
        public void navegarMantenimientos(MaquinaViewModel maquinaVM)
        {
            if (!canNavigate()) //no ir hacia atras si no estas en primer plano
            {
                return;
            }

            appearingDissapearingIOS.onDisappearingIOS();

            // idProcesos_Tipo 4 opens prueba, built from the view model passed in and pushed
            // without animation. Every other value opens MantenimientosAsignar from the machine
            // name, id and offline flag.
            if (datosMaquina.idProcesos_Tipo != 4)
            {
                MantenimientosAsignar MantenimientosAsignar = new MantenimientosAsignar(datosMaquina.nombre, datosMaquina.id, datosMaquina.puestoOffline);
                NavigationPage.SetHasNavigationBar(MantenimientosAsignar, false);
                Application.Current.MainPage.Navigation.PushModalAsync(MantenimientosAsignar);
            }
            else if (datosMaquina.idProcesos_Tipo == 4)
            {
                prueba prueba = new prueba(maquinaVM);
                Application.Current.MainPage.Navigation.PushModalAsync(prueba,false);
            }

        }

        //Herramientas
        public void navegarHerramientas()
        {
            if (!canNavigate()) //no ir hacia atras si no estas en primer plano
            {
                return;
            }

            appearingDissapearingIOS.onDisappearingIOS();

            // Sent with NavegacionMaquina as the sender type, so it reaches only subscribers
            // registered for that sender. The dispose handlers in AppearingDissapearingIOS listen
            // for Maquinas and MaquinaViewModel instead.
            MessagingCenter.Send(this, "dispose");
            // Built with null rather than with the machine data.
            AltasBajasConsumibles altasBajasConsumibles = new AltasBajasConsumibles(null);
            NavigationPage.SetHasNavigationBar(altasBajasConsumibles, false);
            Application.Current.MainPage.Navigation.PushModalAsync(altasBajasConsumibles);
        }

        //Cabezal

        public void navegarCabezal()
        {
            if (!canNavigate()) //no ir hacia atras si no estas en primer plano
            {
                return;
            }

            // Sends the same message as navegarHerramientas, but here it goes out before the
            // return handlers are registered.
            MessagingCenter.Send(this, "dispose");
            appearingDissapearingIOS.onDisappearingIOS();

            Roturadeherramienta roturadeherramienta = new Roturadeherramienta(datosMaquina);
            NavigationPage.SetHasNavigationBar(roturadeherramienta, false);
            Application.Current.MainPage.Navigation.PushModalAsync(roturadeherramienta);
        }

        //Manuales

        public void navegarManuales()
        {
            if (!canNavigate()) //no ir hacia atras si no estas en primer plano
            {
                return;
            }

            appearingDissapearingIOS.onDisappearingIOS();

            Manuales manuales = new Manuales(datosMaquina);
            NavigationPage.SetHasNavigationBar(manuales, false);
            Application.Current.MainPage.Navigation.PushModalAsync(manuales);
        }

        //Alarmas 

        public void navegarAlarmas()
        {
            if (!canNavigate()) //no ir hacia atras si no estas en primer plano
            {
                return;
            }

            appearingDissapearingIOS.onDisappearingIOS();

            // Alarmas takes a MaquinaData, so only these seven fields reach it; the rest of
            // DatosMaquina is not passed on.
            MaquinaData maquinaData = new MaquinaData()
            {
                id = datosMaquina.id,
                nombre = datosMaquina.nombre,
                idProceso = datosMaquina.idProceso,
                idProcesos_Tipo = datosMaquina.idProcesos_Tipo,
                puestoOffline = datosMaquina.puestoOffline,
                multipuesto = datosMaquina.multipuesto,
                escaneoPegatina_hmi = datosMaquina.escaneoPegatina_hmi
            }

            ;

            Alarmas alarmas = new Alarmas(maquinaData);
            NavigationPage.SetHasNavigationBar(alarmas, false);
            Application.Current.MainPage.Navigation.PushModalAsync(alarmas);
        }
    }

}
