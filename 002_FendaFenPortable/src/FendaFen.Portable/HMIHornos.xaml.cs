/*
 * Parses semicolon-separated oven records into HornoObj objects and builds, in code, a list-view
 * cell that shows one oven: name, current value, dim/programmed/toler fields and a horizontal
 * gauge. GetHornos splits each string of hornos.datosRecibidos on ';' and assigns fields by fixed
 * position 0 to 39, dropping any record that fails to parse. CrearCeldaHorno assembles a four-row
 * grid whose labels and gauge bind by path name against each cell's binding context. It uses
 * EtiquetaTitulo for fixed captions at the top of an AbsoluteLayout and EtiquetaValor for bound
 * values at the bottom.
 */
using Plugin.LocalNotifications;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Http;
using Telerik.XamarinForms.Common;
using Telerik.XamarinForms.DataControls.ListView;
using Telerik.XamarinForms.DataVisualization.Gauges;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FendaFen.Portable
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class HMIHornos : ContentPage
	{
		public class HornoObj
		{
			/// <summary>
			/// Set at the start and end of each GetHornos parse; being static, they are shared by
			/// all instances and hold only the latest run's times.
			/// </summary>
			static DateTime dIni = DateTime.MinValue;
			static DateTime dFin = DateTime.MinValue;
			/// <summary>
			/// Filled from record positions 0 to 21, in the same order as declared here.
			/// </summary>
			public int id, nhorno, catalogo, semaforo, valorActual, maximo, minimo, step, toler, ps, estadoHorno, catHorno, estadoAlarma, siguienteReceta, idCatHorno, ciclos, recetaActual, tipo, tExtra_Publico, ahorroEnergiaPublico, tExtraEnCurso, ahorroEnergiaActivo;

			public Color colorBarra;
			public bool historico;
			/// <summary>
			/// Filled from record positions 25 to 39, in the same order as declared here.
			/// </summary>
			public string dim, toleres, nombre, textoCatalogo, tcicloStrProgramado, nombreReceta, descCatHorno, puntoDestemp, valorActualStr, dimCategoria, fondoleyenda, str_tExtra_Publico, str_ahorroEnergiaPublico, str_tExtraEnCurso, str_ahorroEnergiaActivo;
			public TimeSpan tcicloProgramado, tcicloPendiente;
			public DateTime programado, ultimaLectura;
			/// <summary>
			/// Static and shared across calls; each GetHornos call assigns a new list, so a list
			/// returned by an earlier call keeps its own contents.
			/// </summary>
			static List<HornoObj> lista;
			public Color colorPermitido = Color.FromHex("#17E305");//verde
			public Color colorAvisoPrevio = Color.FromHex("#D7E054");//naranja
			public Color colorNoPermitido = Color.FromHex("#EA111E"); //rojo

			public static List<HornoObj> GetHornos(ListaHornos hornos)
			{
				// Clearing the field first makes the null check below always true, so every call
				// reparses the received data instead of returning the previous list.
				lista = null;
				if (lista == null)
				{
					dIni = DateTime.Now;
					System.Diagnostics.Debug.WriteLine("Clase HornoObj constructor hornos");
					string item;
					lista = new List<HornoObj>();
					string[] campos;
					// The offset stays 0, so every index below is an absolute position within one
					// record.
					int i = 0;
					for (int r = 0; r < hornos.datosRecibidos.Length; r++)
					{
						try
						{
							// The object is added before parsing so lista[r] stays aligned with r;
							// on failure the slot is set to null rather than removed, keeping
							// later rows aligned.
							lista.Add(new HornoObj());
							// A record with fewer than 40 fields throws IndexOutOfRangeException
							// at the first missing index, and a non-numeric integer field throws
							// FormatException; both land in the catch below.
							campos = hornos.datosRecibidos[r].Split(';');
							var campo = Int32.Parse(campos[i]);
							lista[r].id = campo;
							lista[r].nhorno = Int32.Parse(campos[i + 1]);
							lista[r].catalogo = Int32.Parse(campos[i + 2]);
							lista[r].semaforo = Int32.Parse(campos[i + 3]);
							lista[r].valorActual = Int32.Parse(campos[i + 4]);
							lista[r].maximo = Int32.Parse(campos[i + 5]);
							lista[r].minimo = Int32.Parse(campos[i + 6]);
							lista[r].step = Int32.Parse(campos[i + 7]);
							lista[r].toler = Int32.Parse(campos[i + 8]);
							lista[r].ps = Int32.Parse(campos[i + 9]);
							lista[r].estadoHorno = Int32.Parse(campos[i + 10]);
							lista[r].catHorno = Int32.Parse(campos[i + 11]);
							lista[r].estadoAlarma = Int32.Parse(campos[i + 12]);
							lista[r].siguienteReceta = Int32.Parse(campos[i + 13]);
							lista[r].idCatHorno = Int32.Parse(campos[i + 14]);
							lista[r].ciclos = Int32.Parse(campos[i + 15]);
							lista[r].recetaActual = Int32.Parse(campos[i + 16]);
							lista[r].tipo = Int32.Parse(campos[i + 17]);
							lista[r].tExtra_Publico = Int32.Parse(campos[i + 18]);
							lista[r].ahorroEnergiaPublico = Int32.Parse(campos[i + 19]);
							lista[r].tExtraEnCurso = Int32.Parse(campos[i + 20]);

							lista[r].ahorroEnergiaActivo = Int32.Parse(campos[i + 21]);

							// Only the exact text "False" gives false; any other value, including
							// "false" or an empty field, gives true.
							if (campos[i + 22] == "False")
								lista[r].historico = false;
							else
								lista[r].historico = true;

							// DateTime.Parse reads the text using the device's current culture, so
							// the date format sent must match it or the record is dropped.
							lista[r].programado = DateTime.Parse(campos[i + 23]);
							lista[r].ultimaLectura = DateTime.Parse(campos[i + 24]);


							if (campos[i + 25] == "")
								lista[r].dim = "";
							else
								lista[r].dim = campos[i + 25];

							lista[r].toleres = campos[i + 26];
							lista[r].nombre = campos[i + 27];

							lista[r].textoCatalogo = campos[i + 28];

							lista[r].tcicloStrProgramado = campos[i + 29];
							lista[r].nombreReceta = campos[i + 30];
							lista[r].descCatHorno = campos[i + 31];
							lista[r].puntoDestemp = campos[i + 32];
							lista[r].valorActualStr = campos[i + 33];
							lista[r].dimCategoria = campos[i + 34];
							lista[r].fondoleyenda = campos[i + 35];
							lista[r].str_tExtra_Publico = campos[i + 36];
							lista[r].str_ahorroEnergiaPublico = campos[i + 37];
							lista[r].str_tExtraEnCurso = campos[i + 38];
							lista[r].str_ahorroEnergiaActivo = campos[i + 39];
						}
						catch (Exception er)
						{
							Debug.WriteLine("Clase HornoObj constructor hornos error:" + er);
							lista[r] = null;
							continue;
						}
					}
					// Removes the records nulled by the catch, so the result can be shorter than
					// the input; for example, 5 records with one malformed give 4 objects.
					lista.RemoveAll(h => h == null);
					dFin = DateTime.Now;
				}

				return lista;
			}
		}
		/// <summary>
		/// InitializeComponent loads the compiled XAML layout for the page.
		/// </summary>
		public HMIHornos()
		{
			InitializeComponent();
		}

		// Celda de la lista de hornos: nombre, valor actual, dim/programado/toler y barra del horno
		static ListViewTemplateCell CrearCeldaHorno()
		{
			Color colorTitulo = Color.FromHex("#83838B");
			Color colorRango = Color.FromHex("#00C0D5");

			// The star heights 19, 28, 22 and 31 add up to 100, so the rows take those percentages
			// of the cell height: header, current value, data row, gauge.
			Grid bloque = new Grid { StyleClass = new List<string> { "bloque" }, WidthRequest = 220 };
			bloque.RowDefinitions.Add(new RowDefinition { Height = new GridLength(19, GridUnitType.Star) });
			bloque.RowDefinitions.Add(new RowDefinition { Height = new GridLength(28, GridUnitType.Star) });
			bloque.RowDefinitions.Add(new RowDefinition { Height = new GridLength(22, GridUnitType.Star) });
			bloque.RowDefinitions.Add(new RowDefinition { Height = new GridLength(31, GridUnitType.Star) });

			AbsoluteLayout cabecera = new AbsoluteLayout();
			Grid.SetRow(cabecera, 0);
			Label nombre = EtiquetaValor("nombre", 12);
			nombre.LineBreakMode = LineBreakMode.TailTruncation;
			cabecera.Children.Add(nombre);
			bloque.Children.Add(cabecera);

			AbsoluteLayout actual = new AbsoluteLayout();
			Grid.SetRow(actual, 1);
			actual.Children.Add(EtiquetaTitulo(Idiomas.LangFile.Actual, colorTitulo));
			actual.Children.Add(EtiquetaValor("valorActualStr", 17));
			bloque.Children.Add(actual);

			Grid datos = new Grid();
			Grid.SetRow(datos, 2);
			// Splits the data row 30/40/30, giving the middle "programado" column the most width.
			datos.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30, GridUnitType.Star) });
			datos.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40, GridUnitType.Star) });
			datos.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30, GridUnitType.Star) });

			AbsoluteLayout dim = new AbsoluteLayout();
			Grid.SetColumn(dim, 0);
			dim.Children.Add(EtiquetaTitulo(Idiomas.LangFile.Dim, colorTitulo));
			dim.Children.Add(EtiquetaValor("dim", 10));
			datos.Children.Add(dim);

			AbsoluteLayout programado = new AbsoluteLayout();
			Grid.SetColumn(programado, 1);
			programado.Children.Add(EtiquetaTitulo(Idiomas.LangFile.Programado, colorTitulo));
			programado.Children.Add(EtiquetaValor("programado", 10));
			datos.Children.Add(programado);

			AbsoluteLayout toler = new AbsoluteLayout();
			Grid.SetColumn(toler, 2);
			toler.Children.Add(EtiquetaTitulo(Idiomas.LangFile.Toler, colorTitulo));
			toler.Children.Add(EtiquetaValor("toler", 10));
			datos.Children.Add(toler);

			bloque.Children.Add(datos);

			Grid filaBarra = new Grid();
			Grid.SetRow(filaBarra, 3);
			// Leaves 5 units of space on each side and 3 below so the gauge does not touch the
			// cell edges.
			Grid contenedorBarra = new Grid { Margin = new Thickness(5, 0, 5, 3) };
			Grid.SetColumn(contenedorBarra, 0);

			RadHorizontalGauge barra = new RadHorizontalGauge();

			GaugeLinearAxis eje = new GaugeLinearAxis();
			eje.FontSize = 6;
			eje.LabelPosition = GaugeElementPosition.Start;
			// Axis bounds and tick step come from each item through binding, so every cell scales
			// its own gauge.
			eje.SetBinding(GaugeAxisBase.MaximumProperty, "maximo");
			eje.SetBinding(GaugeAxisBase.MinimumProperty, "minimo");
			eje.SetBinding(GaugeLinearAxis.StepProperty, "step");
			eje.TickPosition = GaugeElementPosition.Start;
			barra.Axis = eje;

			// Ranges sit at the End side of the gauge while axis labels and ticks are at Start, so
			// they do not overlap.
			GaugeRangesDefinition rangos = new GaugeRangesDefinition { Position = GaugeElementPosition.End };

			GaugeGradientRange rangoInferior = new GaugeGradientRange { IsOffsetRelative = true };
			rangoInferior.SetBinding(GaugeRangeBase.FromProperty, "minimo");
			// The lower range runs from minimo to the bound "middle" value in one solid color; the
			// upper range runs from there to maximo, fading from that color to red.
			rangoInferior.SetBinding(GaugeRangeBase.ToProperty, "middle");
			rangoInferior.GradientStops.Add(new RadGradientStop { Offset = 0, Color = colorRango });
			rangoInferior.GradientStops.Add(new RadGradientStop { Offset = 1, Color = colorRango });
			rangos.Ranges.Add(rangoInferior);

			GaugeGradientRange rangoSuperior = new GaugeGradientRange { IsOffsetRelative = true };
			rangoSuperior.SetBinding(GaugeRangeBase.FromProperty, "middle");
			rangoSuperior.SetBinding(GaugeRangeBase.ToProperty, "maximo");
			rangoSuperior.GradientStops.Add(new RadGradientStop { Offset = 0, Color = colorRango });
			rangoSuperior.GradientStops.Add(new RadGradientStop { Offset = 1, Color = Color.Red });
			rangos.Ranges.Add(rangoSuperior);

			// Marks the span from valorActual up to maximo in a dark color, added after the two
			// colored ranges.
			GaugeRange rangoPendiente = new GaugeRange { Color = Color.FromHex("#3B4346") };
			rangoPendiente.SetBinding(GaugeRangeBase.FromProperty, "valorActual");
			rangoPendiente.SetBinding(GaugeRangeBase.ToProperty, "maximo");
			rangos.Ranges.Add(rangoPendiente);

			barra.Ranges = rangos;

			contenedorBarra.Children.Add(barra);
			filaBarra.Children.Add(contenedorBarra);
			bloque.Children.Add(filaBarra);

			return new ListViewTemplateCell { View = bloque };
		}

		/// <summary>
		/// Places a fixed caption centered horizontally at the top of its AbsoluteLayout; position
		/// is proportional (0.5, 0) and size is automatic.
		/// </summary>
		static Label EtiquetaTitulo(string texto, Color color)
		{
			Label etiqueta = new Label();
			AbsoluteLayout.SetLayoutBounds(etiqueta, new Rectangle(0.5, 0, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
			AbsoluteLayout.SetLayoutFlags(etiqueta, AbsoluteLayoutFlags.PositionProportional);
			etiqueta.FontSize = 8;
			etiqueta.Text = texto;
			etiqueta.TextColor = color;
			return etiqueta;
		}

		/// <summary>
		/// Places a bound value centered at the bottom (0.5, 1) of its AbsoluteLayout; ruta is a
		/// binding path resolved against the cell's binding context.
		/// </summary>
		static Label EtiquetaValor(string ruta, double tamano)
		{
			Label etiqueta = new Label();
			AbsoluteLayout.SetLayoutBounds(etiqueta, new Rectangle(0.5, 1, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
			AbsoluteLayout.SetLayoutFlags(etiqueta, AbsoluteLayoutFlags.PositionProportional);
			etiqueta.FontSize = tamano;
			etiqueta.SetBinding(Label.TextProperty, ruta);
			return etiqueta;
		}
	}
}
