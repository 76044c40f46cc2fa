/*
 * Backs a log-out screen that lists the machines the operator is clocked in on and lets them close
 * one machine's shift or the whole session. The constructor takes a snapshot of the active
 * clock-ins. cargarDatos then fetches the open operations, unjustified stops and clocked hours for
 * those machine ids, and prepararDatos merges the three results into one CerrarSesionModel row per
 * machine in MaquinasGrid. The Application.Current.Properties flags cerrarSesionDirecto,
 * cerrarSesion_justificarParadas and cerrarSesion_pararOperacion decide whether closing asks for
 * confirmation, opens the open-operations list or ends the session at once. Closing one machine's
 * shift deactivates its clock-in, syncs shifts and reloads the grid.
 */
using FendaFen.Portable.Idiomas;
using FendaFen.Portable.Models;
using FendaFen.Portable.Models.CerrarSesion;
using FendaFen.Portable.Models.FinalizarPararOperacion;
using FendaFen.Portable.Models.PerdidasModel;
using FendaFen.Portable.Models.TurnosModel;
using FendaFen.Portable.Services;
using FendaFen.Portable.Services.MaquinasService;
using Plugin.LocalNotifications;
using Plugin.LocalNotifications.Abstractions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace FendaFen.Portable.ViewModels.CerrarSesion
{
    public class CerrarSesionViewModel : BaseModel
    {
        OperacionesService _operacionesService = new OperacionesService();
        MaquinaService _maquinaService = new MaquinaService();
        TurnosService _turnosService = new TurnosService();

        /// <summary>
        /// Results of the last cargarDatos call, read by prepararDatos and CerrarSesion_Aceptar;
        /// they stay null until the first load has finished.
        /// </summary>
        ObservableCollection<OperacionesAbiertas> tieneOperacionesAbiertas;
        listadAsignOperacionesNew listaParadasNoJustificadas;
        TurnosModelLista listaInformacionTurnos;

        /// <summary>
        /// The list is copied at construction but holds the same item objects, so activo changes
        /// made through GlobalObject.ListaFichajes are visible here while added or removed entries
        /// are not.
        /// </summary>
        List<itemFichajeMaquinas> listaFichajesActual;
        /// <summary>
        /// Fixed at construction and never changed, so reloading after updateFichaje still shows a
        /// row for a machine whose shift was just closed.
        /// </summary>
        List<int> idsMaquinasCerrarSesion;
        bool cerrarSesionDirecto;

        private ObservableCollection<CerrarSesionModel> _maquinasGrid;
        public ObservableCollection<CerrarSesionModel> MaquinasGrid
        {
            get { return _maquinasGrid; }
            set
            {
                _maquinasGrid = value;
                OnPropertyChanged("MaquinasGrid");
            }
        }

        private bool _isBusy;
        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                OnPropertyChanged("IsBusy");
            }
        }

        #region Commands
        public ICommand BackCommand
        {
            get
            {
                return new Command(() =>
                {
                    Back();
                });
            }
        }

        public ICommand CCerrarSesion_Aceptar
        {
            get
            {
                return new Command(() =>
                {
                    CerrarSesion_Aceptar();
                });
            }
        }
        #endregion

        public CerrarSesionViewModel()
        {
            // Read here so CerrarSesion_Aceptar knows the mode even before cargarDatos runs;
            // prepararDatos reads it again on every load.
            cerrarSesionDirecto = Convert.ToBoolean(Application.Current.Properties["cerrarSesionDirecto"]);
            // Obtengo las máquinas con sesión abierta ahora mismo
            listaFichajesActual = new List<itemFichajeMaquinas>(GlobalObject.ListaFichajes.data);
            idsMaquinasCerrarSesion = new List<int>();
            foreach (itemFichajeMaquinas items in listaFichajesActual)
            {
                if (items.activo)
                {
                    idsMaquinasCerrarSesion.Add(items.idMaquina);
                }
            }
        }

        /// <summary>
        /// Each request waits for the one before, and the grid is rebuilt only after the last one
        /// returns.
        /// </summary>
        public async void cargarDatos()
        {
            IsBusy = true;
            // All three requests use the same comma-separated id list; ids 3 and 7 give "3,7".
            tieneOperacionesAbiertas = await _operacionesService.TieneOperacionesAbiertas(String.Join(",", idsMaquinasCerrarSesion));
            listaParadasNoJustificadas = await _maquinaService.Get_paradasNoJustificadas(-1, DateTime.Now, String.Join(",", idsMaquinasCerrarSesion));
            listaInformacionTurnos = await _turnosService.getHorasFichadas(String.Join(",", idsMaquinasCerrarSesion), GlobalObject.UserData.numOperario);
            prepararDatos();
        }

        private void prepararDatos()
        {
            // Replaced on each load rather than cleared, so the setter raises the change and the
            // bound list shows the new rows.
            MaquinasGrid = new ObservableCollection<CerrarSesionModel>();
            cerrarSesionDirecto = Convert.ToBoolean(Application.Current.Properties["cerrarSesionDirecto"]);
            foreach (itemFichajeMaquinas fichaje in listaFichajesActual)
            {
                if (idsMaquinasCerrarSesion.Contains(fichaje.idMaquina))
                {
                    CerrarSesionModel vm = new CerrarSesionModel();

                    vm.idMaquina = fichaje.idMaquina;
                    vm.nombreMaquina = fichaje.nombre;
                    vm.imgMaquina = fichaje.imagenModelo;
                    vm.idSistemaDePaletizado = -1;  // no guarda sist paletizado
                    #region Coger información abierta
                    // Coger operación abierta de la máquina
                    OperacionesAbiertas operacionAbierta = tieneOperacionesAbiertas.FirstOrDefault(f => f.idMaquina == fichaje.idMaquina);
                    // With no open operation the ids become -1 and the texts empty;
                    // Click_Operacion and Click_Bonos pass these values on as they are.
                    if (operacionAbierta == null)
                    {
                        vm.numeroOF = "";
                        vm.idOperacion = -1;
                        vm.nombrePieza = "";
                        vm.nombreOperacion = "";
                        vm.nombreCompletoOperacion = "";
                        vm.idHP = -1;
                        vm.idHO = -1;
                        vm.numSerie = "";
                        vm.idProcesosTipo = -1;
                        vm.operacionAbierta = false;
                    }
                    else
                    {
                        vm.numeroOF = operacionAbierta.numeroOF;
                        vm.idOperacion = operacionAbierta.idOperacion;
                        vm.nombrePieza = operacionAbierta.nombrePieza;
                        vm.nombreOperacion = operacionAbierta.nombreOperacion;
                        // OF "1234", piece "Eje" and operation "Torneado" give "1234 - Eje -
                        // Torneado".
                        vm.nombreCompletoOperacion = vm.numeroOF + " - " + vm.nombrePieza + " - " + vm.nombreOperacion;
                        vm.idHP = operacionAbierta.idHP;
                        vm.idHO = operacionAbierta.idHO;
                        vm.numSerie = operacionAbierta.numSerie;
                        vm.idProcesosTipo = operacionAbierta.idProcesosTipo;
                        vm.operacionAbierta = true;
                    }
                    // Coger paradas abiertas de la máquina
                    int totalTiempoParadasSinJustificar = listaParadasNoJustificadas.data.Where(x => x.idMaquina == fichaje.idMaquina).ToList().Sum(parametro => parametro.tiemporeal);
                    // tiemporeal is summed for this machine's unjustified stops, and zero means
                    // there are none. Stops of 1800 and 1925 add to 3725, which is shown as "1h
                    // 2min" followed by the localized sinJustificar text.
                    if (totalTiempoParadasSinJustificar == 0)
                    {
                        vm.tiempoSinJustificar = "";
                        vm.bonosSinJustificar = false;
                    }
                    else
                    {
                        vm.tiempoSinJustificar = formatearTiempo(totalTiempoParadasSinJustificar) + " " + LangFile.sinJustificar;
                        vm.bonosSinJustificar = true;
                    }
                    // Coger situación de turno abierto para la máquina
                    TurnosModel informacionTurno = listaInformacionTurnos.data.FirstOrDefault(f => f.idMaquina == fichaje.idMaquina);
                    // In direct mode the shift column is hidden and the clocked time is dropped,
                    // even when the shift service returned data for this machine.
                    vm.turnoVisible = true;
                    if (cerrarSesionDirecto) vm.turnoVisible = false;
                    if (informacionTurno == null || cerrarSesionDirecto)
                    {
                        vm.tiempoFichado = "";
                        vm.turnoAbierto = false;
                    }
                    else
                    {
                        vm.tiempoFichado = formatearTiempo(informacionTurno.tiempo);
                        vm.turnoAbierto = true;
                    }
                    #endregion
                    MaquinasGrid.Add(vm);
                }
            }
            // IsBusy goes back to false only here, after the grid has been rebuilt.
            IsBusy = false;
        }

        async void Back()
        {
            await Application.Current.MainPage.Navigation.PopModalAsync(false);
        }

        async void CerrarSesion_Aceptar()
        {
            #region Presencia
            // Clock-ins closed earlier with Click_Turno are already inactive in ListaFichajes. If
            // none is left active, the session ends without a question.
            if (!cerrarSesionDirecto)
            {
                // Si al pulsar aceptar no queda ninguna máquina fichada simplemente cerramos sesión
                if (GlobalObject.ListaFichajes.data.Where(f => f.activo).FirstOrDefault() == null)
                {
                    GlobalObject.Maquinas.CerrarSesionTotal();
                }
                // Si queda alguna máquina abierta damos el mensaje de seguro y al aceptar cerramos todas las máquinas
                else if (await Application.Current.MainPage.DisplayAlert(LangFile.Aviso, LangFile.TurnosAbiertos1, LangFile.Aceptar, LangFile.No))
                {
                    // If the user declines, nothing changes and the modal stays open.
                    GlobalObject.Maquinas.CerrarSesionTotal();
                }
            }
            #endregion
            #region Directo
            else
            {
                // These two options matter only in direct mode; if neither is set, no warning is
                // shown before closing.
                bool _JustificarParadas = Convert.ToBoolean(Application.Current.Properties["cerrarSesion_justificarParadas"]);
                bool _PararOperacion = Convert.ToBoolean(Application.Current.Properties["cerrarSesion_pararOperacion"]);

                // Comprobamos si está marcada alguna de las opciones
                if (_PararOperacion || _JustificarParadas)
                {
                    // Primero devolvemos aviso a las máquinas que hay en trabajo o perdidas abiertas
                    bool HayOperacionesAbiertas = MaquinasGrid.Where(f => f.operacionAbierta).FirstOrDefault() != null;
                    // Both checks read MaquinasGrid, so they depend on cargarDatos having finished
                    // at least once.
                    bool HayBonosAbiertos = MaquinasGrid.Where(f => f.bonosSinJustificar).FirstOrDefault() != null;

                    // En caso de que haya, si no se acepta el mensaje no se cierra el modal
                    if (HayOperacionesAbiertas || HayBonosAbiertos)
                    {
                        // Declining returns before any clock-in is touched, so the session stays
                        // as it was.
                        if (!await Application.Current.MainPage.DisplayAlert(LangFile.Aviso, LangFile.AvisoOperacionEnCursoPerdidas, LangFile.Aceptar, LangFile.No))
                        {
                            return;
                        }
                    }
                }

                // Ahora cerramos los fichajes que nos quedaban activos
                foreach (itemFichajeMaquinas fichaje in GlobalObject.ListaFichajes.data)
                {
                    // Every clock-in in the global list is deactivated here, including any that
                    // are not in the grid.
                    fichaje.activo = false;
                }

                //Actualizamos los turnos
                GlobalObject.Turnos.UpdateFichajes(null);
                // When stopping operations is required and some are open, the open-operations list
                // is shown and CerrarSesionTotal is not called here. The clock-ins above have
                // already been deactivated by then.
                if (_PararOperacion && tieneOperacionesAbiertas.Count > 0)
                {
                    await Application.Current.MainPage.Navigation.PushModalAsync(new OperacionesAbiertasLista(tieneOperacionesAbiertas, true));
                    return;
                }
                // Reached when pararOperacion is off or the last load found no open operation.
                GlobalObject.Maquinas.CerrarSesionTotal();
            }
            #endregion
        }
        public void Click_Operacion(CerrarSesionModel maquina)
        {
            // Builds the machine context from the grid row; a row with no open operation passes
            // the -1 ids set in prepararDatos.
            TerminarAsignacionMultiple vistaOperaciones = new TerminarAsignacionMultiple(new DatosMaquina()
            {
                id = maquina.idMaquina,
                idOperacion = maquina.idOperacion,
                idProceso = maquina.idHP,
                idHistoricoOperaciones = maquina.idHO,
                numeroSerieHP = maquina.numSerie,
                idProcesos_Tipo = maquina.idProcesosTipo,
                idSistemaDePaletizado = maquina.idSistemaDePaletizado
            }, true, false, true, true, true, false, false, false, null, null);
            NavigationPage.SetHasNavigationBar(vistaOperaciones, true);
            Application.Current.MainPage.Navigation.PushModalAsync(vistaOperaciones);
        }
        public void Click_Bonos(CerrarSesionModel maquina)
        {
            // Same row data as Click_Operacion plus the machine name, but without the pallet
            // system id.
            Perdidas vistaBonos = new Perdidas(new DatosMaquina()
            {
                puestoOffline = false,
                id = maquina.idMaquina,
                nombre = maquina.nombreMaquina,
                idOperacion = maquina.idOperacion,
                idProceso = maquina.idHP,
                idHistoricoOperaciones = maquina.idHO,
                numeroSerieHP = maquina.numSerie,
                idProcesos_Tipo = maquina.idProcesosTipo
            }, false, false, false, true);
            NavigationPage.SetHasNavigationBar(vistaBonos, false);
            Application.Current.MainPage.Navigation.PushModalAsync(vistaBonos);
        }
        public async void Click_Turno(CerrarSesionModel maquina)
        {
            // Read again on every tap, so a change to these properties takes effect without
            // reloading.
            bool _JustificarParadas = Convert.ToBoolean(Application.Current.Properties["cerrarSesion_justificarParadas"]);
            bool _PararOperacion = Convert.ToBoolean(Application.Current.Properties["cerrarSesion_pararOperacion"]);

            // In every branch the shift is closed unless an alert is shown and the user declines.
            // The alert appears only when a set flag matches something open on the row, and its
            // text depends on which flags are set; with only pararOperacion set and no open
            // operation, the shift closes at once.
            if (!_PararOperacion && !_JustificarParadas)
            {
                // No cumple nignuna condición => simplemente cerramos máquina
                maquina.turnoAbierto = false;
                // The row is marked closed first; updateFichaje then rebuilds the whole grid and
                // replaces this row object.
                updateFichaje(maquina.idMaquina);
            }
            else if (_PararOperacion && _JustificarParadas)
            {
                // Cumple ambas condiciones
                if (maquina.operacionAbierta || maquina.bonosSinJustificar)
                {
                    // Damos mensaje pues sí hay algo abierto
                    if (await Application.Current.MainPage.DisplayAlert(LangFile.Aviso, LangFile.AvisoOperacionEnCursoPerdidas, LangFile.Aceptar, LangFile.No))
                    {
                        maquina.turnoAbierto = false;
                        updateFichaje(maquina.idMaquina);
                    }
                }
                else
                {
                    // Aunque esté activo todo no hay nada abierto (JUSTO EL CASO CONTRARIO DEL DE ARRIBA)
                    maquina.turnoAbierto = false;
                    updateFichaje(maquina.idMaquina);
                }
            }
            else if (_PararOperacion && !_JustificarParadas)
            {
                // Cumple solo "pararOperacion"
                if (maquina.operacionAbierta)
                {
                    // Damos mensaje pues sí hay algo abierto
                    if (await Application.Current.MainPage.DisplayAlert(LangFile.Aviso, LangFile.operacionEnCurso1, LangFile.Aceptar, LangFile.No))
                    {
                        maquina.turnoAbierto = false;
                        updateFichaje(maquina.idMaquina);
                    }
                }
                else
                {
                    // Aunque esté activo "pararOperacion" no hay nada abierto (JUSTO EL CASO CONTRARIO DEL DE ARRIBA)
                    maquina.turnoAbierto = false;
                    updateFichaje(maquina.idMaquina);
                }
            }
            else if (!_PararOperacion && _JustificarParadas)
            {
                // Cumple solo "justificarParadas"
                if (maquina.bonosSinJustificar)
                {
                    // Damos mensaje pues sí hay algo abierto
                    if (await Application.Current.MainPage.DisplayAlert(LangFile.Aviso, LangFile.AvisoPerdidas1, LangFile.Aceptar, LangFile.No))
                    {
                        maquina.turnoAbierto = false;
                        updateFichaje(maquina.idMaquina);
                    }
                }
                else
                {
                    // Aunque esté activo "justificarParadas" no hay nada abierto (JUSTO EL CASO CONTRARIO DEL DE ARRIBA)
                    maquina.turnoAbierto = false;
                    updateFichaje(maquina.idMaquina);
                }
            }
        }

        #region Utils
        private string formatearTiempo(int segundos)
        {
            // Integer division drops remainders: 3725 gives 1 hour, then (3725 - 3600) / 60 gives
            // 2 minutes, so the result is "1h 2min" and the leftover seconds are dropped.
            int horas = Convert.ToInt32(Math.Floor((double)(segundos / 3600)));
            int minutos = Convert.ToInt32(Math.Floor((double)((segundos - (horas * 60 * 60)) / 60)));
            return horas + "h " + minutos + "min";
        }

        /// <summary>
        /// Deactivates every clock-in for this machine id, including duplicates, waits for the
        /// shift sync, then reloads the grid.
        /// </summary>
        private async void updateFichaje(int idMaquina)
        {
            // En esta máquina en concreto, desactivamos el fichaje
            foreach(itemFichajeMaquinas fichaje in GlobalObject.ListaFichajes.data)
            {
                if(fichaje.idMaquina == idMaquina)
                {
                    fichaje.activo = false;
                }
            }
            await GlobalObject.Turnos.UpdateFichajes(null);
            // Not awaited, so this method returns before the grid has been rebuilt.
            cargarDatos();
        }
        #endregion
    }
}
