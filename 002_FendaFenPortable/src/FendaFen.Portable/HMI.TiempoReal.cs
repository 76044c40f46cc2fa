/*
 * Refreshes the real-time machine screen once per call. It copies the first execution record of
 * maquinaActualValores into maquinaActual and maps its process type to a state icon, label, colour
 * and chart flag. It then works out elapsed time and a progress percentage, using machine times
 * fetched from _maquinasService. Finally it pushes the results into the page's labels, grid rows
 * and donut charts, including per-axis data and two potentiometer gauges. Each call also moves the
 * stored server time on the execution record forward by one second, so repeated calls on unchanged
 * data make the clock advance.
 */
using FendaFen.Portable.Auxiliares;
using FendaFen.Portable.Idiomas;
using FendaFen.Portable.Models;
using FendaFen.Portable.Models.MaquinaModel;
using FendaFen.Portable.Models.MaquinasModel;
using FendaFen.Portable.Services;
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Telerik.XamarinForms.Chart;
using Xamarin.Essentials;
using Xamarin.Forms;
using Color = Xamarin.Forms.Color;

namespace FendaFen.Portable;

public partial class HMI : ContentPage
{
	/// <summary>
	/// Async only because of the cargar_tiempos await. Every control update after that await
	/// depends on the fields filled in the first block.
	/// </summary>
	private async Task cargar_TRealCursor()
	{
		if (maquinaActualValores != null)
		{
			if (maquinaActualValores.ejecuciones.Count > 0)
			{
				// Only the first execution record is read; any others are ignored.
				var ejecucion = maquinaActualValores.ejecuciones[0];
				maquinaActual.horaServidor = ejecucion.horaServidor;
				maquinaActual.inicioPrograma = ejecucion.inicioPrograma;
				maquinaActual.tiempoEstimado = TimeSpan.FromSeconds(ejecucion.tiempoEstimadoSegundos).ToString("hh\\:mm\\:ss");
				maquinaActual.tiempoPredictivo = TimeSpan.FromSeconds(ejecucion.tiempoPredSegundos).ToString("hh\\:mm\\:ss");
				maquinaActual.idProcesos_Tipo = ejecucion.idProcesos_Tipo;
				maquinaActual._OF = ejecucion.refOF;
				maquinaActual.Cliente = ejecucion.cliente;
				maquinaActual.Pieza = ejecucion.pieza;
				maquinaActual.Parte = ejecucion.parte;
				maquinaActual.Operacion = ejecucion.operacion;
				maquinaActual.numSerie = ejecucion.numeroSerie;
				maquinaActual.Operario = ejecucion.operario;
				maquinaActual.nombrePrograma = ejecucion.nombreprograma;
				maquinaActual.textoPrograma = ejecucion.textoPrograma;

				// All six chart flags are cleared so the switch can set exactly one. A process
				// type outside 1–9 leaves every flag false and keeps the previous image, name and
				// colour.
				maquinaActual.ejecucionChartVisible = maquinaActual.paradaChartVisible = maquinaActual.preparacionChartVisible = maquinaActual.mantenimientoChartVisible = maquinaActual.alarmaChartVisible = maquinaActual.apagadoChartVisible = false;
				switch (maquinaActual.idProcesos_Tipo)
				{
					case 1:
						maquinaActual.imagenestado = "estadoejecucion.png";
						maquinaActual.estadoNombre = LangFile.Ejecucion;
						maquinaActual.colorEstado = GlobalObject.Verde;
						maquinaActual.ejecucionChartVisible = true;
						break;
					case 2:
						maquinaActual.imagenestado = "estadoparada.png";
						maquinaActual.estadoNombre = LangFile.Parada;
						maquinaActual.colorEstado = GlobalObject.Amarillo;
						maquinaActual.paradaChartVisible = true;
						break;
					case 3:
						maquinaActual.imagenestado = "estadopreparacion.png";
						maquinaActual.estadoNombre = LangFile.Preparacion;
						maquinaActual.colorEstado = GlobalObject.Verde;
						maquinaActual.preparacionChartVisible = true;
						break;
					case 4:
						maquinaActual.imagenestado = "estadomantenimiento.png";
						maquinaActual.estadoNombre = LangFile.Mantenimiento;
						maquinaActual.colorEstado = GlobalObject.Azul;
						maquinaActual.mantenimientoChartVisible = true;
						break;
					case 5:
						maquinaActual.imagenestado = "estadoapagada.png";
						maquinaActual.estadoNombre = LangFile.Otro;
						maquinaActual.colorEstado = GlobalObject.Background;
						maquinaActual.apagadoChartVisible = true;
						break;
					case 6:
					case 7:
						maquinaActual.imagenestado = "estadoalarma.png";
						maquinaActual.estadoNombre = LangFile.Alarma;
						maquinaActual.colorEstado = GlobalObject.Rojo;
						maquinaActual.alarmaChartVisible = true;
						break;
					case 8:
						maquinaActual.imagenestado = "estadoapagada.png";
						maquinaActual.estadoNombre = LangFile.Apagada;
						maquinaActual.colorEstado = GlobalObject.Gris;
						maquinaActual.apagadoChartVisible = true;
						break;
					case 9:
						maquinaActual.imagenestado = "estadoapagada.png";
						maquinaActual.estadoNombre = LangFile.Otro;
						maquinaActual.colorEstado = GlobalObject.Gris;
						maquinaActual.apagadoChartVisible = true;
						break;
				}

				// Writes the server time plus one second back to the execution record in sortable
				// "s" format. This call still uses the old value held in
				// maquinaActual.horaServidor. The next call sees the later time, unless new data
				// has replaced the record.
				ejecucion.horaServidor = Conversiones.stringToDate(maquinaActual.horaServidor).AddSeconds(1).ToString("s");
			}

			if (maquinaActualValores.tiempoReal.Count > 0)
			{
				maquinaActual.lineaPrograma = maquinaActualValores.tiempoReal[0].lineaPrograma;
			}
		}

		DateTime inicio = Conversiones.stringToDate(maquinaActual.inicioPrograma);
		// Elapsed time is the server time minus the program start, plus one second. For example, a
		// start of 10:00:00 and a server time of 10:05:30 give 00:05:31. The "hh" format shows
		// only the hours part, so whole days are dropped.
		TimeSpan transcurrido = (Conversiones.stringToDate(maquinaActual.horaServidor) - inicio).Add(new TimeSpan(0, 0, 1));
		maquinaActual.tiempoEjecucion = transcurrido.ToString("hh\\:mm\\:ss");

		int ajuste = 0;
		// When the estimate is zero, one second is added to segundosEstimados. This keeps the
		// single-piece division below from ever dividing by zero.
		if (TimeSpan.Parse(maquinaActual.tiempoEstimado, CultureInfo.InvariantCulture).TotalSeconds == 0d)
		{
			ajuste = 1;
		}

		int contador = Math.Max(maquinaActual.contadorManualTotal, maquinaActual.contadorAutomaticoTotal);
		// Progress is based on the higher of the manual and automatic counters: 30 of 120 pieces
		// gives 25. If cantidad is zero, the result is NaN or infinity; the clamps below turn
		// these into 0 or the 99 label.
		double progreso = Convert.ToDouble(contador) / Convert.ToDouble(maquinaActual.cantidad) * 100d;
		double segundosEstimados = TimeSpan.Parse(maquinaActual.tiempoEstimado, CultureInfo.InvariantCulture).TotalSeconds + ajuste;

		var tiempos = await _maquinasService.cargar_tiempos(maquinaActual.id.ToString());
		// If no entry matches the machine id, a default TiempoMaquina is used, so every consumed
		// time reads its default value.
		TiempoMaquina tiempoMaquina = tiempos.Where(tiempo => tiempo.idMaquina == maquinaActual.id).FirstOrDefault();
		if (tiempoMaquina == null)
		{
			tiempoMaquina = new TiempoMaquina();
		}

		// The consumed time is the batch time by default. It becomes the last-piece time when lots
		// are not used and an operation id is set. Preparation (type 3) overrides both with the
		// matching preparation time.
		double tiempoConsumido = tiempoMaquina.tiempoLote;
		if (!maquinaActual.usa_Lotes && maquinaActual.idOperacion > 0)
		{
			tiempoConsumido = tiempoMaquina.tiempoUltimaPieza;
		}
		if (maquinaActual.idProcesos_Tipo == 3)
		{
			tiempoConsumido = maquinaActual.usa_Lotes ? tiempoMaquina.tiempoLotePrep : tiempoMaquina.tiempoUltimaPiezaPrep;
		}
		// For a single piece, progress is the share of the estimate still remaining. For example,
		// an estimate of 600 s with 150 s consumed gives 100 − 25 = 75.
		if (maquinaActual.cantidad == 1 && segundosEstimados != 0d)
		{
			progreso = 100d - Convert.ToDouble(tiempoConsumido * 100d / segundosEstimados);
		}
		if (progreso < 0d || double.IsNaN(progreso))
		{
			progreso = 0d;
		}
		// Progress above 100, or a machine without an operation, shows "99" rather than 100.
		if (progreso > 100d || !maquinaActual.hasOperacion)
		{
			maquinaActual.porcentaje = "99";
			progreso = 100d;
		}
		else
		{
			// Convert.ToInt32 rounds to the nearest integer, with halves going to the even value,
			// so 42.5 shows as 42.
			maquinaActual.porcentaje = Convert.ToInt32(progreso).ToString();
		}

		LabelPorcentaje.Text = maquinaActual.porcentaje;
		LabelNombre.Text = maquinaActual.estadoNombre;
		// When the axis frame is visible, the percentage is shown. Otherwise the state name is
		// shown in the state colour instead.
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
		iconoTermometro.IsVisible = maquinaActual.excesoTemperatura;

		refrescarGraficoEstado(maquinaActual);

		// Setting a row height to zero collapses the row. Nothing in this method restores it.
		if (!maquinaActual.contadorAutomatico)
		{
			Row4.Height = 0d;
		}
		// The Application.Current.Properties indexer throws if a key is absent, so verNSerie,
		// ensennarCantidadesTotales and idHome_informacionPieza_DAT must already be stored.
		if (!Convert.ToBoolean(Application.Current.Properties["verNSerie"]))
		{
			Row5.Height = 0d;
		}
		if (!string.IsNullOrEmpty(maquinaActual.numeroSerieHP))
		{
			LabelnSerie.Text = maquinaActual.numeroSerieHP;
		}

		LabelContadorAchatarradasGris.IsVisible = !Convert.ToBoolean(Application.Current.Properties["ensennarCantidadesTotales"]);
		LabelContadorAutomaticoGris.IsVisible = !Convert.ToBoolean(Application.Current.Properties["ensennarCantidadesTotales"]);
		GridNserie.IsVisible = Convert.ToBoolean(Application.Current.Properties["verNSerie"]);
		cantAutomaticoGrid.IsVisible = maquinaActual.contadorAutomatico;
		imagenEstadoImage.Source = maquinaActual.imagenestado;
		LabelNombreMaquina.Text = maquinaActual.nombre;
		LabelTestimado.Text = maquinaActual.tiempoEstimado;
		LabelTpredicho.Text = maquinaActual.tiempoPredictivo;
		LabelOF.Text = maquinaActual._OF;
		LabelCliente.Text = maquinaActual.Cliente;
		// The part name is cut to 20 characters, and a null name shows "-". Setting 2 then
		// replaces it with the drawing number, and setting 3 with the part reference.
		LabelPieza.Text = (maquinaActual.Pieza?.Length > 20 ? maquinaActual.Pieza.Substring(0, 20) : maquinaActual.Pieza) ?? "-";

		if (Convert.ToInt32(Application.Current.Properties["idHome_informacionPieza_DAT"]) == 2)
		{
			LabelPieza.Text = maquinaActual.numeroPlano;
		}
		else if (Convert.ToInt32(Application.Current.Properties["idHome_informacionPieza_DAT"]) == 3)
		{
			LabelPieza.Text = maquinaActual.referenciaPieza;
		}

		LabelOperacion.Text = maquinaActual.Operacion;
		LabelOperario.Text = maquinaActual.Operario;
		LabelMantenimiento.Text = maquinaActual.textoMantenimiento;
		LabelPrograma.Text = maquinaActual.nombrePrograma;

		string textoPrograma = "";
		if (maquinaActual.textoPrograma != null)
		{
			// Splitting on CRLF and appending CRLF to each piece rebuilds the original text with
			// one trailing CRLF. For example, "a\r\nb" becomes "a\r\nb\r\n". A null program gives
			// an empty string.
			string[] lineas = maquinaActual.textoPrograma.Split(new string[] { "\r\n" }, StringSplitOptions.None);
			foreach (string linea in lineas)
			{
				textoPrograma = textoPrograma + linea + "\r\n";
			}
		}
		// Assigning only on a change leaves an unchanged label untouched.
		if (LabelTextoPrograma.Text != textoPrograma)
		{
			LabelTextoPrograma.Text = textoPrograma;
		}

		if (datosEjesTiempoReal != null)
		{
			// datosEjesTiempoReal is indexed in parallel with ejes. It must hold at least as many
			// entries, in the same order.
			for (int i = 0; i < maquinaActualValores.ejes.Count; i++)
			{
				var eje = maquinaActualValores.ejes[i];
				var datosEje = datosEjesTiempoReal[i];
				// A principal axis drives the main donut with its rpm as a share of the feed
				// range. For example, 1500 rpm on a 0–3000 range gives slices of 50/50. Anything
				// over 100 is drawn as 100/0. If there are several principal axes, the last one
				// wins.
				if (eje.principal && datosEje != null)
				{
					double porcentajeEje = 0d;
					if (eje.feedMaximo - eje.feedMinimo != 0d)
					{
						porcentajeEje = datosEje.rpm * 100d / (eje.feedMaximo - eje.feedMinimo);
					}
					MaquinaModel.ViewModel_ChartEjes chartEje;
					if (porcentajeEje > 100d)
					{
						chartEje = new MaquinaModel.ViewModel_ChartEjes(100, 0);
					}
					else
					{
						chartEje = new MaquinaModel.ViewModel_ChartEjes(Convert.ToInt32(porcentajeEje), 100 - Convert.ToInt32(porcentajeEje));
					}
					donut_avance.ItemsSource = chartEje.Data;
					LabelrpmValue.Text = datosEje.rpm.ToString();
					LabelfeedValue.Text = datosEje.posactual.ToString();
					LabelTemperaturaValue.Text = datosEje.temp.ToString();
					LabelPotenciaValue.Text = datosEje.consumo.ToString();
				}
				// A secondary axis updates any list item with the same id in place, clamping its
				// donut value to 100. An unseen id is added as the received object itself. Its
				// donut_Valor is filled in by a later call that finds it by id.
				if (!eje.principal && datosEje != null)
				{
					double porcentajeEje = 0d;
					if (eje.feedMaximo - eje.feedMinimo != 0d)
					{
						porcentajeEje = datosEje.rpm * 100d / (eje.feedMaximo - eje.feedMinimo);
					}
					if (porcentajeEje > 100d)
					{
						porcentajeEje = 100d;
					}
					bool existe = false;
					foreach (DatosTiempoRealEjesItem item in ejesListViewItemSource)
					{
						if (item.id == datosEje.id)
						{
							existe = true;
							item.motor = datosEje.motor;
							item.orden = datosEje.orden;
							item.rpm = datosEje.rpm;
							item.temp = datosEje.temp;
							item.consumo = datosEje.consumo;
							item.posactual = datosEje.posactual;
							item.posrestante = datosEje.posrestante;
							item.poscomando = datosEje.poscomando;
							item.donut_Valor = porcentajeEje;
						}
					}
					if (!existe)
					{
						ejesListViewItemSource.Add(datosEje);
					}
				}
			}
			EjeslistView.ItemsSource = ejesListViewItemSource;
		}

		// Both the execution and real-time lists must be non-empty, because the gauges read index
		// 0 of each.
		if (maquinaActualValores != null && maquinaActualValores.ejecuciones.Count > 0 && maquinaActualValores.tiempoReal.Count > 0)
		{
			int potenciaMaxima1 = maquinaActualValores.ejecuciones[0].potenMax;
			int potenciometro1 = maquinaActualValores.tiempoReal[0].potenciometro;
			double porcentajePoten1 = 0d;
			if (potenciaMaxima1 != 0)
			{
				// The division is done in integers before the value becomes a double, so it
				// truncates. For example, 37 of a maximum of 120 gives 3700 / 120 = 30.
				porcentajePoten1 = potenciometro1 * 100 / potenciaMaxima1;
			}
			if (porcentajePoten1 > 100d)
			{
				porcentajePoten1 = 100d;
			}
			// The first two slices always sum to 100. A third slice with a fixed value of 30 is
			// appended after them.
			var datosPoten1 = new ObservableCollection<MaquinasModel.CategoricalData>
			{
				new MaquinasModel.CategoricalData { Category = "Ejecucion", Value = porcentajePoten1 },
				new MaquinasModel.CategoricalData { Category = "Empty", Value = 100d - porcentajePoten1 },
				new MaquinasModel.CategoricalData { Category = "NoDibujable", Value = 30d }
			};
			donut_poten1.ItemsSource = datosPoten1;
			LabelrpmValueP1.Text = potenciometro1.ToString();

			// The second gauge repeats the same calculation using potenmax2 and potenciometro2.
			int potenciaMaxima2 = maquinaActualValores.ejecuciones[0].potenmax2;
			int potenciometro2 = maquinaActualValores.tiempoReal[0].potenciometro2;
			double porcentajePoten2 = 0d;
			if (potenciaMaxima2 != 0)
			{
				porcentajePoten2 = potenciometro2 * 100 / potenciaMaxima2;
			}
			if (porcentajePoten2 > 100d)
			{
				porcentajePoten2 = 100d;
			}
			var datosPoten2 = new ObservableCollection<MaquinasModel.CategoricalData>
			{
				new MaquinasModel.CategoricalData { Category = "Ejecucion", Value = porcentajePoten2 },
				new MaquinasModel.CategoricalData { Category = "Empty", Value = 100d - porcentajePoten2 },
				new MaquinasModel.CategoricalData { Category = "NoDibujable", Value = 30d }
			};
			donut_poten2.ItemsSource = datosPoten2;
			LabelrpmValueP2.Text = potenciometro2.ToString();
		}
	}
}
