using FendaFen.Portable.Models.GestionDocumental;
using FendaFen.Portable.Services;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace FendaFen.Portable.ViewModels.GestionDocumental
{
    /// <summary>
    /// Esta clase viewModel se encarga de mostrar la lista de gestión documental
    /// </summary>
    public class GestionDocumentalViewModel : BaseModel
    {
        //definición servicio para la carga de las listas de gestión documental
        GestionDocumentalService _gestionDocumentalService;
        //parametro idop para la carga de la información
        private string idOp = "";
        //lista de elementos de gestión documental
        ObservableCollection<GestionDocumentalItem> listaGestionDocumental = new ObservableCollection<GestionDocumentalItem>();
        //variable que nos muestra el icono de carga
        private bool isBusy;
        /// <summary>
        /// propiedad que posee la lista de elementos de gestión documental
        /// </summary>
        public ObservableCollection<GestionDocumentalItem> ListaGestionDocumental
        {
            get
            {
                return listaGestionDocumental;
            }

            set
            {

                listaGestionDocumental = value;
                // The string must match the property name for bindings to refresh.
                OnPropertyChanged("ListaGestionDocumental");

            }
        }
        /// <summary>
        /// Propiedad que nos indica si está ejecutando y en espera de resouesta de datos
        /// </summary>
        public bool IsBusy
        {
            get
            {
                return isBusy;
            }

            set
            {
                isBusy = value;

                OnPropertyChanged("IsBusy");
            }
        }

        /// <summary>
        /// Viewmodel de gestión documental
        /// </summary>
        public GestionDocumentalViewModel() { }
        /// <summary>
        /// Contrustor viewmodel de gestión documental
        /// </summary>
        /// <param name="idOp">idop</param>
        public GestionDocumentalViewModel(string idOp)
        {
            // Only this constructor creates the service. Built with the parameterless constructor,
            // back2Root would fail on a null service.
            _gestionDocumentalService = new GestionDocumentalService();

            this.idOp = idOp;

            // The call is not awaited, so the constructor returns before the data arrives. The
            // list stays empty until the service call completes and replaces it.
            loadData();
        }
        /// <summary>
        /// Método para cargar los datos del servicio de gestión documental
        /// </summary>
        /// <returns></returns>
        async Task loadData()
        {
            IsBusy = true;
            // Assigning through the property, instead of filling the existing collection, raises
            // PropertyChanged so bindings pick up the new instance.
            ListaGestionDocumental = await _gestionDocumentalService.CargarListaGestorDocumental(idOp);
            IsBusy = false;
        }
        /// <summary>
        /// Método para limpiar la lista de gestión documental
        /// </summary>
        public void clearListaGestionDocumental()
        {

            // This edits the current instance in place, so views see CollectionChanged rather than
            // PropertyChanged.
            ListaGestionDocumental.Clear();
        }
        /// <summary>
        /// Método para agregar modelo gestion documental a lista gestión documental
        /// </summary>
        /// <param name="tempDoc">modelo de datos gestión documental</param>
        public void addListaGestionDocumental(GestionDocumentalItem tempDoc)
        {
            ListaGestionDocumental.Add(tempDoc);
        }
        /// <summary>
        /// Método para devolverse a la carga de lista de gestión documental de raíz
        /// </summary>
        /// <returns></returns>
        public async Task back2Root()
         {
            IsBusy = true;
            // This reloads the root list with the idOp given at construction, the same call
            // loadData makes.
            ListaGestionDocumental = await _gestionDocumentalService.CargarListaGestorDocumental(idOp);
            IsBusy = false;
        }
    }
}
