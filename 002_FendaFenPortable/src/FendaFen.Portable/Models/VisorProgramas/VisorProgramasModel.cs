/*
 * Describes repositories, the programs stored in them, and their links to machines.
 * RepositorioProgramaModel is the only bindable type: its index and seleccionado setters raise
 * PropertyChanged. VisorProgramasModel has no members.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace FendaFen.Portable.Models.VisorProgramas
{
    class VisorProgramasModel
    {
        public VisorProgramasModel()
        {
        }
    }


    /// <summary>
    /// Link row pairing one repository id with one machine id.
    /// </summary>
    public class RepositorioMaquina
    {
        public int id { get; set; }
        public int idRepositorio { get; set; }
        public int idMaquina { get; set; }
    }

    /// <summary>
    /// Unlike RepositorioProgramaModel, its index and seleccionado raise no change notification, so
    /// bound views do not refresh when code sets them.
    /// </summary>
    public class RepositorioModel
    {
        public int id { get; set; }
        public  string nombre { get; set; }
        public string descripcion { get; set; }
        public int tipoDecodificacion { get; set; }
        public string ruta { get; set;}
        public int index { get; set; }
        public bool seleccionado { get; set;}
    }

    public class RepositorioProgramaModel : INotifyPropertyChanged
    {
        public int idRepositorioProgramas { get; set; }
        public int idMaquina { get; set; }
        public int idRepositorio { get; set; }
        public int idOperacionPredefinida { get; set; }
        public string nombreOperacion { get; set; }
        public int version { get; set; }
        public string nombrePrograma { get; set; }
        public string nombreCompleto { get; set; }

        private int _index;
        public int index
        {
            get { return _index; }
            // Raises PropertyChanged on every set, even when the value is unchanged, unlike the
            // row items that compare before notifying.
            set { 
                _index = value;
                OnPropertyChanged();
            }
        }

        private bool _seleccionado;
        public bool seleccionado { 
            get { return _seleccionado; } 
            set { 
                _seleccionado = value;
                OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName supplies the calling property's name, so the setters pass nothing. The
        /// null-conditional invoke skips the event when there are no subscribers.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string name = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

    }

    public class ProgramaEnMaquina
    {
        public string nombrePrograma { get; set; }
        public int idRepositorioPrograma { get; set; }
        public int idRepositorio { get; set; }
        public int idMaquina { get; set; }
    }

    /// <summary>
    /// Same as ProgramaEnMaquina but without idRepositorioPrograma.
    /// </summary>
    public class ProgramaEnRepositorio
    {
        public string nombrePrograma { get; set; }
        public int idRepositorio { get; set; }
        public int idMaquina { get; set; }
    }
}
