/*
 * Models a validation screen: a page part that builds item templates, a request object for a
 * machine and date, the rows of the validation list, option lists for its pickers, and an update
 * request that sends edited rows back. CreateTextoTemplate renders any item that exposes a
 * lowercase text property, which most of the option classes below have. ViewModelTipo pairs fixed
 * string codes with localized state names, and those names match the first six strings of
 * ValidadorGetRequest. UpdateValidadorRequest carries a list of ItemValidador rows together with
 * the same machine id and date that identify a fetch.
 */
using FendaFen.Portable.Idiomas;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FendaFen.Portable
{
	public partial class Validador : ContentPage
	{
		/// <summary>
		/// Builds the template as a factory rather than a single Label, so every item that the
		/// template is applied to gets its own fresh Label instance.
		/// </summary>
		private static DataTemplate CreateTextoTemplate()
		{
			return new DataTemplate(() =>
			{
				var label = new Label
				{
					HorizontalTextAlignment = TextAlignment.Center,
					VerticalTextAlignment = TextAlignment.Center,
					TextColor = Color.White
				};
				// The path is resolved against each item's BindingContext by property name, so it
				// fits MyCombo, MyComboProyecto, MyComboPieza and the other classes that expose a
				// property named text.
				label.SetBinding(Label.TextProperty, "text");
				return label;
			});
		}
	}

    /// <summary>
    /// Bundles a machine id and a date with nineteen caller-supplied strings, all copied as given
    /// with no checks, so null or empty values pass straight through.
    /// </summary>
    public class ValidadorGetRequest
    {
        /// <summary>
        /// Every text parameter is a string, so two swapped arguments still compile; the order must
        /// match this signature exactly, starting with sEjecucion and ending with sFin.
        /// </summary>
        public ValidadorGetRequest(int idMaquina, DateTime fecha, string sEjecucion, string sParada, string sPreparacion, string sMantenimiento, string sAlarma, string sApagada, string sCanal, string sNombrePrograma, string sDescripcion, string sOperario, string sOF, string sCliente, string sRefPieza, string sPieza, string sOperacion, string sOperacionNoEncontrada, string sDuracion, string sInicio, string sFin)
        {
            this.IdMaquina = idMaquina;
            this.Fecha = fecha;
            this.SEjecucion = sEjecucion;
            this.SParada = sParada;
            this.SPreparacion = sPreparacion;
            this.SMantenimiento = sMantenimiento;
            this.SAlarma = sAlarma;
            this.SApagada = sApagada;
            this.SCanal = sCanal;
            this.SNombrePrograma = sNombrePrograma;
            this.SDescripcion = sDescripcion;
            this.SOperario = sOperario;
            this.SOF = sOF;
            this.SCliente = sCliente;
            this.SRefPieza = sRefPieza;
            this.SPieza = sPieza;
            this.SOperacion = sOperacion;
            this.SOperacionNoEncontrada = sOperacionNoEncontrada;
            this.SDuracion = sDuracion;
            this.SInicio = sInicio;
            this.SFin = sFin;
        }
        public int IdMaquina { get; set; }
        public DateTime Fecha { get; set; }
        public string SEjecucion { get; set; }
        public string SParada { get; set; }
        public string SPreparacion { get; set; }
        public string SMantenimiento { get; set; }
        public string SAlarma { get; set; }
        public string SApagada { get; set; }
        public string SCanal { get; set; }
        public string SNombrePrograma { get; set; }
        public string SDescripcion { get; set; }
        public string SOperario { get; set; }
        public string SOF { get; set; }
        public string SCliente { get; set; }
        public string SRefPieza { get; set; }
        public string SPieza { get; set; }
        public string SOperacion { get; set; }
        public string SOperacionNoEncontrada { get; set; }
        public string SDuracion { get; set; }
        public string SInicio { get; set; }
        public string SFin { get; set; }
    }

    /// <summary>
    /// One row of the validation list. Paired members such as idHPi/idHPiSinModificar,
    /// idHO/idHOSinModificar and cantidadLotesHistoricoOperacion/...SinModificar hold two values of
    /// the same kind, and nothing here keeps them in step.
    /// </summary>
    public class ItemValidador
    {

        public int numFila { get; set; }
        public int iDhistorico { get; set; }
        public int idCamprint_proyecto { get; set; }
        public int idCamprint_pieza { get; set; }
        public int idCamprint_parte { get; set; }
        public int idCamprint_programa { get; set; }
        public string refOF { get; set; }
        public string cliente { get; set; }
        public string pieza { get; set; }
        public string refPieza { get; set; }
        public string parte { get; set; }
        public string programa { get; set; }
        public int idProcesos_Tipo { get; set; }
        public string procesos_Tipo { get; set; }
        public int tiempoEsts { get; set; }
        public DateTime fechaini { get; set; }
        public DateTime fechafin { get; set; }
        public int tiemporeal { get; set; }
        public bool modificado { get; set; }
        public string canal { get; set; }
        public int iDcanal { get; set; }
        public int ordenCanal { get; set; }
        public int idObservacion { get; set; }
        public string perdida { get; set; }
        public string observacion { get; set; }
        public int idPerdida { get; set; }
        public int idTipoPerdida { get; set; }
        public string descripcion { get; set; }
        public string nombrePrograma { get; set; }
        public int idOperario { get; set; }
        public string operario { get; set; }
        public string nombreMantenimiento { get; set; }
        public int idGantt { get; set; }
        public string tiempoRealHH { get; set; }
        public string tiempoEstHH { get; set; }
        public bool validado { get; set; }
        public string numeroSerie { get; set; }
        public int idHPi { get; set; }
        public int idHPiSinModificar { get; set; }
        public string nuevoNserie { get; set; }
        public int idNserieParte { get; set; }
        public int idHO { get; set; }
        public int idHOSinModificar { get; set; }
        public int cantidadLotesHistoricoOperacion { get; set; }
        public int cantidadLotesHistoricoOperacionSinModificar { get; set; }
        public int cantidadParte { get; set; }
        public bool usaLotes { get; set; }

        /// <summary>
        /// Second group of row members: schedule times, machine and display fields. They are
        /// independent of the similar-looking members above, for example validado1 versus validado
        /// and numeroSerie1 versus numeroSerie.
        /// </summary>
        public int id { get; set; }
        public string of { get; set; }
        public string horaIni { get; set; }
        public string horaFin { get; set; }
        public DateTime startDate { get; set; }
        public DateTime endDate { get; set; }
        public string machine { get; set; }
        /// <summary>
        /// Not initialized here, so it stays null until a value is assigned.
        /// </summary>
        public List<object> allowedMachines { get; set; }
        public string backgroundColor { get; set; }
        public string detail2 { get; set; }
        public string detail { get; set; }
        public bool validado1 { get; set; }
        public string numeroSerie1 { get; set; }
        public bool seleccionado { get; set; }
    }
    public class ListaValidador
    {
        /// <summary>
        /// Null until assigned; callers must check it before iterating.
        /// </summary>
        public List<ItemValidador> data { get; set; }
    }
    public class ViewModelTipo
    {
        /// <summary>
        /// The insertion order here is the display order. The LangFile texts are read once, at
        /// construction, so an existing instance keeps the language that was active when it was
        /// created.
        /// </summary>
        public ViewModelTipo()
        {
            // The codes are strings and are not consecutive (5 and 7 are absent), so code that
            // looks these up must compare strings, not positions in the list.
            this.Items = new ObservableCollection<Tipo>
            {
                new Tipo("1", LangFile.Ejecucion),
                new Tipo("2", LangFile.Parada),
                new Tipo("3", LangFile.Preparacion),
                new Tipo("4", LangFile.Mantenimiento),
                new Tipo("6", LangFile.Alarma),
                new Tipo("8", LangFile.Apagada)
            };
        }

        public ObservableCollection<Tipo> Items { get; set; }
    }

    /// <summary>
    /// Uses capitalized Value/Text, unlike the lowercase value/text of the MyCombo classes, so the
    /// text binding in CreateTextoTemplate does not match these members as written.
    /// </summary>
    public class Tipo
    {
        public Tipo(String value, String text)
        {
            Value = value;
            Text = text;
        }

        public String Value { get; set; }

        public String Text { get; set; }
    }

    public class MyComboList
    {
        /// <summary>
        /// Stores the caller's collection reference, not a copy, so later additions to that
        /// collection appear in Items.
        /// </summary>
        public MyComboList(ObservableCollection<MyCombo> lista)
        {
            this.Items = lista;
        }
        public ObservableCollection<MyCombo> Items { get; set; }
    }
    public class MyCombo
    {
        public MyCombo(int value, string text)
        {
            this.value = value;
            this.text = text;
        }
        public int value { get; set; }
        public string text { get; set; }
    }

    public class MyComboProyectoList
    {
        public MyComboProyectoList(ObservableCollection<MyComboProyecto> lista)
        {
            this.Items = lista;
        }
        public ObservableCollection<MyComboProyecto> Items { get; set; }
    }
    /// <summary>
    /// Has no constructor; instances are filled by setting properties, and unset strings stay null.
    /// </summary>
    public class MyComboProyecto
    {
        public int value { get; set; }
        public string text { get; set; }
        public string cliente { get; set; }
    }

    public class MyComboPiezaList
    {
        public MyComboPiezaList(ObservableCollection<MyComboPieza> lista)
        {
            this.Items = lista;
        }
        public ObservableCollection<MyComboPieza> Items { get; set; }
    }
    /// <summary>
    /// Carries the id of its parent selection (idOF), so an item can be matched to the chosen OF.
    /// </summary>
    public class MyComboPieza
    {
        public int idOF { get; set; }
        public int value { get; set; }
        public string text { get; set; }
    }

    public class MyComboParteList
    {
        public MyComboParteList(ObservableCollection<MyComboParte> lista)
        {
            this.Items = lista;
        }
        public ObservableCollection<MyComboParte> Items { get; set; }
    }
    /// <summary>
    /// Adds idPieza on top of idOF. idPieza is a string while MyComboPieza.value is an int, so
    /// matching a part to a piece needs a conversion, e.g. "12" against 12.
    /// </summary>
    public class MyComboParte
    {
        public int idOF { get; set; }
        public string idPieza { get; set; }
        public int value { get; set; }
        public string text { get; set; }
        public int cantidadLotesParte { get; set; }
    }

    public class MyComboProgramaList
    {
        public MyComboProgramaList(ObservableCollection<MyComboPrograma> lista)
        {
            this.Items = lista;
        }
        public ObservableCollection<MyComboPrograma> Items { get; set; }
    }
    /// <summary>
    /// Repeats the whole parent chain (idOF, idPieza, idParte), so a program can be matched against
    /// all three earlier selections.
    /// </summary>
    public class MyComboPrograma
    {
        public int idOF { get; set; }
        public string idPieza { get; set; }
        public int idParte { get; set; }
        public int value { get; set; }
        public string text { get; set; }
    }

    public class MyComboNseriesList
    {
        public MyComboNseriesList(ObservableCollection<MyComboNseries> lista)
        {
            this.Items = lista;
        }
        public ObservableCollection<MyComboNseries> Items { get; set; }
    }
    /// <summary>
    /// Carries the same parent ids as MyComboPrograma plus the serial text in nSerie; it has no
    /// value/text pair, so the text template does not display it.
    /// </summary>
    public class MyComboNseries
    {
        public int rn { get; set; }
        public int idOF { get; set; }
        public string idPieza { get; set; }
        public int idParte { get; set; }
        public int idHP { get; set; }
        public int idPans { get; set; }
        public string nSerie { get; set; }
    }
    public class MyComboOperarioList
    {
        public MyComboOperarioList(ObservableCollection<MyComboOperario> lista)
        {
            this.Items = lista;
        }
        public ObservableCollection<MyComboOperario> Items { get; set; }
    }
    /// <summary>
    /// The key is named valor, not value, so any lookup or binding written for value will not find
    /// it on this class.
    /// </summary>
    public class MyComboOperario
    {
        public int valor { get; set; }
        public string text { get; set; }
    }

    public class UpdateValidadorRequest
    {
        /// <summary>
        /// Keeps the list reference, so edits made to the rows after construction still show up in
        /// the request.
        /// </summary>
        public UpdateValidadorRequest(List<ItemValidador> dt, int idMaquina, bool validado, DateTime fecha)
        {
            this.dt = dt;
            this.idMaquina = idMaquina;
            this.validado = validado;
            this.fecha = fecha;
        }
        public List<ItemValidador> dt { get; set; }
        public int idMaquina { get; set; }
        public bool validado { get; set; }
        public DateTime fecha { get; set; }
    }
}
