/*
 * Builds the list of shift sign-ins for the machines on which the current user holds the
 * RealizadorYCodigos permission. If the user's machine ids and permissions are not yet lists, it
 * first parses them from comma-separated strings. The constructor subscribes to messages from
 * Turnos pages that check a machine or unassign an operator, and to dispose messages from Turnos
 * and MaquinasHomeService that drop subscriptions. It then runs the load through AsyncContext, and
 * the loaded sign-ins are also stored in GlobalObject.ListaFichajes. Checking a machine reloads
 * its data and copies the operator's process onto it. When the machine has a usable HP serial
 * number, it also asks the quality service to create theoretical frequencies.
 */
using System;
using System.Collections.Generic;
using FendaFen.Portable.Services;
using FendaFen.Portable.Models;
using System.Linq;
using Xamarin.Forms;
using System.Collections.ObjectModel;
using FendaFen.Portable.Models.Calidad;
using Nito.AsyncEx;

namespace FendaFen.Portable.ViewModels.TurnosViewModel
{
    public class TurnosViewModel : BaseModel
    {
        #region Properties     
        TurnosService _turnosService;

        private readonly MaquinaService _maquinaService = new MaquinaService();

        private readonly CalidadService _calidadService = new CalidadService();
        private ObservableCollection<itemFichajeMaquinas> turnosMaquina;
        public ObservableCollection<itemFichajeMaquinas> TurnosMaquina
        {
            get => turnosMaquina;
            set
            {
                turnosMaquina = value;
                OnPropertyChanged(nameof(turnosMaquina));
            }
        }
        #endregion
        #region CTRL

        public TurnosViewModel()
        {
            _turnosService = new TurnosService();

            // Parsing happens only when either list is missing; once built, both lists on UserData
            // are reused.
            if (GlobalObject.UserData.permisosMaquinasL == null || GlobalObject.UserData.idMaquinasL == null)
            {
                cargarPermisos();

            }

            MessagingCenter.Subscribe<Turnos, int>(this, "comprobarMaquina", (sender, idMaquina) =>
            {
                comprobarMaquina(idMaquina);
            });
            MessagingCenter.Subscribe<Turnos, int>(this, "desasignarOperario", (sender, idMaquina) =>
            {
                desasignarOperario(idMaquina);
            });
            MessagingCenter.Subscribe<MaquinasHomeService>(this, "dispose", (sender) =>
            {
                MessagingCenter.Unsubscribe<MaquinasHomeService, int>(this, "desasignarOperario");
                MessagingCenter.Unsubscribe<MaquinasHomeService>(this, "dispose");
            });
            MessagingCenter.Subscribe<Turnos>(this, "dispose", (sender) =>
            {
                MessagingCenter.Unsubscribe<Turnos>(this, "dispose");
                MessagingCenter.Unsubscribe<Turnos, int>(this, "comprobarMaquina");
                MessagingCenter.Unsubscribe<Turnos, int>(this, "desasignarOperario");
            });
            // AsyncContext.Run executes cargarTurnos on its own single-threaded context and blocks
            // until its pending asynchronous work ends, so TurnosMaquina is set before the
            // constructor returns.
            AsyncContext.Run(() => cargarTurnos());
        }
        #endregion

        #region Methods
        /// <summary>
        /// Se separan los dos strings en la llamada del servicio y en este caso simplemente para la transformacion a int 
        /// en lugar de pintar los numeros en la asignacion
        /// </summary>
        /// 
        private void cargarPermisos()
        {

            // Both strings are split on commas and read in parallel, so index z of the ids pairs
            // with index z of the permissions. For example, "5,8" and "2,3" give ids [5,8] with
            // permissions [2,3]. A non-numeric item throws FormatException, and fewer permission
            // items than ids throws on the index.
            var maquinasStr = GlobalObject.UserData.idMaquinasStr.Split(',');
            var permStr = GlobalObject.UserData.permisoMaquinasStr.Split(',');
            GlobalObject.UserData.idMaquinasL = new List<int>();
            GlobalObject.UserData.permisosMaquinasL = new List<int>();


            for (int z = 0; z < maquinasStr.Length; z++)
            {
                GlobalObject.UserData.idMaquinasL.Add(Int32.Parse(maquinasStr[z]));
                GlobalObject.UserData.permisosMaquinasL.Add(Int32.Parse(permStr[z]));
            }
        }
        private async void cargarTurnos()
        {
            // A null service result is replaced by a new listaFichajeMaquinas before filtering.
            var fichajeMaquinas = await _turnosService.getFichajesMaquina() ?? new listaFichajeMaquinas();
            GlobalObject.ListaFichajes = fichajeMaquinas;
            var fichajesActivos = fichajeMaquinas.data.Where(fichajeMaquina => maquinaActiva(fichajeMaquina)).ToList();
            this.TurnosMaquina = new ObservableCollection<itemFichajeMaquinas>(fichajesActivos.Select(fichaje =>
            {
                var myName = GlobalObject.UserData.Nombre;

                // A sign-in marked as held by someone else counts as the user's own when the
                // operator text contains the user's name.
                if (fichaje.activoOtro && fichaje.operario.Contains(myName))
                {
                    fichaje.activoOtro = false;
                }
                // The label is set on every item, whether or not another operator holds it.
                fichaje.turnoOcupadoPor = "Turno ocupado por " + fichaje.operario;
                return fichaje;
            }));
        }

        private bool maquinaActiva(itemFichajeMaquinas fichajeMaquina)
        {
            // A sign-in is kept only when its machine id is in the user's list and the permission
            // at the same index is RealizadorYCodigos. With ids [5,8] and permissions [2,3],
            // machine 8 is judged by permission 3.
            if (!GlobalObject.UserData.idMaquinasL.Contains(fichajeMaquina.idMaquina))
            {
                return false;
            }
            var indexMaquina = GlobalObject.UserData.idMaquinasL.IndexOf(fichajeMaquina.idMaquina);

            if (GlobalObject.UserData.permisosMaquinasL[indexMaquina] != (int)TipoPermisoOperario.RealizadorYCodigos)
            {
                return false;
            }
            return true;
        }

        private async void comprobarMaquina(int idMaquina)
        {
            var maquina = await _maquinaService.recargarDatosMaquina(idMaquina);
            // The process is copied before the serial check, so the copy happens even for machines
            // without an HP serial.
            await _turnosService.copiarProcesoOperario(idMaquina, GlobalObject.UserData.numOperario);

            // A null, empty or "-" serial stops here, so frequencies are created only for machines
            // with a real serial.
            if (string.IsNullOrEmpty(maquina.numeroSerieHP) ||
                maquina.numeroSerieHP.Equals("-"))
            {
                return;
            }

            var crearFrecRequest = new CrearFrecuenciasTeoricasRequest
            {
                idMaquina = maquina.id,
                idOperacion = maquina.idOperacion,
                idOperario = GlobalObject.UserData.numOperario

            };

            // This call is not awaited, so the method ends without waiting for the frequencies to
            // be created.
            _calidadService.crearFrecuenciasTeoricas(crearFrecRequest);
        }
        private async void desasignarOperario(int idMaquina)
        {
            var maquina = await _maquinaService.recargarDatosMaquina(idMaquina);
            var mantenimiento = maquina.puestoOffline;

        }
        #endregion
    }
}
