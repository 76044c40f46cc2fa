/*
 * Loads the program repositories and the repository programs for one machine, then exposes a
 * filtered copy of those programs for display. That copy holds either the programs whose
 * predefined operation matches the given operation id or all programs. CCambiarEstadoLista
 * switches between the two through DFiltrado, and a separate name search runs over the full list.
 * Commands send a program to the machine, marking the matching row as selected when the insert
 * succeeds, or send a machine program to a repository. CargarListas runs as async void from the
 * constructor, so the lists stay null until the service calls return.
 */
using FendaFen.Portable.Models.VisorProgramas;
using FendaFen.Portable.ViewModels.TurnosViewModel;
using FendaFen.Portable.Services;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using System.Windows.Input;

namespace FendaFen.Portable.ViewModels.VisorPrograma
{
    public class VisorProgramasViewModel : BaseModel
    {
        #region Properties     
        VisorProgramasService _visorProgramasService;
        ObservableCollection<RepositorioModel> listaRepositorios;
        ObservableCollection<RepositorioProgramaModel> listaRepositoriosProgramas;
        ObservableCollection<RepositorioProgramaModel> listaRepositoriosProgramasFiltrada;
        /// <summary>
        /// True while the displayed list is limited to programs for idOperacion; the constructor
        /// sets it to true.
        /// </summary>
        bool dFiltrado;

        public ObservableCollection<RepositorioModel> ListaRepositorios
        {
            get
            {
                return listaRepositorios;
            }
            set
            {
                listaRepositorios = value;
                OnPropertyChanged("ListaRepositorios");
            }
        }
        public ObservableCollection<RepositorioProgramaModel> ListaRepositoriosProgramas
        {
            get
            {
                return listaRepositoriosProgramas;
            }
            set
            {
                listaRepositoriosProgramas = value;
                OnPropertyChanged("ListaRepositoriosProgramas");
            }
        }
        public ObservableCollection<RepositorioProgramaModel> ListaRepositoriosProgramasFiltrada
        {
            get
            {
                return listaRepositoriosProgramasFiltrada;
            }
            set
            {
                listaRepositoriosProgramasFiltrada = value;
                OnPropertyChanged("ListaRepositoriosProgramasFiltrada");
            }
        }

        public bool DFiltrado
        {
            get
            {
                return dFiltrado;
            }
            set
            {
                dFiltrado = value;
                OnPropertyChanged("DFiltrado");
            }
        }
        public int idMaquina;
        /// <summary>
        /// A value of -1 makes CargarListas show all programs on first load, even though DFiltrado
        /// starts true.
        /// </summary>
        public int idOperacion;

        #region pruebas

        /// <summary>
        /// Every read of these properties creates a new Command, so each binding gets a fresh
        /// instance.
        /// </summary>
        public ICommand CSubirPrograma => new Command<ProgramaEnMaquina>((modelo) =>

        {
            SubirProgramaAMaquina(modelo);
        }); 
        public ICommand CBajarPrograma => new Command<ProgramaEnRepositorio>((modelo) =>
        {
            DescargarProgramaARepositorio(modelo);
        });
        public ICommand CCambiarEstadoLista => new Command(() =>
        {
            CambiarEstadoLista();
        });
        #endregion
        #endregion
        #region CTRL

        public VisorProgramasViewModel(int id, int idOperacion)
        {
            idMaquina = id;
            this.idOperacion = idOperacion;
            _visorProgramasService = new VisorProgramasService();
            // Set before loading, so the first toggle switches to the full list.
            DFiltrado = true;
            CargarListas();
        }
        #endregion

        #region metodos

        public async void CargarListas()
        {
            ListaRepositorios = await _visorProgramasService.GetRepositorios();
            ListaRepositoriosProgramas = await _visorProgramasService.GetRepositoriosProgramas(idMaquina);
            // index records each item's position in its list (0, 1, 2, …), and selection is
            // cleared so that no row starts selected.
            var index = 0;
            foreach (var rep in ListaRepositoriosProgramas)
            {
                rep.index = index;
                rep.seleccionado = false;
                index += 1;
            }
            index = 0;
            foreach (var rep in ListaRepositorios)
            {
                rep.index = index;
                rep.seleccionado = false;
                index += 1;
            }
            if (idOperacion != -1)
            {
                // For example, idOperacion 12 keeps only programs with idOperacionPredefinida 12.
                var operacionesEnable = ListaRepositoriosProgramas.Where(pr => pr.idOperacionPredefinida == idOperacion).ToList();
                ListaRepositoriosProgramasFiltrada = new ObservableCollection<RepositorioProgramaModel>(operacionesEnable);
            }
            else
            {
                ListaRepositoriosProgramasFiltrada = new ObservableCollection<RepositorioProgramaModel>(ListaRepositoriosProgramas);
            }
        }
        public void CambiarEstadoLista()
        {
            // The new value chooses the list: false shows all programs, and true applies the
            // operation filter again. With idOperacion -1, that filter matches only programs whose
            // predefined operation is -1.
            DFiltrado = !DFiltrado;
            if (!DFiltrado)
            {
                ListaRepositoriosProgramasFiltrada = new ObservableCollection<RepositorioProgramaModel>(ListaRepositoriosProgramas);
            }
            else
            {
                var operacionesEnable = ListaRepositoriosProgramas.Where(pr => pr.idOperacionPredefinida == idOperacion).ToList();
                ListaRepositoriosProgramasFiltrada = new ObservableCollection<RepositorioProgramaModel>(operacionesEnable);
            }
        }
        public void FiltrarPorNombre(string valor)
        {
            // Non-empty text matches by case-sensitive substring over the full list and ignores
            // the operation filter, so "AB" matches "XAB1" but not "xab1". Empty text shows the
            // full list object itself rather than a copy.
            if (valor != "")
            {
                this.ListaRepositoriosProgramasFiltrada = new ObservableCollection<RepositorioProgramaModel>(ListaRepositoriosProgramas.Where(pr => pr.nombrePrograma.Contains(valor)).ToList());

            }
            else
            {
                ListaRepositoriosProgramasFiltrada = ListaRepositoriosProgramas;
            }
        }

        public async void SubirProgramaAMaquina(ProgramaEnMaquina modelo)
        {
            var result = await _visorProgramasService.Insert_ProgramaEnMaquina(modelo);
            // A positive result counts as success. Only the displayed row whose repository program
            // id matches the uploaded one ends up selected, and all other displayed rows are
            // cleared.
            if (result > 0)
            {
                foreach (var rep in ListaRepositoriosProgramasFiltrada)
                {
                    rep.seleccionado = false;
                    if (rep.idRepositorioProgramas == modelo.idRepositorioPrograma)
                    {
                        rep.seleccionado = true;
                    }
                }
            }
        }
        public async void DescargarProgramaARepositorio(ProgramaEnRepositorio modelo)
        {
            var result = await _visorProgramasService.Insert_ProgramaEnRepositorio(modelo);
        }

        #endregion
    }
}
