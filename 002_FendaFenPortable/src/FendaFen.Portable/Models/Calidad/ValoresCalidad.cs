using System.Collections.ObjectModel;
using Xamarin.Forms;
using Plugin.Media.Abstractions;

namespace FendaFen.Portable.Models.Calidad
{
    // Clase para realizar la petición de getValores
    public class ValoresCalidadRequest
    {
        public int idOperacion { get; set; }

        public int idHistoricoOperaciones { get; set; }

        /// <summary>
        /// Para filtrar.
        /// </summary>
        public string nSerie { get; set; }
        public string colada { get; set; }
        public string lote { get; set; }

        public int idMaquina { get; set; }

        public bool validarConAnterior { get; set; }

        /// <summary>
        /// This constructor never sets idHistoricoOperaciones, so the request carries 0 for it.
        /// </summary>
        public ValoresCalidadRequest(int idOperacion, string nSerie, string colada, string lote, int idMaquina, bool validarConAnterior = false)
        {
            this.idOperacion = idOperacion;
            this.nSerie = nSerie;
            this.colada = colada;
            this.lote = lote;
            this.idMaquina = idMaquina;
            this.validarConAnterior = validarConAnterior;
        }

        /// <summary>
        /// This constructor leaves nSerie, colada and lote null and validarConAnterior false, so a
        /// request built with it carries no filter values.
        /// </summary>
        public ValoresCalidadRequest(int idOperacion, int idHistoricoOperaciones, int idMaquina)
        {
            this.idOperacion = idOperacion;
            this.idHistoricoOperaciones = idHistoricoOperaciones;
            this.idMaquina = idMaquina;
        }
    }

    // Clase para realizar la petición de historicoGetValoresCalidad
    public class ValoresHistoricoCalidadRequest
    {
        public int idOperacion { get; set; }

        public int idHistoricoOperaciones { get; set; }

        public int idMaquina { get; set; }
        public bool seriado { get; set; }

        public ValoresHistoricoCalidadRequest(int idOperacion, int idHistoricoOperaciones, int idMaquina, bool seriado)
        {
            this.idOperacion = idOperacion;
            this.idHistoricoOperaciones = idHistoricoOperaciones;
            this.idMaquina = idMaquina;
            this.seriado = seriado;
        }
    }

    // Clase para realizar la petición setValoresCalidad
    public class SetValoresCalidadRequest
    {
        public string listaValoresJ { get; set; }

        public bool seriado { get; set; }

        public int idMaquina { get; set; }

        /// <summary>
        /// With the defaults, seriado is false and idMaquina is -1. listaValoresJ is sent as one
        /// string and is not parsed or checked here.
        /// </summary>
        public SetValoresCalidadRequest(string listaValoresJ, bool seriado = false, int idMaquina = -1)
        {
            this.listaValoresJ = listaValoresJ;
            this.seriado = seriado;
            this.idMaquina = idMaquina;
        }
    }

    // Clase para realizar la petición setValoresHistoricoCalidad
    public class SetHistoricoValoresCalidadRequest
    {
        public string dt { get; set; }

        public SetHistoricoValoresCalidadRequest(string dt)
        {
            this.dt = dt;
        }
    }
    
    // Lista de valores que se devuelve a la hora de hacer histórico
    public class ListaValorCalidad
    {
        /// <summary>
        /// The property has no initializer, so it stays null if the returned payload has no
        /// matching data field. Callers must check for null before iterating.
        /// </summary>
        public ObservableCollection<ValorCalidad> data { get; set; }
    }

    // Lista de valores que se devuelve de la operación
    public class ListaHistoricoValorCalidad
    {
        public ObservableCollection<ValorHistoricoCalidad> data { get; set; }
    }

    // Lista de utillajes con el numero de serie más cercano
    public class ListaNumSerieUtillaje
    {
        public ObservableCollection<numSerieUtillaje> data { get; set; }
    }

    // Lista de NSerieUtillajes posibles para asociar en el utillaje en concreto
    public class ListaNumSerieUtillajeParaAsociar
    {
        /// <summary>
        /// The list and idConsumible are independent properties. An empty or null list still keeps
        /// whatever idConsumible was set.
        /// </summary>
        public ObservableCollection<numSerieUtillaje> numSerieLista { get; set; }
        public int idConsumible { get; set; }
    }
}
