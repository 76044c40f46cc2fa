/*
 * Holds the Incidencia page's two list-cell template factories and the data classes the page's
 * lists and responses use. The templates bind by string path to lowercase property names ("text",
 * "seleccionado"), so those names must match the bound items' properties exactly. Most classes are
 * plain property bags with public setters and lowercase names. AccionesTomadas and
 * ArchivosAdjuntos raise PropertyChanged on every setter, so views bound to them refresh when a
 * value changes after display. The rest notify nothing per property, and only the
 * ObservableCollection-typed lists report adds and removes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Telerik.XamarinForms.DataControls.ListView;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;
using ZXing.Net.Mobile.Forms;
using System.Net.Http;
using Telerik.XamarinForms.PdfViewer;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Plugin.LocalNotifications;

namespace FendaFen.Portable
{
    public partial class Incidencia : ContentPage
    {

        /*PLANTILLAS*/

        private DataTemplate CrearPlantillaEtiqueta()
        {
            // The lambda runs each time the list needs a new cell, so every item gets its own
            // Label, while the DataTemplate object itself is shared.
            return new DataTemplate(() =>
            {
                var etiqueta = new Label
                {
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    TextColor = Color.White
                };
                // The path "text" is matched against the bound item's property name, case
                // included. If no such property exists, the label stays empty and no exception is
                // thrown.
                etiqueta.SetBinding(Label.TextProperty, "text");
                return etiqueta;
            });
        }

        private DataTemplate CrearPlantillaSeleccion()
        {
            // Works like the label template: a fresh CheckBox is built for each cell the list
            // creates.
            return new DataTemplate(() =>
            {
                var seleccion = new CheckBox
                {
                    HorizontalOptions = LayoutOptions.Start,
                    Color = Color.White
                };
                // TwoWay writes each tick back into the item's "seleccionado" property.
                // ItemPiezaIncidencia.seleccionado is a bool that fits this binding.
                seleccion.SetBinding(CheckBox.IsCheckedProperty, "seleccionado", BindingMode.TwoWay);
                // CheckedChanged fires whenever IsChecked changes, including when the binding
                // first sets it from the item. The handler therefore runs for programmatic changes
                // as well as user taps.
                seleccion.CheckedChanged += CheckBox_CheckedChanged;
                return seleccion;
            });
        }

    }

    /*COMBOS*/

    /*COMBO DICCIONARIO PERDIDA*/

    public class ItemGrupoDiccionarioPerdida
    {
        public int id { get; set; }
        public string nombre { get; set; }
        public bool activo { get; set; }
    }

    /// <summary>
    /// A flat row: each entry repeats its group id, group name and active flag next to its own loss
    /// fields.
    /// </summary>
    public class ItemDiccionarioPerdida
    {
        public int idGrupo { get; set; }
        public string nombreGrupo { get; set; }
        public bool activo { get; set; }
        public string nombrePerdida { get; set; }
        public int idPerdida { get; set; }
        public bool observaciones { get; set; }
        public int gravedad { get; set; }
        public bool seguimiento { get; set; }

    }

    /// <summary>
    /// One response carries two differently typed collections side by side: data holds group
    /// entries and data2 holds loss entries.
    /// </summary>
    public class GruposConPerdidasResponse
    {
        public ObservableCollection<ItemGrupoDiccionarioPerdida> data { get; set; }
        public ObservableCollection<ItemDiccionarioPerdida> data2 { get; set; }
    }


    public class MyComboGruposDiccionarioPerdidaList
    {
        /// <summary>
        /// Stores the given collection reference, not a copy. Later adds or removes on the caller's
        /// collection show through Items.
        /// </summary>
        public MyComboGruposDiccionarioPerdidaList(ObservableCollection<ItemGrupoDiccionarioPerdida> lista)
        {
            Items = lista;
        }

        public ObservableCollection<ItemGrupoDiccionarioPerdida> Items { get; set; }
    }

    public class MyComboDiccionarioPerdidaList
    {
        /// <summary>
        /// Same as the group wrapper: Items is the caller's own collection instance.
        /// </summary>
        public MyComboDiccionarioPerdidaList(ObservableCollection<ItemDiccionarioPerdida> lista)
        {
            Items = lista;
        }

        public ObservableCollection<ItemDiccionarioPerdida> Items { get; set; }
    }





    /*COMBO DETALLES*/

    public class ItemOfsPiezasOperacionesPartesRutas
    {
        public int idOf { get; set; }
        public string nombreOf { get; set; }
        public int idRuta { get; set; }
        public string nombreRuta { get; set; }
        public int idPieza { get; set; }
        public string nombrePieza { get; set; }
        public int idParte { get; set; }
        public string nombreParte { get; set; }
        public int idOperacion { get; set; }
        public string nombreOperacion { get; set; }
    }

    public class ListaOfsPiezasOperacionesPartesRutas
    {
        /// <summary>
        /// A plain List raises no collection notifications. Items added after it is bound will not
        /// appear in a view until the list is bound again.
        /// </summary>
        public List<ItemOfsPiezasOperacionesPartesRutas> data { get; set; }
    }




    //Class IDs para solicitar detalles

    public class IncidenciasPiezaResponse
    {
        /// <summary>
        /// The names mix "idOFs" and "idOfs" casing. Keep each as spelled, because anything
        /// matching by name relies on the exact spelling.
        /// </summary>
        public int idOFs { get; set; }
        public int idOFs_Piezas { get; set; }
        public int idOFs_Partes { get; set; }
        public int idOfs_Rutas { get; set; }
        public int idOfs_Operacion { get; set; }

        /// <summary>
        /// This is the only constructor, so every instance must be created with all five ids
        /// supplied; there is no parameterless form.
        /// </summary>
        public IncidenciasPiezaResponse(int idOFs, int idOFs_Piezas, int idOFs_Partes, int idOfs_Rutas, int idOfs_Operacion)
        {
            this.idOFs = idOFs;
            this.idOFs_Piezas = idOFs_Piezas;
            this.idOFs_Partes = idOFs_Partes;
            this.idOfs_Rutas = idOfs_Rutas;
            this.idOfs_Operacion = idOfs_Operacion;
        }
    }



    /*COMBO PIEZAS INCIDENCIA*/

    public class ItemPiezaIncidencia
    {
        /// <summary>
        /// Mixes ids, display strings and state flags. Several flags (cancelada, enUso, respuesta,
        /// saltado, valorFueraLimites) each come paired with a "clase" string property.
        /// </summary>
        public int idHo { get; set; }
        public int tieneHistorico { get; set; }
        public int idOperacion { get; set; }
        public int idOF { get; set; }
        public int idParte { get; set; }
        public int idRuta { get; set; }
        public int idPieza { get; set; }
        public int orden { get; set; }
        public string operacion { get; set; }
        public string numeroOf { get; set; }
        public string pieza { get; set; }
        public string parte { get; set; }
        public int idOperacion_Predefinida { get; set; }
        public string operarios { get; set; }
        public string maquinas { get; set; }
        public DateTime fechaini { get; set; }
        public DateTime fechafin { get; set; }
        public int valorFueraLimites { get; set; }
        public string claseValorFueraLimites { get; set; }
        public bool cancelada { get; set; }
        public string claseCancelada { get; set; }
        public bool enUso { get; set; }
        public string claseEnUso { get; set; }
        public bool respuesta { get; set; }
        public string claseRespuesta { get; set; }
        public bool saltado { get; set; }
        public string claseSaltado { get; set; }
        public int tiempoRealEjecucion { get; set; }
        public int tiempoRealPreparacion { get; set; }
        public int tiempoEstimadoEjecucionTotal { get; set; }
        public int tiempoEstimadoEjecucion { get; set; }
        public int tiempoEstimadoPreparacionTotal { get; set; }
        public int tiempoEstimadoPreparacion { get; set; }
        public int cantidadLote { get; set; }
        public int cantidadLoteEnProceso { get; set; }
        public int cantidadLoteHechas { get; set; }
        /// <summary>
        /// Typed as Object, so it can hold a number, string or null. Readers must check the runtime
        /// type before using it.
        /// </summary>
        public Object nSerie { get; set; }
        public int colada { get; set; }
        public int desvio { get; set; }
        public double porcenDesvio { get; set; }
        public int incidencia { get; set; }
        /// <summary>
        /// The TwoWay target of CrearPlantillaSeleccion. As a plain auto-property it raises no
        /// change event, so setting it in code does not update a checkbox already on screen.
        /// </summary>
        public bool seleccionado { get; set; }
    }

    public class ListaPiezaIncidencia
    {
        /// <summary>
        /// ObservableCollection notifies bound lists of adds and removes. Replacing data with a new
        /// collection notifies nothing, because this class does not implement
        /// INotifyPropertyChanged.
        /// </summary>
        public ObservableCollection<ItemPiezaIncidencia> data { get; set; }
    }



    /// <summary>
    /// Private backing fields use capitalized names and the public properties use lowercase ones.
    /// Bindings must target the lowercase properties, since the private fields are invisible to
    /// them.
    /// </summary>
    public class AccionesTomadas : INotifyPropertyChanged //AccionesAñadidasAIncidencia
    {
        private int Id;
        private string Accion;
        private int IdOperario;
        private string Operario;
        private DateTime Fecha;
        private string FechaStr;

        /// <summary>
        /// Assigns through the public setters, so each one calls NotifyPropertyChanged. No handler
        /// can be subscribed yet, so nothing is raised here.
        /// </summary>
        public AccionesTomadas(int id, string accion, int idOperario, string operario, DateTime fecha, string fechaStr)
        {
            this.id = id;
            this.accion = accion;
            this.idOperario = idOperario;
            this.operario = operario;
            this.fecha = fecha;
            this.fechaStr = fechaStr;
        }

        public int id
        {
            get => Id;
            set
            {
                Id = value;
                // CallerMemberName supplies "id", the public property name, so listeners see the
                // name they bound to.
                NotifyPropertyChanged();
            }
        }

        public string accion
        {
            get => Accion;
            set
            {
                Accion = value;
                NotifyPropertyChanged();
            }
        }

        public int idOperario
        {
            get => IdOperario;
            set
            {
                IdOperario = value;
                NotifyPropertyChanged();
            }
        }

        public string operario
        {
            get => Operario;
            set
            {
                Operario = value;
                NotifyPropertyChanged();
            }
        }

        public DateTime fecha
        {
            get => Fecha;
            set
            {
                Fecha = value;
                NotifyPropertyChanged();
            }
        }

        public string fechaStr
        {
            get => FechaStr;
            set
            {
                FechaStr = value;
                NotifyPropertyChanged();
            }
        }



        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Every setter in this class passes its own name through CallerMemberName, so the empty
        /// default is never used here.
        /// </summary>
        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // With no subscribers the ?. check skips the call, so changes made before binding are
            // silent.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }



    /// <summary>
    /// Follows the same notifying-property pattern as AccionesTomadas for a display name and a file
    /// value.
    /// </summary>
    public class ArchivosAdjuntos : INotifyPropertyChanged   //ArchivosAñadidosAIncidencia
    {
        /// <summary>
        /// The constructor runs before any handler is attached, so its two assignments raise
        /// nothing.
        /// </summary>
        public ArchivosAdjuntos(string nombre, string fichero)
        {
            this.nombre = nombre;
            this.fichero = fichero;
        }

        private string Nombre;
        private string Fichero;

        public string nombre
        {
            get => Nombre;
            set
            {
                Nombre = value;
                NotifyPropertyChanged();
            }
        }

        public string fichero
        {
            get => Fichero;
            set
            {
                Fichero = value;
                NotifyPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }



    /*CARGAR INCIDENCIAS*/


    public class IncidenciasResponse
    {
        /// <summary>
        /// Takes 21 values. The five name properties declared after it (operario through
        /// nombreOperacion) are not set here and stay null until assigned separately.
        /// </summary>
        public IncidenciasResponse(int id, int idOperarioIncidencia, int idOperarioResuelto, string fechaIncidencia, string causa, bool afectaProduccion, string descripcion, string fechaResuelto, bool cerrado, int idMaquina, int idHistoricoProcesos, string cliente, string acciones, bool bloqueado, int idPerdida, int gravedad, bool seguimiento, bool observaciones, int idHistoricoOperaciones, System.Data.DataTable incidenciaAcciones, System.Data.DataTable incidenciaFicheros)
        {
            this.id = id;
            this.idOperarioIncidencia = idOperarioIncidencia;
            this.idOperarioResuelto = idOperarioResuelto;
            this.fechaIncidencia = fechaIncidencia;
            this.causa = causa;
            this.afectaProduccion = afectaProduccion;
            this.descripcion = descripcion;
            this.fechaResuelto = fechaResuelto;
            this.cerrado = cerrado;
            this.idMaquina = idMaquina;
            this.idHistoricoProcesos = idHistoricoProcesos;
            this.cliente = cliente;
            this.acciones = acciones;
            this.bloqueado = bloqueado;
            this.idPerdida = idPerdida;
            this.gravedad = gravedad;
            this.seguimiento = seguimiento;
            this.observaciones = observaciones;
            this.idHistoricoOperaciones = idHistoricoOperaciones;
            this.incidenciaAcciones = incidenciaAcciones;
            this.incidenciaFicheros = incidenciaFicheros;
        }

        public int id { get; set; }
        public int idOperarioIncidencia { get; set; }
        public int idOperarioResuelto { get; set; }
        /// <summary>
        /// Dates here are strings, unlike Accion.fecha, which is a DateTime. Any parsing or
        /// formatting is left to whoever reads them.
        /// </summary>
        public string fechaIncidencia { get; set; }
        public string causa { get; set; }
        public bool afectaProduccion { get; set; }
        public string descripcion { get; set; }
        public string fechaResuelto { get; set; }
        public bool cerrado { get; set; }
        public int idMaquina { get; set; }
        public int idHistoricoProcesos { get; set; }
        public string cliente { get; set; }
        public string acciones { get; set; }
        public bool bloqueado { get; set; }
        public int idPerdida { get; set; }
        public int gravedad { get; set; }
        public bool seguimiento { get; set; }
        public bool observaciones { get; set; }
        public int idHistoricoOperaciones { get; set; }
        /// <summary>
        /// Plain System.Data tables whose columns are not defined by this class. Code reading them
        /// must know the column names in advance.
        /// </summary>
        public System.Data.DataTable incidenciaAcciones { get; set; }
        public System.Data.DataTable incidenciaFicheros { get; set; }

        public string operario { get; set; }
        public string numeroOF { get; set; }
        public string nombrePieza { get; set; }
        public string nombreParte { get; set; }
        public string nombreOperacion { get; set; }

    }

    /// <summary>
    /// Groups the loaded incidents in data, with attachments and actions in their own lists. Each
    /// Adjunto and Accion carries its own idIncidencia field.
    /// </summary>
    public class CargarIncidenciaResponse
    {
        public List<IncidenciasResponse> data { get; set; }
        public List<Adjunto> adjuntos { get; set; }
        public List<Accion> acciones { get; set; }
    }

    public class Adjunto
    {
        public int id { get; set; }
        public int idIncidencia { get; set; }
        public string nombre { get; set; }
        public string ruta { get; set; }
    }

    /// <summary>
    /// Holds the date as a DateTime. AccionesTomadas keeps both a DateTime and a separate string
    /// form, so converting an Accion for display needs that string produced.
    /// </summary>
    public class Accion
    {
        public int id { get; set; }
        public int idIncidencia { get; set; }
        public int idOperario { get; set; }
        public string accion { get; set; }
        public DateTime fecha { get; set; }
        public string operario { get; set; }
    }
}
