using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace FendaFen.Portable.ViewModels
{
    /// <summary>
    /// Base de los view models y modelos enlazados: avisa a la vista de los cambios de sus propiedades
    /// </summary>
    public class BaseModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
