/*
 * Loads the machine activation states for one device from a service when constructed, and keeps a
 * list of active machine ids that page messages then edit. When the page sends "dispose", it saves
 * that list as a comma-joined string. If the service returns no states but a global list of
 * configured machines exists, it first saves the machines flagged as stored in the app as the
 * device's configuration. It then reloads the states and clears both the global list and its
 * stored application property. MessagingCenter subscriptions keyed to MaquinasActivas senders
 * carry every change, and the dispose message removes all five before saving.
 */
using FendaFen.Portable.Models;
using FendaFen.Portable.Models.MaquinaModels;
using FendaFen.Portable.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;

namespace FendaFen.Portable.ViewModels
{
    internal class viewModelConfiguracionMaquinas : BaseModel
    {
        private readonly ConfiguracionMaquinasService configuracionMaquinasService;
        private readonly string idDispositivo;
        private bool isBusy;
        private ObservableCollection<EstadoMaquina> maquinas;
        private bool todasActivas;

        public bool IsBusy
        {
            get => isBusy;
            set
            {
                isBusy = value;
                OnPropertyChanged(nameof(IsBusy));
            }
        }

        public ObservableCollection<EstadoMaquina> Maquinas
        {
            get => maquinas;
            set
            {
                maquinas = value;
                OnPropertyChanged(nameof(Maquinas));
            }
        }

        public bool TodasActivas
        {
            get => todasActivas;
            set
            {
                todasActivas = value;
                OnPropertyChanged(nameof(TodasActivas));
            }
        }

        /// <summary>
        /// Ids that guardarConfiguracion sends as active. The list starts empty, is filled from the
        /// loaded states by cargarDatos or crearConfiguracion, and is then edited by the message
        /// handlers.
        /// </summary>
        private List<int> maquinasActivas = new List<int>();

        public viewModelConfiguracionMaquinas(string idDispositivo)
        {
            configuracionMaquinasService = new ConfiguracionMaquinasService();
            this.idDispositivo = idDispositivo;
            // cargarDatos is async void, so the constructor returns and subscribes before the
            // states arrive; IsBusy stays true while loading runs.
            cargarDatos();
            subscribe2MessagingCenters();
        }

        private void subscribe2MessagingCenters()
        {
            MessagingCenter.Subscribe<MaquinasActivas, int>(this, "activarMaquina", (sender, idMaquina) =>
            {
                activarMaquina(idMaquina);
            });
            MessagingCenter.Subscribe<MaquinasActivas, int>(this, "desactivarMaquina", (sender, idMaquina) =>
            {
                desactivarMaquina(idMaquina);
            });
            MessagingCenter.Subscribe<MaquinasActivas>(this, "activarTodas", (sender) =>
           {
               activarTodas();
           });
            MessagingCenter.Subscribe<MaquinasActivas>(this, "desactivarTodas", (sender) =>
            {
                desactivarTodas();
            });
            // Unsubscribing first means no later message can change the list after the save has
            // read it.
            MessagingCenter.Subscribe<MaquinasActivas>(this, "dispose", (sender) =>
            {
                unsubscribeFromMessagingCenters();
                guardarConfiguracion();
            });
        }

        private void unsubscribeFromMessagingCenters()
        {
            MessagingCenter.Unsubscribe<MaquinasActivas, int>(this, "activarMaquina");
            MessagingCenter.Unsubscribe<MaquinasActivas, int>(this, "desactivarMaquina");
            MessagingCenter.Unsubscribe<MaquinasActivas>(this, "activarTodas");
            MessagingCenter.Unsubscribe<MaquinasActivas>(this, "desactivarTodas");
            MessagingCenter.Unsubscribe<MaquinasActivas>(this, "dispose");
        }

        private async void cargarDatos()
        {
            IsBusy = true;
            // The id sent here has every '+' and '=' replaced by '0', so "ab+c=" becomes "ab0c0";
            // crearConfiguracion passes the id unchanged.
            this.Maquinas = await configuracionMaquinasService.getEstadoMaquinas(idDispositivo.Replace('+', '0').Replace('=', '0'));
            // A null result or an empty list falls through to the branches below.
            if (maquinas?.Count > 0)
            {
                maquinasActivas = this.Maquinas.Where(maquina => maquina.activa).Select(maquina => maquina.idMaquina).ToList();
                // With 3 states, 3 active gives true and 2 active gives false.
                TodasActivas = maquinasActivas.Count == maquinas.Count;
                IsBusy = false;
            }
            else if (GlobalObject.MaquinasConfiguradas == null || GlobalObject.MaquinasConfiguradas?.Count == 0)
            {
                IsBusy = false;
            }
            else
            {
                // IsBusy stays true on this path until crearConfiguracion finishes.
                crearConfiguracion(GlobalObject.MaquinasConfiguradas);
            }
        }

        private async void crearConfiguracion(List<Models.MaquinaModel.MaquinaModel.MaquinaData> maquinasConfiguradas)
        {
            // Only machines flagged guardadaEnApp are saved. For example, flagged ids 4 and 9 are
            // sent as "4,9".
            List<int> maquinasIds = maquinasConfiguradas?.Where(maquina => maquina.guardadaEnApp)?.Select(maquina => maquina.id)?.ToList();
            string stringMaquinasIds = String.Join(",", maquinasIds);
            await configuracionMaquinasService.guardarConfiguracionMaquinas(stringMaquinasIds, idDispositivo);
            this.Maquinas = await configuracionMaquinasService.getEstadoMaquinas(idDispositivo);
            maquinasActivas = this.Maquinas?.Where(maquina => maquina.activa)?.Select(maquina => maquina.idMaquina)?.ToList() ?? new List<int>();
            TodasActivas = this.Maquinas?.Count > 0 && maquinasActivas.Count == this.Maquinas.Count;
            // Clearing the global list and its stored property means a later cargarDatos takes the
            // empty branch instead of creating the configuration again.
            GlobalObject.MaquinasConfiguradas = null;
            Application.Current.Properties.Remove("MaquinasConfiguradas");
            IsBusy = false;
        }

        private void activarMaquina(int idMaquina)
        {
            // Id 0 is ignored, and an id already present is skipped, so the saved string lists
            // each id once.
            if(idMaquina == 0)
            {
                return;
            }
            if (maquinasActivas.Contains(idMaquina))
            {
                return;
            }
            maquinasActivas.Add(idMaquina);
        }

        private void desactivarMaquina(int idMaquina)
        {
            // Rebuilds the list without that id; an id that is not in the list leaves the contents
            // unchanged.
            maquinasActivas = maquinasActivas.Where(maquina => maquina != idMaquina).ToList();
        }

        private void activarTodas()
        {
            // Unlike the single-machine handlers, the bulk handlers also set activa on every
            // loaded state so that the shown items match the list. They require Maquinas to be
            // loaded.
            maquinasActivas = this.Maquinas.Select(maquina => maquina.idMaquina).ToList();
            foreach (EstadoMaquina maquina in this.Maquinas)
            {
                maquina.activa = true;
            }
        }

        private void desactivarTodas()
        {
            maquinasActivas.Clear();
            foreach (EstadoMaquina maquina in this.Maquinas)
            {
                maquina.activa = false;
            }
        }

        private async void guardarConfiguracion()
        {
            // Ids 3 and 7 give "3,7", and an empty list sends an empty string.
            string stringMaquinasActivas = String.Join(",", maquinasActivas);
            await configuracionMaquinasService.guardarConfiguracionMaquinas(stringMaquinasActivas, this.idDispositivo);
        }
    }
}
