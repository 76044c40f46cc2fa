/*
 * Shows a live status page for one machine: it fetches that machine's real-time record from the
 * server, copies it into the machine model, and renders labels, a percentage, a status frame and
 * gauge charts. The constructor loads once, draws once, then starts two independent 5-second
 * timers, one repeating CargarCampos and one repeating DibujarCampos. The only state they share is
 * tiempoRealImpresora: CargarCampos replaces it on each successful response, and DibujarCampos
 * reads whatever the last success left there. Both timers stop for good the first time this page
 * is not on top of the modal stack.
 */
#pragma warning disable Xamarin0002 // Add access modifier to Xaml event handler
#pragma warning disable RadExperimental1004 // Class or property is for evaluation purposes only and is subject to change or removal in future updates.
using FendaFen.Portable.Auxiliares;
using FendaFen.Portable.Idiomas;
using FendaFen.Portable.Models;
using MaquinaModel = FendaFen.Portable.Models.MaquinaModel;
using Newtonsoft.Json;
using System;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FendaFen.Portable
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class HMIImpresoras : ContentPage
	{
		/// <summary>
		/// Machine model passed in by the caller; DibujarCampos overwrites its fields on every draw
		/// and then renders the page from it.
		/// </summary>
		private MaquinaModel.MaquinaModel.MaquinaData maquinaActual;
		/// <summary>
		/// Last successfully deserialized server payload. It stays null until the first success and
		/// keeps its old value when a later request fails.
		/// </summary>
		private TiempoRealImpresoraList tiempoRealImpresora;

		public HMIImpresoras(MaquinaModel.MaquinaModel.MaquinaData imp)
		{
			InitializeComponent();
			maquinaActual = imp;

			NombreOperario.Text = GlobalObject.UserData.Nombre + " " + GlobalObject.UserData.Apellido1;
			// Runs the first load through Nito's AsyncContext before the first draw, so the
			// initial DibujarCampos can use fetched data instead of only the values already in
			// imp.
			Nito.AsyncEx.AsyncContext.Run(() => CargarCampos());
			DibujarCampos();
			// Returning true keeps the timer running. Once the page leaves the top of the modal
			// stack, the callback returns false and this timer never restarts, even if the page
			// comes back on top.
			Device.StartTimer(TimeSpan.FromSeconds(5), () =>
			{
				CargarCampos();
				var navStack = GlobalObject.Navigation.ModalStack;
				if (navStack.Count > 0 && navStack[navStack.Count - 1] == this)
				{
					return true;
				}
				return false;
			});

			// Separate from the fetch timer, so a draw can fall before or after a pending
			// response. Either way it renders the most recent successful data.
			Device.StartTimer(TimeSpan.FromSeconds(5), () =>
			{
				DibujarCampos();
				var navStack = GlobalObject.Navigation.ModalStack;
				if (navStack.Count > 0 && navStack[navStack.Count - 1] == this)
				{
					return true;
				}
				return false;
			});
		}

		/// <summary>
		/// async void, so callers cannot await it. Results are delivered only through
		/// tiempoRealImpresora.
		/// </summary>
		public async void CargarCampos()
		{
			var url = $"{GlobalObject.UserData.mainPath}Hmi/CargaTiempoRealImpresora_byId_Xam/{maquinaActual.id}";
			var request = new HttpRequestMessage(HttpMethod.Get, url);

			try
			{
				var response = await GlobalObject.BypassSendAsync(request);

				// A non-success status leaves the previous data in place and shows no alert.
				if (response.IsSuccessStatusCode)
				{
					var content = Webservices.getTempJson(await response.Content.ReadAsStringAsync());
					// Rewrites the text "null" to -1 before deserializing, so JSON nulls arrive as
					// -1 instead of null.
					content = content.Replace("null", "-1");
					tiempoRealImpresora = JsonConvert.DeserializeObject<TiempoRealImpresoraList>(content);
				}
			}
			catch (HttpRequestException ex)
			{
				// Failures are shown as an alert on the UI thread; the cached data is not cleared.
				Device.BeginInvokeOnMainThread(() => Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.SinConexion, "", LangFile.Aceptar));
			}
			catch (TaskCanceledException ex)
			{
				Device.BeginInvokeOnMainThread(() => Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.TiempoEsperaAgotado, "", LangFile.Aceptar));
			}
			catch (Exception ex)
			{
				Device.BeginInvokeOnMainThread(() => Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.AlgunError, "", LangFile.Aceptar));
			}
		}

		public void DibujarCampos()
		{
			// Without data, the copy and state mapping are skipped, and the rest of the method
			// renders whatever maquinaActual already holds.
			if (tiempoRealImpresora != null && tiempoRealImpresora.data.Count > 0)
			{
				maquinaActual.horaServidor = tiempoRealImpresora.data[0].horaServidor;
				maquinaActual.inicioPrograma = tiempoRealImpresora.data[0].inicioPrograma;
				// Converts seconds to hh:mm:ss; for example, 5430 becomes "01:30:30".
				maquinaActual.tiempoEstimado = TimeSpan.FromSeconds(tiempoRealImpresora.data[0].tiempoEstimadoEjecucion).ToString(@"hh\:mm\:ss");//Test
				maquinaActual.tiempoPredictivo = TimeSpan.FromSeconds(tiempoRealImpresora.data[0].tiempoPredictivoEjecucion).ToString(@"hh\:mm\:ss");//PRE
				maquinaActual.idProcesos_Tipo = tiempoRealImpresora.data[0].idProcesos_tipo;
				maquinaActual._OF = tiempoRealImpresora.data[0].of; // Of
				maquinaActual.Cliente = tiempoRealImpresora.data[0].cliente;
				maquinaActual.Pieza = tiempoRealImpresora.data[0].pieza;
				maquinaActual.Operacion = tiempoRealImpresora.data[0].nombrePrograma;

				// Clears every frame flag so that only the flag set by the matching case below
				// stays true. An id outside 1–9 leaves all six false, and refrescarGraficoEstado
				// then hides every frame.
				maquinaActual.ejecucionChartVisible = maquinaActual.paradaChartVisible = maquinaActual.preparacionChartVisible = maquinaActual.mantenimientoChartVisible = maquinaActual.alarmaChartVisible = maquinaActual.apagadoChartVisible = false;
				switch (maquinaActual.idProcesos_Tipo)
				{
					case 1:
						{
							maquinaActual.imagenestado = "estadoejecucion.png";
							maquinaActual.estadoNombre = LangFile.Ejecucion;
							maquinaActual.colorEstado = GlobalObject.Verde;

							maquinaActual.ejecucionChartVisible = true;
							break;
						}
					case 2:
						{
							maquinaActual.imagenestado = "estadoparada.png";
							maquinaActual.estadoNombre = LangFile.Parada;
							maquinaActual.colorEstado = GlobalObject.Amarillo;

							maquinaActual.paradaChartVisible = true;
							break;
						}
					case 3:
						{
							maquinaActual.imagenestado = "estadopreparacion.png";
							maquinaActual.estadoNombre = LangFile.Preparacion;
							maquinaActual.colorEstado = GlobalObject.Verde;

							maquinaActual.preparacionChartVisible = true;
							break;
						}
					case 4:
						{
							maquinaActual.imagenestado = "estadomantenimiento.png";
							maquinaActual.estadoNombre = LangFile.Mantenimiento;
							maquinaActual.colorEstado = GlobalObject.Azul;

							maquinaActual.mantenimientoChartVisible = true;
							break;
						}
					case 5:
						{
							maquinaActual.imagenestado = "estadoapagada.png";
							maquinaActual.estadoNombre = LangFile.Otro;
							maquinaActual.colorEstado = GlobalObject.Background;

							maquinaActual.apagadoChartVisible = true;
							break;
						}
					case 6:
						{
							maquinaActual.imagenestado = "estadoalarma.png";
							maquinaActual.estadoNombre = LangFile.Alarma;
							maquinaActual.colorEstado = GlobalObject.Rojo;

							maquinaActual.alarmaChartVisible = true;
							break;
						}
					case 7:
						{
							maquinaActual.imagenestado = "estadoalarma.png";
							maquinaActual.estadoNombre = LangFile.Alarma;
							maquinaActual.colorEstado = GlobalObject.Rojo;

							maquinaActual.alarmaChartVisible = true;
							break;
						}
					// Ids 5, 8 and 9 all use the apagado frame, and 6 and 7 are identical; they
					// differ only in label and colour.
					case 8:
						{
							maquinaActual.imagenestado = "estadoapagada.png";
							maquinaActual.estadoNombre = LangFile.Apagada;
							maquinaActual.colorEstado = GlobalObject.Gris;

							maquinaActual.apagadoChartVisible = true;
							break;
						}
					case 9:
						{
							maquinaActual.imagenestado = "estadoapagada.png";
							maquinaActual.estadoNombre = LangFile.Otro;
							maquinaActual.colorEstado = GlobalObject.Gris;

							maquinaActual.apagadoChartVisible = true;
							break;
						}
				}

				// Moves the cached server time forward one second after each draw. The next
				// successful fetch replaces the list and resets it.
				DateTime time = Conversiones.stringToDate(maquinaActual.horaServidor);
				time = time.AddSeconds(1);
				tiempoRealImpresora.data[0].horaServidor = time.ToString("s");
			}

			// Elapsed time is server time minus program start plus one second. For example, a
			// start of 10:00:00 and a server time of 10:20:15 give "00:20:16". The hh format
			// prints only the hours component, not days.
			DateTime inicioPrograma = Conversiones.stringToDate(maquinaActual.inicioPrograma);
			TimeSpan tiempoDatatime = Conversiones.stringToDate(maquinaActual.horaServidor) - inicioPrograma;
			TimeSpan result = tiempoDatatime.Add(new TimeSpan(0, 0, 1));
			string resultado = result.ToString(@"hh\:mm\:ss");
			maquinaActual.tiempoEjecucion = result.ToString(@"hh\:mm\:ss");
			int suma1seg = 0;
			// A zero estimated time becomes a one-second divisor below, which avoids dividing by
			// zero.
			if (TimeSpan.Parse(maquinaActual.tiempoEstimado, CultureInfo.InvariantCulture).TotalSeconds == 0)
				suma1seg = 1;
			// Count-based progress uses the larger of the two counters. For example, max(30, 45) /
			// 60 × 100 = 75.
			double porc = (Convert.ToDouble(Math.Max(maquinaActual.contadorManualTotal, maquinaActual.contadorAutomaticoTotal)) / Convert.ToDouble(maquinaActual.cantidad)) * 100;
			double suma_TesT = TimeSpan.Parse(maquinaActual.tiempoEstimado, CultureInfo.InvariantCulture).TotalSeconds + suma1seg;
			double resta_res = TimeSpan.Parse(resultado, CultureInfo.InvariantCulture).TotalSeconds;
			// Single-unit orders use time-based progress instead. For example, an estimate of 3600
			// s with 900 s elapsed gives 100 − 25 = 75.
			if (maquinaActual.cantidad == 1 && suma_TesT != 0)
				porc = 100 - Convert.ToDouble(resta_res * 100 / suma_TesT);
			// NaN comes from 0/0 when both the counters and cantidad are zero. A zero cantidad
			// with a positive counter gives infinity, which the next branch catches.
			if (porc < 0 || double.IsNaN(porc)) porc = 0;
			// Anything over 100 %, or a machine without an operation, displays "99".
			if (porc > 100 || !maquinaActual.hasOperacion)
			{
				maquinaActual.porcentaje = "99";
				porc = 100;
			}
			else
				maquinaActual.porcentaje = Convert.ToInt32(porc).ToString();

			LabelPorcentaje.Text = maquinaActual.porcentaje;
			LabelNombre.Text = maquinaActual.estadoNombre;
			// EjeFrame.IsVisible still holds what the previous draw set, because
			// refrescarGraficoEstado only updates it further down.
			if (EjeFrame.IsVisible)
			{
				LabelPorcentaje.IsVisible = true;
				LabelNombre.IsVisible = false;
				GridTEst.IsVisible = true;
				GridTPre.IsVisible = true;
			}
			else
			{
				LabelPorcentaje.IsVisible = false;
				LabelNombre.IsVisible = true;
				LabelNombre.TextColor = maquinaActual.colorEstado;
			}

			LabelTiempo.Text = maquinaActual.tiempoEjecucion;


			if (maquinaActual.excesoTemperatura)
			{
				iconoTermometro.IsVisible = true;
			}
			else
			{
				iconoTermometro.IsVisible = false;
			}

			refrescarGraficoEstado(maquinaActual);

			// The same application property that collapses Row4 also hides confirmadasGrid below.
			if (Convert.ToBoolean(Application.Current.Properties["ensennarCantidadesTotales"]))
			{
				Row4.Height = 0;
			}
			if (!maquinaActual.contadorAutomatico)
			{
				// A row collapsed here is never restored by this page, even if contadorAutomatico
				// later becomes true.
				Row5.Height = 0;
			}

			//Confirmadas
			confirmadasGrid.IsVisible = !Convert.ToBoolean(Application.Current.Properties["ensennarCantidadesTotales"]);
			GridContadorEstimado.IsVisible = maquinaActual.contadorAutomatico;

			imagenEstadoImage.Source = maquinaActual.imagenestado;
			LabelNombreMaquina.Text = maquinaActual.nombre;

			LabelTestimado.Text = maquinaActual.tiempoEstimado;
			LabelTpredicho.Text = maquinaActual.tiempoPredictivo;

			LabelOF.Text = maquinaActual._OF;
			LabelCliente.Text = maquinaActual.Cliente;
			LabelPieza.Text = maquinaActual.Pieza;
			LabelOperacion.Text = maquinaActual.Operacion;

			LabelConfirmadas.Text = maquinaActual.confirmadas.ToString();
			LabelContadorEstimado.Text = maquinaActual.contadorEstimado.ToString();
			LabelContadorTotalConfirmadas.Text = maquinaActual.contadorTotalConfirmadas;
			LabelnSerie.Text = maquinaActual.numSerie;
			LabelOperario.Text = maquinaActual.Operario;
			LabelMantenimiento.Text = maquinaActual.textoMantenimiento;

			//CARGAMOS GRÁFICAS
			if (tiempoRealImpresora != null && tiempoRealImpresora.data.Count > 0)
			{
				// Each gauge gets a fixed 0–100 range together with the matching field from the
				// first record.
				var tempData = tiempoRealImpresora.data[0];
				cargarDatosGrafico_secadorTempBCD(0, 100, tempData.secadorTempBCD);
				cargarDatosGrafico_secadorTunelTempBCD(0, 100, tempData.secadorTunelTempBCD);
				cargarDatosGrafico_desbobinadora(0, 100, tempData.desbobinadora);
				cargarDatosGrafico_tomaDeAlimentacion(0, 100, tempData.tomaDeAlimentacion);
				cargarDatosGrafico_accionadorRodilloEnfriamiento(0, 100, tempData.accionadorRodilloEnfriamiento);
				cargarDatosGrafico_bobinadora(0, 100, tempData.bobinadora);
			}
		}

		/// <summary>
		/// All six donut charts share one data source; the frame visibility flags decide which one
		/// is actually seen.
		/// </summary>
		public void refrescarGraficoEstado(MaquinaModel.MaquinaModel.MaquinaData maquinaActual)
		{
			DonutChartEje.ItemsSource = maquinaActual.circuloEjecucionData;
			DonutChartPar.ItemsSource = maquinaActual.circuloEjecucionData;
			DonutChartPre.ItemsSource = maquinaActual.circuloEjecucionData;
			DonutChartMan.ItemsSource = maquinaActual.circuloEjecucionData;
			DonutChartAlar.ItemsSource = maquinaActual.circuloEjecucionData;
			DonutChartApa.ItemsSource = maquinaActual.circuloEjecucionData;

			EjeFrame.IsVisible = maquinaActual.ejecucionChartVisible;
			ParFrame.IsVisible = maquinaActual.paradaChartVisible;
			PreFrame.IsVisible = maquinaActual.preparacionChartVisible;
			ManFrame.IsVisible = maquinaActual.mantenimientoChartVisible;
			AlarFrame.IsVisible = maquinaActual.alarmaChartVisible;
			ApaFrame.IsVisible = maquinaActual.apagadoChartVisible;
		}
	}
}
