/*
 * Data models for a quality-validation view: a bindable summary item per operation, a holder for a
 * collection of those items, and a serializable class that carries ten string values. Each data
 * property of itemValidacionPiezasResumen pairs a private auto-property with a public lowercase
 * property whose setter stores the value and then raises PropertyChanged under the public name, so
 * bound views refresh. Both date properties are read and written through a custom Newtonsoft.Json
 * converter.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace FendaFen.Portable {
  public class listaValidacionPiezasResumen {
    /// <summary>
    /// The constructor leaves this field null, so a collection must be assigned before items are
    /// added or bound.
    /// </summary>
    public System.Collections.ObjectModel.ObservableCollection<itemValidacionPiezasResumen> data;

    public listaValidacionPiezasResumen() {

    }
  }

  public class itemValidacionPiezasResumen : INotifyPropertyChanged {
    /// <summary>
    /// Private backing property: Newtonsoft.Json and data binding use the public lowercase wrapper
    /// by default, not this member.
    /// </summary>
    private int IdOperacion { get; set; }
    public int idOperacion {
      get => IdOperacion;
      set {
        IdOperacion = value;
        // Notification fires on every set, even when the new value equals the old one.
        NotifyPropertyChanged();
      }
    }
    private string NombrePieza { get; set; }
    public string nombrePieza {
      get => NombrePieza;
      set {
        NombrePieza = value;
        NotifyPropertyChanged();
      }
    }
    private string NombrePrograma { get; set; }
    public string nombrePrograma {
      get => NombrePrograma;
      set {
        NombrePrograma = value;
        NotifyPropertyChanged();
      }
    }
    private int Egoera { get; set; }
    public int egoera {
      get => Egoera;
      set {
        Egoera = value;
        NotifyPropertyChanged();
      }
    }
    private int IdPlanificado { get; set; }
    public int idPlanificado {
      get => IdPlanificado;
      set {
        IdPlanificado = value;
        NotifyPropertyChanged();
      }
    }
    private int TiempoEjecucion { get; set; }
    public int tiempoEjecucion {
      get => TiempoEjecucion;
      set {
        TiempoEjecucion = value;
        NotifyPropertyChanged();
      }
    }
    /// <summary>
    /// Read-only text built from tiempoEjecucion taken as seconds, shown as
    /// days.hours:minutes:seconds; for example 90061 seconds becomes "1.01:01:01".
    /// </summary>
    public string Tejecucion => TimeSpan.FromSeconds(TiempoEjecucion).ToString(@"d\.hh\:mm\:ss");
    private DateTime FechaIni { get; set; }
    /// <summary>
    /// JSON reading and writing of this date go through Auxiliares.LocalDateTimeConverter rather
    /// than the default date handling.
    /// </summary>
    [Newtonsoft.Json.JsonConverter(typeof(Auxiliares.LocalDateTimeConverter))]
    public DateTime fechaIni {
      get => FechaIni;
      set {
        FechaIni = value;
        NotifyPropertyChanged();
      }
    }
    private DateTime FechaFin { get; set; }
    [Newtonsoft.Json.JsonConverter(typeof(Auxiliares.LocalDateTimeConverter))]
    public DateTime fechaFin {
      get => FechaFin;
      set {
        FechaFin = value;
        NotifyPropertyChanged();
      }
    }
    private string NumeroOF { get; set; }
    public string numeroOF {
      get => NumeroOF;
      set {
        NumeroOF = value;
        NotifyPropertyChanged();
      }
    }
    private int PorProducirTotal { get; set; }
    public int porProducirTotal {
      get => PorProducirTotal;
      set {
        PorProducirTotal = value;
        NotifyPropertyChanged();
      }
    }
    private int CantidadEstimadas { get; set; }
    public int cantidadEstimadas {
      get => CantidadEstimadas;
      set {
        CantidadEstimadas = value;
        NotifyPropertyChanged();
      }
    }
    private int Validados { get; set; }
    public int validados {
      get => Validados;
      set {
        Validados = value;
        NotifyPropertyChanged();
      }
    }
    private string NumeroOF1 { get; set; }
    public string numeroOF1 {
      get => NumeroOF1;
      set {
        NumeroOF1 = value;
        NotifyPropertyChanged();
      }
    }
    private string Parte { get; set; }
    public string parte {
      get => Parte;
      set {
        Parte = value;
        NotifyPropertyChanged();
      }
    }
    private int Correcto { get; set; }
    public int correcto {
      get => Correcto;
      set {
        Correcto = value;
        NotifyPropertyChanged();
      }
    }
    private int Incorrecto { get; set; }
    public int incorrecto {
      get => Incorrecto;
      set {
        Incorrecto = value;
        NotifyPropertyChanged();
      }
    }

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// CallerMemberName fills propertyName with the calling setter's property name, such as
    /// "fechaFin"; the null-conditional call skips raising when nobody has subscribed.
    /// </summary>
    private void NotifyPropertyChanged([CallerMemberName] string propertyName = "") {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
  }

  /// <summary>
  /// Marked for runtime serialization, and all state sits in public fields, so a serializer
  /// captures exactly these ten strings.
  /// </summary>
  [Serializable]
  public class ValidarCalidadClass {

    public string idMaquina;
    public string idOperaciones;
    public string idOperacionesProg;
    public string idPlanificados;
    public string correctos;
    public string incorrectos;
    public string estimados;
    public string idHistoricos;
    public string egoeras;
    public string nSeries;

    /// <summary>
    /// Arguments are copied in order into fields of the same name; the this. prefix is needed
    /// because each parameter hides its field.
    /// </summary>
    public ValidarCalidadClass( string idMaquina, string idOperaciones, string idOperacionesProg, string idPlanificados,
      string correctos, string incorrectos, string estimados, string idHistoricos, string egoeras, string nSeries ) {
      this.idMaquina = idMaquina;
      this.idOperaciones = idOperaciones;
      this.idOperacionesProg = idOperacionesProg;
      this.idPlanificados = idPlanificados;
      this.correctos = correctos;
      this.incorrectos = incorrectos;
      this.estimados = estimados;
      this.idHistoricos = idHistoricos;
      this.egoeras = egoeras;
      this.nSeries = nSeries;
    }

  }

}
