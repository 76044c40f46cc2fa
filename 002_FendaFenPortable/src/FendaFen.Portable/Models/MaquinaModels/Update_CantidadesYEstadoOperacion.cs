/*
 * Carries one operation's piece quantities, serial data and end-state flags, plus a wrapper
 * holding several such records with flags that apply to the whole list.
 */
using System;
using System.Collections.ObjectModel;

namespace FendaFen.Portable.Models.MaquinaModels
{
    public class Update_CantidadesYEstadoOperacion
    {
        /// <summary>
        /// idMaquina, idProceso, idOperacion and idHistorico_operaciones are strings, while
        /// idSistemaDePaletizadoPalets and idHOAM are ints, so callers convert before filling them.
        /// </summary>
        public string idMaquina { get; set; }
        public string idProceso { get; set; }
        public int idSistemaDePaletizadoPalets { get; set; }
        public string idOperacion { get; set; }
        public string idHistorico_operaciones { get; set; }

        public int piezasTerminadas { get; set; }
        public int piezasAchatarradas { get; set; }
        public int piezasApartadas { get; set; }

        public bool esSemiAutomatica { get; set; }
        public bool offline { get; set; }
        public DateTime fecha { get; set; }

        public string nSerie { get; set; }
        public string colada { get; set; }
        public string lote { get; set; }

        public bool terminado { get; set; }
        public bool parado { get; set; }
        public bool endiferido { get; set; }

        public int idHOAM { get; set; }
        public bool esOperacionActual { get; set; }

        public bool esSeriado { get; set; } //Es operacion serializada
    }

    public class Update_CantidadesYEstadoOperacionLista
    {
        public ObservableCollection<Update_CantidadesYEstadoOperacion> data { get; set; }
        public bool soloImputarCantidades { get; set; }
        public bool esImputacionMultiple { get; set; }
        public bool terminarOperacion { get; set; }
        /// <summary>
        /// Leaves data null, so it must be assigned before items are added or before the object is
        /// passed to the copy constructor.
        /// </summary>
        public Update_CantidadesYEstadoOperacionLista() 
        {
        }
        /// <summary>
        /// Builds a new collection and adds each source item by reference. Both lists therefore
        /// share the same record objects: editing a record through one list shows in the other, but
        /// adding or removing items does not. item and item.data must be non-null, or the foreach
        /// throws.
        /// </summary>
        public Update_CantidadesYEstadoOperacionLista(Update_CantidadesYEstadoOperacionLista item) 
        {
            this.data = new ObservableCollection<Update_CantidadesYEstadoOperacion>();

            foreach (Update_CantidadesYEstadoOperacion temp in item.data)
            {
                this.data.Add(temp);
            }

            this.soloImputarCantidades = item.soloImputarCantidades;
            this.esImputacionMultiple = item.esImputacionMultiple;
        }
    }
}
