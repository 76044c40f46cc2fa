/*
 * Builds the list row template in code: a two-column grid with tappable edit and delete icons.
 * LoadDataTemplate first finds the element named "main" through BuscarReferencia and passes it to
 * CrearMarco. Each frame's tap command and its lock trigger then bind to main's BindingContext,
 * while the command parameter stays bound to the row's own item. CrearIcono gives both icons the
 * same font and layout, and data triggers on the row's estado adjust each icon.
 */
using FendaFen.Portable.Idiomas;
using ZXing.Net.Mobile.Forms;
using Xamarin.Essentials;
using Plugin.Media.Abstractions;
using Xamarin.Forms;
using FendaFen.Portable.Auxiliares;
using System.Runtime.CompilerServices;
using System.IO.Compression;

namespace FendaFen.Portable
{
	public partial class Paletizado : ContentPage
	{
		//plantilla de cada fila con los botones de editar y eliminar
		private sealed partial class PlantillaAccion
		{
			internal object LoadDataTemplate()
			{
				// Found once and shared by both frames, so both commands and both lock triggers
				// read the same context.
				object main = BuscarReferencia("main");

				Grid cuadricula = new Grid {
					Margin = new Thickness(15),
					ColumnSpacing = 15
				};

				//boton editar
				Frame marcoEditar = CrearMarco(0, main, "BindingContext.CEditar");
				Label iconoEditar = CrearIcono("\uE97E");
				// While estado is "5" the edit icon shows a different glyph; otherwise it keeps
				// the one set above.
				iconoEditar.Triggers.Add(new DataTrigger(typeof(Label)) {
					Binding = new Binding("estado"),
					Value = "5",
					Setters = {
						new Setter { Property = Label.TextProperty, Value = "\uE995" }
					}
				});
				marcoEditar.Content = iconoEditar;
				cuadricula.Children.Add(marcoEditar);

				//boton eliminar
				Frame marcoEliminar = CrearMarco(1, main, "BindingContext.CEliminar");
				Label iconoEliminar = CrearIcono("\uE91C");
				// On the same estado condition, the delete icon is disabled and dimmed rather than
				// given a new glyph.
				iconoEliminar.Triggers.Add(new DataTrigger(typeof(Label)) {
					Binding = new Binding("estado"),
					Value = "5",
					Setters = {
						new Setter { Property = VisualElement.IsEnabledProperty, Value = false },
						new Setter { Property = VisualElement.OpacityProperty, Value = 0.6 }
					}
				});
				marcoEliminar.Content = iconoEliminar;
				cuadricula.Children.Add(marcoEliminar);

				return cuadricula;
			}

			private static Frame CrearMarco(int columna, object main, string rutaComando)
			{
				Frame marco = new Frame {
					BackgroundColor = Color.FromHex("#99313139"),
					Padding = new Thickness(0),
					CornerRadius = 5
				};
				Grid.SetColumn(marco, columna);

				TapGestureRecognizer pulsacion = new TapGestureRecognizer {
					NumberOfTapsRequired = 1
				};
				// The command comes from main's BindingContext, but the parameter "." is the row's
				// data item, so the command receives the tapped row.
				pulsacion.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(rutaComando, source: main));
				pulsacion.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
				marco.GestureRecognizers.Add(pulsacion);

				//bloqueado cuando la maquina trabaja en automatico
				marco.Triggers.Add(new DataTrigger(typeof(Frame)) {
					Binding = new Binding("BindingContext.MaquinaAutomatica", source: main),
					Value = "True",
					Setters = {
						new Setter { Property = VisualElement.IsEnabledProperty, Value = false },
						new Setter { Property = VisualElement.OpacityProperty, Value = 0.6 }
					}
				});

				return marco;
			}

			private static Label CrearIcono(string texto)
			{
				return new Label {
					FontFamily = "FontIcono",
					HorizontalOptions = LayoutOptions.CenterAndExpand,
					Text = texto,
					FontSize = 30,
					VerticalOptions = LayoutOptions.CenterAndExpand,
					VerticalTextAlignment = TextAlignment.Center
				};
			}

			/// <summary>
			/// Checks parentValues in order and returns the first match found in any parent's name
			/// scope. Entries that are not a BindableObject, or that have no name scope, are
			/// skipped. Returns null when parentValues is null or no scope contains the name.
			/// </summary>
			private object BuscarReferencia(string nombre)
			{
				if (parentValues == null)
					return null;

				foreach (object padre in parentValues) {
					BindableObject elemento = padre as BindableObject;
					if (elemento == null)
						continue;

					Xamarin.Forms.Internals.INameScope ambito = Xamarin.Forms.Internals.NameScope.GetNameScope(elemento);
					object encontrado = ambito?.FindByName(nombre);
					if (encontrado != null)
						return encontrado;
				}
				return null;
			}
		}
	}
}
