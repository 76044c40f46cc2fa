/*
 * Row model for a grid of historic records: text fields such as OF, Pieza, Operacion, Lote and
 * NSerie, a nullable end date and a selection flag. Only seleccionado raises PropertyChanged.
 * Every other property is a plain auto-property, so changing it after binding does not update the
 * view. A null fechaFin is allowed for rows without an end date.
 */
using System;
using System.ComponentModel;
using Telerik.XamarinForms.DataGrid;

namespace FendaFen.Portable.Models.HistoricoCalidad
{
    public class GridInicialHistoricoModel : INotifyPropertyChanged
    {
        private bool Seleccionado;
        public string OF { get; set; }
        public string OFPrimeraParte { get; set; }
        public string OFSegundaParte { get; set; }
        public int idOFs_Operacion { get; set; }
        public string Pieza { get; set; }
        public string PiezaPrimeraParte { get; set; }
        public string PiezaSegundaParte { get; set; }
        public string Parte { get; set; }
        public string PartePrimeraParte { get; set; }
        public string ParteSegundaParte { get; set; }
        public string Operacion { get; set; }
        public string OperacionPrimeraParte { get; set; }
        public string OperacionSegundaParte { get; set; }
        public string Lote { get; set; }
        public string Colada { get; set; }
        public string NSerie { get; set; }
        public string operario { get; set; }
        public DateTime? fechaFin { get; set; }
        public string fechaFinAuxPrimeraParte { get; set; }
        public string fechaFinAuxSegundaParte { get; set; }
        public string correctas { get; set; }
        public string incorrectas { get; set; }
        /// <summary>
        /// The setter raises PropertyChanged, named "seleccionado" through CallerMemberName, only
        /// when the value actually changes.
        /// </summary>
        public bool seleccionado
        {
            get
            {
                return Seleccionado;
            }
            set
            {
                if (Seleccionado != value)
                {
                    this.Seleccionado = value;
                    NotifyPropertyChanged();
                }
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] String propertyName = "")
        {
            // The null check skips raising the event when no handler is attached.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
