/*
 * Palletizing row holding order, part, operation, counts, serial fields, state flags, a selection
 * flag, an editable percentage and an estimated time, plus a Telerik DataGrid command tied to row
 * taps. No setter here raises PropertyChanged, so a grid bound to it shows each value as read when
 * the row is drawn.
 */
using System;
using System.ComponentModel;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using Telerik.XamarinForms.DataGrid;
using Telerik.XamarinForms.DataGrid.Commands;

namespace FendaFen.Portable.Models.Paletizado
{
    /// <summary>
    /// Marks the type for serializers that check this attribute, such as BinaryFormatter.
    /// </summary>
    [Serializable]
    public class PaletizadoModel : INotifyPropertyChanged
    {
        public int id { get; set; }
        public int idMaquina { get; set; }
        public string numeroOF { get; set; }
        public string nombreCliente { get; set; }
        public string nombrePieza { get; set; }
        public int idOperacion { get; set; }
        public int idHistorico_operaciones { get; set; }   // Columna extraida de la función de SQL "getColaOperacionesAutomatica", devuelve el historico de las operaciones
        public string nombreOperacion { get; set; }
        public string nombreParte { get; set; }
        public string nombrePrograma { get; set; }
        public int orden { get; set; }
        public string posicion { get; set; }
        public int estado { get; set; }
        public string nombreMaquina { get; set; }
        public string imgMaquina { get; set; }
        public int piezasConfirmadas { get; set; }
        public int piezasAchatarradas { get; set; }
        public string contadorManual { get; set; }
        public string contadorAutomatico { get; set; }
        public string contadorAchatarradas { get; set; }
        /// <summary>
        /// An int here, while AsignacionMultiple.cantidadTotal is a string, so moving values
        /// between the two row types needs a conversion.
        /// </summary>
        public int cantidadTotal { get; set; }

        public string refOFPrimeraLinea { get; set; }
        public string refOFSegundaLinea { get; set; }
        public string refOFTerceraLinea { get; set; }
        public string nSerie { get; set; }
        public string colada { get; set; }
        public string lote { get; set; }

        public bool nSerie_visible { get; set; }
        public bool colada_visible { get; set; }
        public bool lote_visible { get; set; }
        public bool parte_visible { get; set; }

        public bool terminarOperacionVisible { get; set; }
        public bool terminarOperacion { get; set; }
        public bool pararOperacion { get; set; }

        public bool editado { get; set; }

        // IND007-937 baseDeDatos_operaciones_actividad_nueva_flujo_huecos_cuantiosas
        public bool enMaquina { get; set; }
        public bool enEspera { get; set; }
        public bool terminado { get; set; }

        public bool popUpEstadoAbierto { get; set; }
        public bool soloImputarCantidades { get; set; }

        /// <summary>
        /// index and seleccionado are plain values with no link to a grid's actual position or
        /// selection. Whoever fills the grid must keep them in step.
        /// </summary>
        public int index { get; set; }

        public bool seleccionado { get; set; }
          
        public bool porcentaje_editable { get; set; }
        private float _porcentaje { get; set; }
        /// <summary>
        /// A hand-written wrapper that only stores and returns _porcentaje, with no range check and
        /// no notification. Any float, including negative values or NaN, is kept as given.
        /// </summary>
        public float porcentaje
        {
            get {
                return _porcentaje; 
            }
            set {
                _porcentaje = value;
            }
        }

        /// <summary>
        /// Stored separately and not built from porcentaje, so the two stay in step only if the
        /// caller sets both.
        /// </summary>
        public string porcentajeString { get; set; }
        public int tiempoEstimado { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        
    }

    public class PaletizadoGrid : DataGridCommand
    {
        /// <summary>
        /// Setting Id to ItemTap makes the Telerik grid route row-tap events to this command.
        /// </summary>
        public PaletizadoGrid()
        {
            this.Id = DataGridCommandId.ItemTap;
        }

        /// <summary>
        /// Returning true accepts every tap, whatever the parameter.
        /// </summary>
        public override bool CanExecute(Object parameter)
        {
            return true;
        }

        public override void Execute(Object parameter)
        {
            var item = (PaletizadoModel)(parameter as DataGridCellInfo).Item;
        }

    }


}
