/*
 * A timeline entry with start and end dates, an observation, an order flag, a request flag and an
 * operation object. Each setter notifies through BaseModel, and equality and hashing use only id.
 */
using System;

namespace FendaFen.Portable.Models.PerdidasModel
{
    public class TimelineItem : ViewModels.BaseModel, IEquatable<TimelineItem>
    {
        public int id { get; set; }

        private DateTime _fechaInicio;
        public DateTime fechaInicio
        {
            get { return _fechaInicio; }
            set { _fechaInicio = value; OnPropertyChanged("fechaInicio"); }
        }

        private DateTime _fechaFin;
        public DateTime fechaFin
        {
            get { return _fechaFin; }
            set { _fechaFin = value; OnPropertyChanged("fechaFin"); }
        }

        private ItemObservacionesTipo _observacion;
        public ItemObservacionesTipo observacion
        {
            get { return _observacion; }
            set { _observacion = value; OnPropertyChanged("observacion"); }
        }

        bool tieneOF;
        public bool TieneOF { get { return tieneOF; } set { tieneOF = value; OnPropertyChanged("TieneOF"); } }

        bool _solicitarOperacion;
        public bool solicitarOperacion { get { return _solicitarOperacion; } set { _solicitarOperacion = value; OnPropertyChanged("solicitarOperacion"); } }

        object operacion;
        public object Operacion { get { return operacion; } set { operacion = value; OnPropertyChanged("Operacion"); } }

        /// <summary>
        /// Returns false for null or for any object that is not a TimelineItem, and otherwise
        /// defers to the typed overload.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            TimelineItem personObj = obj as TimelineItem;
            if (personObj == null)
                return false;
            else
                return Equals(personObj);
        }

        /// <summary>
        /// Two items are equal when their ids match, whatever their dates or observation. For
        /// example, two entries with id 5 and different fechaInicio compare equal, so List.Contains
        /// or Remove treats them as the same entry.
        /// </summary>
        public bool Equals(TimelineItem other)
        {
            if (other == null)
                return false;

            return (this.id.Equals(other.id));
        }

        /// <summary>
        /// Returns id directly so that equal items hash alike. Changing id while the item is in a
        /// HashSet or used as a Dictionary key makes later lookups miss it.
        /// </summary>
        public override int GetHashCode()
        {
            return this.id;
        }
    }
}
