/*
 * Loads a per-operation summary of unvalidated parts for one machine, shows it in a grid and sends
 * the operator's correct and incorrect counts back to the server. The machine constructor stores
 * the machine, publishes the page through GlobalObject and runs the load inside AsyncContext.Run.
 * The load step fills the grid, and validarResumen later reads the rows back from that grid's
 * ItemsSource. The server endpoint is chosen by the tieneLinea flag of the ValidacionPiezas page
 * held in GlobalObject. Each request calls itself again after an Unauthorized response if
 * RefreshAccess returns true.
 */
using FendaFen.Portable.Auxiliares;
using FendaFen.Portable.Idiomas;
using FendaFen.Portable.Models;
using FendaFen.Portable.Models.MaquinaModel;
using Newtonsoft.Json;
using Nito.AsyncEx;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FendaFen.Portable
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ValidacionPiezasResumen : ContentPage
	{
		/// <summary>
		/// Builds only the XAML: maquinaActual stays null and no summary is loaded.
		/// </summary>
		public ValidacionPiezasResumen()
		{
			InitializeComponent();
		}
		/// <summary>
		/// Deserialized server summary; its data list becomes the grid's ItemsSource, which both
		/// validate methods cast back to ObservableCollection.
		/// </summary>
		public listaValidacionPiezasResumen VPiezasListResumen;
		MaquinaModel.MaquinaData maquinaActual;
		public ValidacionPiezasResumen(MaquinaModel.MaquinaData maquinaActual)
		{
			InitializeComponent();
			// Publishes this instance as the current summary page in the shared GlobalObject.
			GlobalObject.ValidacionPiezasResumen = this;
			this.maquinaActual = maquinaActual;
			// Loads the summary for the machine's id before the constructor returns control to the
			// caller.
			AsyncContext.Run(() => loadCalidadResumen(maquinaActual.id));
		}
		private async void loadCalidadResumen(int id)
		{
			string uri = GlobalObject.UserData.mainPath + "Hmi/cargarPiezasSinValidarResumenXamarin";
			StringContent content = new StringContent(JsonConvert.SerializeObject(new idMaquinaClass(id.ToString())));
			content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
			HttpResponseMessage response = await GlobalObject.BypassPostAsync(uri, content);
			if (response.IsSuccessStatusCode)
			{
				String textoQuitarSaltos = Webservices.getTempJson(await response.Content.ReadAsStringAsync());
				// Replaces every "null" in the text, including inside strings, so null JSON values
				// deserialize as -1.
				textoQuitarSaltos = textoQuitarSaltos.Replace("null", "-1");
				VPiezasListResumen = JsonConvert.DeserializeObject<listaValidacionPiezasResumen>(textoQuitarSaltos);

				// Defaults each row to all parts correct: a row with 12 estimated parts starts as
				// 12 correct and 0 incorrect until the operator edits it.
				for (int x = 0; x < VPiezasListResumen.data.Count; x++)
				{
					VPiezasListResumen.data[x].correcto = VPiezasListResumen.data[x].cantidadEstimadas;
					VPiezasListResumen.data[x].incorrecto = 0;
				}

				gridResumen.ItemsSource = VPiezasListResumen.data;
			}
			else
			{
				// Only an Unauthorized reason triggers a token refresh and a new, unawaited
				// attempt; any other failure leaves the grid without items.
				if (response.ReasonPhrase.Equals("Unauthorized"))
				{
					if (GlobalObject.GestionUsuarios.RefreshAccess())
					{
						loadCalidadResumen(id);
					}
				}

			}
		}
		public void validarResumen(object sender, EventArgs e)
		{
			// Lines mode sends planned ids and estimates as well; the other mode sends operation
			// ids and counts only.
			if (GlobalObject.ValidacionPiezas.tieneLinea)
				AsyncContext.Run(() => validarCalidadResumen(maquinaActual));
			else
				AsyncContext.Run(() => validarCalidadResumenSinLinea(maquinaActual));
		}

		private async void validarCalidadResumen(MaquinaModel.MaquinaData maq)
		{
			ObservableCollection<itemValidacionPiezasResumen> itemsSelect = (ObservableCollection<itemValidacionPiezasResumen>)gridResumen.ItemsSource;

			List<string> listaIdOperacion = new List<string>();
			List<string> listaIdPlanificado = new List<string>();
			List<string> listaPiezasCorrectas = new List<string>();
			List<string> listaPiezasIncorrectas = new List<string>();
			List<string> listaEstimados = new List<string>();
			// The lists are filled in row order, so the k-th entry of every joined string
			// describes the same row; two rows with 5 and 7 correct give "5,7".
			for (int i = 0; i < itemsSelect.Count; i++)
			{
				listaPiezasCorrectas.Add(itemsSelect[i].correcto.ToString());
				listaPiezasIncorrectas.Add(itemsSelect[i].incorrecto.ToString());
				listaIdOperacion.Add(itemsSelect[i].idOperacion.ToString());
				listaIdPlanificado.Add(itemsSelect[i].idPlanificado.ToString());
				listaEstimados.Add(itemsSelect[i].cantidadEstimadas.ToString());
			}

			String idOperacion = string.Join(",", listaIdOperacion);
			String idPlanificado = string.Join(",", listaIdPlanificado);
			String cCorrectas = string.Join(",", listaPiezasCorrectas);
			String cIncorrectas = String.Join(",", listaPiezasIncorrectas);
			String estimados = String.Join(",", listaEstimados);

			string uri = GlobalObject.UserData.mainPath + "Hmi/validarCalidadResumen";
			// Arguments: machine id, the operation ids twice, planned ids, correct, incorrect and
			// estimated counts, then three empty strings.
			StringContent content = new StringContent(JsonConvert.SerializeObject(new ValidarCalidadClass(maq.id.ToString(), idOperacion, idOperacion, idPlanificado, cCorrectas, cIncorrectas, estimados, "", "", "")));
			content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
			HttpResponseMessage response = await GlobalObject.BypassPostAsync(uri, content);
			if (response.IsSuccessStatusCode)
			{
				String textoQuitarSaltos = Webservices.getTempJson(await response.Content.ReadAsStringAsync());
				textoQuitarSaltos = textoQuitarSaltos.Replace("null", "-1");
			}
			else
			{
				// Same retry rule as the load: a refresh that returns true starts this validation
				// again with the same machine.
				if (response.ReasonPhrase.Equals("Unauthorized"))
				{
					if (GlobalObject.GestionUsuarios.RefreshAccess())
					{
						validarCalidadResumen(maq);
					}
				}

			}
		}

		private async void validarCalidadResumenSinLinea(MaquinaModel.MaquinaData maq)
		{
			ObservableCollection<itemValidacionPiezasResumen> itemsSelect = (ObservableCollection<itemValidacionPiezasResumen>)gridResumen.ItemsSource;

			List<string> listaIdOperacion = new List<string>();
			List<string> listaPiezasCorrectas = new List<string>();
			List<string> listaPiezasIncorrectas = new List<string>();
			// Reads the counts as currently edited in the grid rows, not the values first received
			// from the server.
			for (int i = 0; i < itemsSelect.Count; i++)
			{
				listaPiezasCorrectas.Add(itemsSelect[i].correcto.ToString());
				listaPiezasIncorrectas.Add(itemsSelect[i].incorrecto.ToString());
				listaIdOperacion.Add(itemsSelect[i].idOperacion.ToString());
			}

			String idOperacion = string.Join(",", listaIdOperacion);
			String cCorrectas = string.Join(",", listaPiezasCorrectas);
			String cIncorrectas = String.Join(",", listaPiezasIncorrectas);

			string uri = GlobalObject.UserData.mainPath + "Hmi/validarCalidadResumenSinLinea";
			// Planned ids and estimates go as empty strings in this mode; operation ids again fill
			// two slots.
			StringContent content = new StringContent(JsonConvert.SerializeObject(new ValidarCalidadClass(maq.id.ToString(), idOperacion, idOperacion, "", cCorrectas, cIncorrectas, "", "", "", "")));
			content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
			HttpResponseMessage response = await GlobalObject.BypassPostAsync(uri, content);
			if (response.IsSuccessStatusCode)
			{
				String textoQuitarSaltos = Webservices.getTempJson(await response.Content.ReadAsStringAsync());
				textoQuitarSaltos = textoQuitarSaltos.Replace("null", "-1");

				// BeginInvokeOnMainThread only queues the pops, so both stack checks run before
				// either page is removed: the summary page closes, then the ValidacionPiezas page
				// beneath it if present.
				if (GlobalObject.Navigation.NavigationStack.Any(p => p is ValidacionPiezasResumen))
				{
					Device.BeginInvokeOnMainThread(async () => await Navigation.PopAsync().ConfigureAwait(true));
					if (GlobalObject.Navigation.NavigationStack.Any(p => p is ValidacionPiezas))
					{
						Device.BeginInvokeOnMainThread(async () => await Navigation.PopAsync().ConfigureAwait(true));
					}
				}
			}
			else
			{
				// An Unauthorized reply with a successful refresh resends this lineless
				// validation; other failures keep the page open.
				if (response.ReasonPhrase.Equals("Unauthorized"))
				{
					if (GlobalObject.GestionUsuarios.RefreshAccess())
					{
						validarCalidadResumenSinLinea(maq);
					}
				}

			}
		}
	}
}
