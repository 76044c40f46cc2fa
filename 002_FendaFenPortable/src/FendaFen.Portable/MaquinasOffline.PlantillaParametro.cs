/*
 * Builds one row of the machine's parameter list as a two-row grid: a five-column content row and
 * a one-unit separator line. The columns hold a date label, a date picker, the parameter name, a
 * numeric value entry and a validate button. Typing in the entry calls the page's activarGuardar.
 * The button runs the command of the list's BindingContext, not the row's, with the row item as
 * its parameter. Styles come from BuscarEstilo, which reads the page's resources before the
 * application's. root must be assigned before LoadDataTemplate runs.
 */
using Telerik.XamarinForms.Input;
using Xamarin.Forms;

namespace FendaFen.Portable
{
	public partial class MaquinasOffline : ContentPage
	{
		private sealed partial class PlantillaParametro
		{
			/// <summary>
			/// Called once per row that is shown. Each call builds a new, independent set of
			/// controls.
			/// </summary>
			internal object LoadDataTemplate()
			{
				var fechaLabel = new Label
				{
					Text = Idiomas.LangFile.Fecha,
					TextColor = Color.White,
					FontSize = 15,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					HorizontalTextAlignment = TextAlignment.Start,
					VerticalOptions = LayoutOptions.FillAndExpand,
					VerticalTextAlignment = TextAlignment.Center
				};
				Grid.SetColumn(fechaLabel, 0);

				var fechaPicker = new RadDateTimePicker
				{
					BorderColor = Color.FromRgb(15, 18, 26),
					DisplayLabelStyle = BuscarEstilo("labelDatePicker"),
					HorizontalOptions = LayoutOptions.StartAndExpand,
					PlaceholderLabelStyle = BuscarEstilo("labelDatePicker"),
					SpinnerFormat = "g",
					VerticalOptions = LayoutOptions.FillAndExpand,
					SelectorSettings = new PickerPopupSelectorSettings
					{
						AcceptButtonStyle = BuscarEstilo("combo-aceptar_key"),
						CancelButtonStyle = BuscarEstilo("combo-cancelar_key")
					}
				};
				// The row's fecha is bound to the picker's placeholder text only; the picker's
				// selected value has no binding.
				fechaPicker.SetBinding(RadPickerBase.PlaceholderProperty, "fecha");
				Grid.SetColumn(fechaPicker, 1);

				var nombreLabel = new Label
				{
					TextColor = Color.White,
					FontSize = 15,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					HorizontalTextAlignment = TextAlignment.Start,
					VerticalOptions = LayoutOptions.FillAndExpand,
					VerticalTextAlignment = TextAlignment.Center
				};
				nombreLabel.SetBinding(Label.TextProperty, "nombre");
				Grid.SetColumn(nombreLabel, 2);

				var valorEntry = new Entry
				{
					TextColor = Color.FromRgb(128, 132, 139),
					FontSize = 15,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					HorizontalTextAlignment = TextAlignment.Start,
					VerticalOptions = LayoutOptions.FillAndExpand,
					VerticalTextAlignment = TextAlignment.Center,
					Keyboard = Keyboard.Numeric
				};
				valorEntry.SetBinding(Entry.ReturnCommandParameterProperty, ".");
				valorEntry.SetBinding(Entry.TextProperty, "valor");
				// Fires on every edit of the text, and also when the binding fills in a non-empty
				// valor.
				valorEntry.TextChanged += root.activarGuardar;
				Grid.SetColumn(valorEntry, 3);

				var guardarButton = new RadButton
				{
					BackgroundColor = Color.FromRgb(54, 168, 132),
					BorderThickness = new Thickness(0),
					Text = Idiomas.LangFile.Validar,
					TextColor = Color.White,
					FontSize = 15,
					HeightRequest = 20
				};
				// The source is the element named listaParametros on root, so the command is read
				// from that list's BindingContext. The row item is sent separately as
				// CommandParameter.
				guardarButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.CommandValidarPolimero", source: root.FindByName<object>("listaParametros")));
				guardarButton.SetBinding(Button.CommandParameterProperty, ".");
				guardarButton.SetBinding(VisualElement.IsEnabledProperty, "guardarActivado");

				// While this trigger's condition on guardarActivado holds, the button is dimmed to
				// 0.6 opacity, relabelled Validado and disabled, on top of the IsEnabled binding.
				var guardadoTrigger = new DataTrigger(typeof(RadButton))
				{
					Binding = new Binding("guardarActivado"),
					Value = "false"
				};
				guardadoTrigger.Setters.Add(new Setter { Property = VisualElement.OpacityProperty, Value = 0.6 });
				guardadoTrigger.Setters.Add(new Setter { Property = Button.TextProperty, Value = Idiomas.LangFile.Validado });
				guardadoTrigger.Setters.Add(new Setter { Property = VisualElement.IsEnabledProperty, Value = false });
				guardarButton.Triggers.Add(guardadoTrigger);
				Grid.SetColumn(guardarButton, 4);

				// The star widths 1:2:1:2:1 split the width into 7 parts. For example, a 700-unit
				// row less the 30 margin on each side leaves 640: about 91 each for the two labels
				// and the button, and about 183 each for the picker and the entry, before column
				// spacing.
				var contenido = new Grid
				{
					Margin = new Thickness(30),
					HorizontalOptions = LayoutOptions.FillAndExpand,
					VerticalOptions = LayoutOptions.FillAndExpand,
					ColumnDefinitions =
					{
						new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
						new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) },
						new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
						new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) },
						new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
					}
				};
				contenido.Children.Add(fechaLabel);
				contenido.Children.Add(fechaPicker);
				contenido.Children.Add(nombreLabel);
				contenido.Children.Add(valorEntry);
				contenido.Children.Add(guardarButton);
				Grid.SetRow(contenido, 0);

				var separador = new BoxView
				{
					HorizontalOptions = LayoutOptions.FillAndExpand,
					VerticalOptions = LayoutOptions.End,
					Color = Color.FromRgb(59, 67, 70)
				};
				Grid.SetRow(separador, 1);

				// The first row takes all the height left over. The second row is exactly 1 unit
				// tall, so the separator draws as a thin line under the content.
				var __root = new Grid
				{
					HorizontalOptions = LayoutOptions.FillAndExpand,
					VerticalOptions = LayoutOptions.FillAndExpand,
					RowDefinitions =
					{
						new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
						new RowDefinition { Height = new GridLength(1) }
					}
				};
				__root.Children.Add(contenido);
				__root.Children.Add(separador);
				return __root;
			}

			/// <summary>
			/// Returns null when the key is absent from both dictionaries, or when the value found
			/// is not a Style. The control then keeps its default look. A hit in the page's
			/// resources wins over the application's.
			/// </summary>
			private Style BuscarEstilo(string clave)
			{
				object valor;
				if (root.Resources != null && root.Resources.TryGetValue(clave, out valor))
					return valor as Style;
				if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(clave, out valor))
					return valor as Style;
				return null;
			}
		}
	}
}
