/*
 * One row of a multi-operation list that pairs order, customer, part and operation data with piece
 * counts, serial-number fields and row state flags. Only some properties raise PropertyChanged
 * when set: the four piece counts, imputarCantidadesTotales, enMaquina, enEspera, terminado, the
 * two pop-up flags, bloquearCantidades, avisarContadorDiferente and piezasSugeridasDiferentes. All
 * the others are plain auto-properties, so a bound view keeps the value it read at binding time.
 * piezasSugeridasDiferentes is stored but derived from other properties, and Secuencia_Operacion
 * is computed on each read.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

using FendaFen.Portable.ViewModels;

namespace FendaFen.Portable.Models.MaquinaModels
{
    public class AsignacionMultiple : INotifyPropertyChanged
    {
        public int id { get; set; }
        public int idMaquina { get; set; }
        public string numeroOF { get; set; }
        public string nombreCliente { get; set; }
        public string nombrePieza { get; set; }
        public int idOperacion { get; set; }
        public int idHistorico_operaciones { get; set; }   // Columna extraida de la función de SQL "getColaOperacionesAutomatica", devuelve el historico de las operaciones
        public int idHistorico_procesos { get; set; }
        public int idSistemaDePaletizadoPalets { get; set; }

        public string nombreOperacion { get; set; }
        public string secuencia { get; set; }
        public string nombreParte { get; set; }
        public string nombrePrograma { get; set; }
        public int orden { get; set; }
        public string posicion { get; set; }
        public int estado { get; set; }
        public string nombreMaquina { get; set; }
        public string imgMaquina { get; set; }
        /// <summary>
        /// Each notifying property keeps its value in a private auto-property with a leading
        /// underscore and passes its own name as a literal to NotifyPropertyChanged. A rename must
        /// update both the property name and the string, or bindings stop refreshing.
        /// </summary>
        private int _piezasConfirmadas { get; set; }
        public int piezasConfirmadas { get { return _piezasConfirmadas ; } set { _piezasConfirmadas = value; NotifyPropertyChanged("piezasConfirmadas"); } }
        private int _piezasAchatarradas { get; set; }
        public int piezasAchatarradas { get { return _piezasAchatarradas ; } set { _piezasAchatarradas = value; NotifyPropertyChanged("piezasAchatarradas"); } }
        private int _piezasApartadas { get; set; }
        public int piezasApartadas { get { return _piezasApartadas; } set { _piezasApartadas = value; NotifyPropertyChanged("piezasApartadas"); } }
        private int _piezasSugeridas { get; set; }
        /// <summary>
        /// Setting piezasSugeridas or piezasConfirmadas only announces that property.
        /// piezasSugeridasDiferentes is not recomputed until it is itself assigned.
        /// </summary>
        public int piezasSugeridas { get { return _piezasSugeridas; } set { _piezasSugeridas = value; NotifyPropertyChanged("piezasSugeridas"); } }
        public string contadorManual { get; set; }
        public string contadorAutomatico { get; set; }
        public string contadorAchatarradas { get; set; }
        public string contadorApartadas { get; set; }
        public int contadorManualTotal { get; set; }
        public int contadorAchatarradasTotal { get; set; }
        public int contadorApartadasTotal { get; set; }
        public int contadorManualTurno { get; set; }
        public int contadorAutomaticoTurno { get; set; }
        public int contadorAchatarradasTurno { get; set; }
        public int contadorApartadasTurno { get; set; }
        public bool verContadorTurno { get; set; }

        public string cantidadTotal { get; set; }
        public int idHOAM { get; set; }
        public bool esOperacionActual { get; set; }
        public bool anteriormenteTerminado { get; set; }

        private bool _imputarCantidadesTotales { get; set; }
        public bool imputarCantidadesTotales { get { return _imputarCantidadesTotales; } set { _imputarCantidadesTotales = value; NotifyPropertyChanged("imputarCantidadesTotales"); } }

        // Contador desde el ultimo cambio de incidencia.
        public int idOFs_Partes_NumerosDeSerie { get; set; }
        public int idParte { get; set; }
        public string contadorManualResumen { get; set; }
        public string contadorAchatarradasResumen { get; set; }
        public string contadorApartadasResumen { get; set; }
        public string contadorAutomaticoResumen { get; set; }
        public int contadorManualTurnoResumen { get; set; }
        public int contadorAchatarradasTurnoResumen { get; set; }
        public int contadorApartadasTurnoResumen { get; set; }
        public int contadorAutomaticoTurnoResumen { get; set; }

        public string refOFPrimeraLinea { get; set; }
        public string refOFSegundaLinea { get; set; }
        public string nSerie { get; set; }
        public string colada { get; set; }
        public string lote { get; set; }
        public string numeroSerieCliente { get; set; }

        public bool nSerie_visible { get; set; }
        public bool colada_visible { get; set; }
        public bool lote_visible { get; set; }
        public bool parte_visible { get; set; }

        public bool terminarOperacionVisible { get; set; }
        public bool terminarOperacion { get; set; }
        public bool pararOperacion { get; set; }

        public bool editado { get; set; }

        // IND007-937 baseDeDatos_operaciones_actividad_nueva_flujo_huecos_cuantiosas
        private bool _enMaquina { get; set; }
        public bool enMaquina { get { return _enMaquina; } set { _enMaquina = value;  NotifyPropertyChanged("enMaquina"); } }
        private bool _enEspera { get; set; }
        public bool enEspera { get { return _enEspera; } set { _enEspera = value; NotifyPropertyChanged("enEspera"); } }
        private bool _terminado { get; set; }
        public bool terminado { get { return _terminado; } set { _terminado = value; NotifyPropertyChanged("terminado"); } }

        private bool _popUpEstadoAbierto { get; set; }
        public bool popUpEstadoAbierto { get { return _popUpEstadoAbierto; } set { _popUpEstadoAbierto = value; NotifyPropertyChanged("popUpEstadoAbierto"); } }

        private bool _popUpCantidadesAbierto { get; set; }
        public bool popUpCantidadesAbierto { get { return _popUpCantidadesAbierto; } set { _popUpCantidadesAbierto = value; NotifyPropertyChanged("popUpCantidadesAbierto"); } }

        private bool _bloquearCantidades { get; set; }
        public bool bloquearCantidades { get { return _bloquearCantidades; } set { _bloquearCantidades = value; NotifyPropertyChanged("bloquearCantidades"); } }
        public bool soloImputarCantidades { get; set; }
        public int piezasRestantes { get; set; }

        public bool solicitar_N_Serie { get; set; }
        public bool solicitar_Colada { get; set; }
        public bool solicitar_Lote { get; set; }
        public bool verNSerie { get; set; }

        private bool _avisarContadorDiferente { get; set; }
        public bool avisarContadorDiferente { get { return _avisarContadorDiferente; } set { _avisarContadorDiferente = value; NotifyPropertyChanged("avisarContadorDiferente"); } }

        private bool _piezasSugeridasDiferentes { get; set; }
        /// <summary>
        /// Returns the result stored by the last assignment, so after the counts or the warning
        /// flag change it keeps the old answer until the setter runs again.
        /// </summary>
        public bool piezasSugeridasDiferentes {       get        {                bool a =false;                if (_piezasSugeridas != _piezasConfirmadas)                {                    a = _avisarContadorDiferente;                }                return _piezasSugeridasDiferentes;            }
            // Ignores the assigned value and stores true only when piezasSugeridas differs from
            // piezasConfirmadas and avisarContadorDiferente is true, then notifies. For example,
            // suggested 12, confirmed 10 and warning on gives true; turning the warning off, or
            // having both counts at 10, gives false. Assigning anything, even false, runs this
            // check, so callers refresh the flag by assigning to it after changing the counts or
            // the warning.
            set                {                    bool a = (((piezasSugeridas != piezasConfirmadas) && (avisarContadorDiferente)));                    _piezasSugeridasDiferentes = a;NotifyPropertyChanged("piezasSugeridasDiferentes");
            }   }
        
        /// <summary>
        /// Built on every read as secuencia, a spaced hyphen, then nombreOperacion: 10 and Torneado
        /// give "10 - Torneado". A null part becomes empty text, so a null secuencia gives " -
        /// Torneado". It raises no notification, so a view bound to it does not update when either
        /// part changes.
        /// </summary>
        public string Secuencia_Operacion { get { return secuencia + " - " + nombreOperacion; } }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName would supply the caller's name, but every setter here passes an
        /// explicit string. The event is raised only if a handler is attached.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
           PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

}
