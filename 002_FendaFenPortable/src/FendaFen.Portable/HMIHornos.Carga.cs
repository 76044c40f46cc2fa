/*
 * Shows live data for one oven. CargarCampos fetches the oven's real-time record by id into
 * hornosResult, and DibujarCampos draws it. A five-second timer repeats both steps. The first load
 * completes inside AsyncContext.Run before the first draw. Request failures become one alert at a
 * time, guarded by mostrandoAlerta.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Threading.Tasks;
using FendaFen.Portable.Auxiliares;
using FendaFen.Portable.Idiomas;
using FendaFen.Portable.Models;
using Newtonsoft.Json;
using Nito.AsyncEx;
using Xamarin.Forms;

namespace FendaFen.Portable
{
	public partial class HMIHornos : ContentPage
	{
		Models.MaquinaModel.MaquinaModel.MaquinaData maquinaActual;
		/// <summary>
		/// Starts with an empty ejecuciones list, so anything that reads it before the first
		/// successful response finds no runs instead of null.
		/// </summary>
		HornoDataList hornosResult = new HornoDataList { ejecuciones = new List<HornoEjecuciones>() };
		ObservableCollection<InyectoraCampo> campos = new ObservableCollection<InyectoraCampo>();
		bool mostrandoAlerta;

		public HMIHornos(Models.MaquinaModel.MaquinaModel.MaquinaData horno) : this()
		{
			maquinaActual = horno;
			NombreOperario.Text = GlobalObject.UserData.Nombre + " " + GlobalObject.UserData.Apellido1;
			CamposListView.ItemTemplate = new DataTemplate(CrearCeldaHorno);
			CamposListView.ItemsSource = campos;

			AsyncContext.Run(() => CargarCampos());
			DibujarCampos();
			Device.StartTimer(TimeSpan.FromSeconds(5), () =>
			{
				CargarCampos();
				DibujarCampos();
				var navigationStack = GlobalObject.Navigation.ModalStack;
				// Device.StartTimer keeps firing only while this returns true, so the timer stops
				// at the first tick where this page is no longer on top of the modal stack; that
				// tick still loads and draws once more.
				return navigationStack.Count > 0 && navigationStack[navigationStack.Count - 1] == this;
			});
		}

		public async void CargarCampos()
		{
			var request = new HttpRequestMessage(HttpMethod.Get, GlobalObject.UserData.mainPath + "Hmi/CargaTiempoRealHorno_byId_Xam/" + maquinaActual.id);
			try
			{
				var response = await GlobalObject.BypassSendAsync(request);
				if (response.IsSuccessStatusCode)
				{
					var json = Webservices.getTempJson(await response.Content.ReadAsStringAsync()).Replace("null", "-1");
					hornosResult = JsonConvert.DeserializeObject<HornoDataList>(json);
				}
			}
			catch (HttpRequestException)
			{
				MostrarAlerta(LangFile.SinConexion);
			}
			catch (TaskCanceledException)
			{
				MostrarAlerta(LangFile.TiempoEsperaAgotado);
			}
			catch (Exception)
			{
				MostrarAlerta(LangFile.AlgunError);
			}
		}

		private void MostrarAlerta(string mensaje)
		{
			if (mostrandoAlerta) return;
			mostrandoAlerta = true;
			Device.BeginInvokeOnMainThread(async () =>
			{
				await Application.Current.MainPage.DisplayAlert(LangFile.Error, mensaje, "", LangFile.Aceptar);
				mostrandoAlerta = false;
			});
		}
	}

	public class ListaHornos
	{
		public string[] datosRecibidos { get; set; }
	}
}
