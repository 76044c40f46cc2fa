/*
 * Machine id and name plus an activa flag whose setter calls BaseModel's OnPropertyChanged.
 */
using FendaFen.Portable.ViewModels;

namespace FendaFen.Portable.Models.MaquinaModels
{
    public class EstadoMaquina : BaseModel
    {
        public int idMaquina { get; set; }
        public string nombreMaquina { get; set; }
        private bool _activa;
        public bool activa
        {
            get
            {
                return _activa;
            }
            set
            {
                // Notifies on every set, even when the new value equals the old one.
                _activa = value;
                OnPropertyChanged("activa");
            }
        }
    }
}
