/*
 * Bindable serial-number record for a utillaje: an id, an nSerie string and a consumable id. The
 * constructor writes the private fields directly, so building one raises no event. Each setter
 * notifies on every assignment without comparing, so setting an unchanged value still raises
 * PropertyChanged.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace FendaFen.Portable.Models.Calidad
{
    public class numSerieUtillaje : INotifyPropertyChanged
    {
        private int Id;
        private string NSerie;
        private int IdConsumible;

        public numSerieUtillaje(int id, string nSerie, int idConsumible)
        {
            Id = id;
            NSerie = nSerie;
            IdConsumible = idConsumible;
        }

        public int id
        {
            get => this.Id;

            set
            {
                this.Id = value;
                this.NotifyPropertyChanged();
            }
        }

        public string nSerie
        {
            get => this.NSerie;

            set
            {
                this.NSerie = value;
                this.NotifyPropertyChanged();
            }
        }
        public int idConsumible
        {
            get => this.IdConsumible;

            set
            {
                this.IdConsumible = value;
                this.NotifyPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// With no subscribers the null-conditional call does nothing.
        /// </summary>
        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
