/*
 * Builds, in code, the view for one row of the machine-parameter list, for use as a list item
 * template. Each row shows a date picker, the parameter name, an entry for its new value and a
 * validate button, all bound to properties of the row's item. The button's command is taken from
 * the binding context of listaParametros, not from the row. BuscarRecurso supplies the named
 * styles, looking in the page's resources first and then in the application's.
 */
using FendaFen.Portable.Auxiliares;
using FendaFen.Portable.Idiomas;
using Telerik.XamarinForms.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace FendaFen.Portable
{
	public partial class MaquinasMecanizado : ContentPage
	{
		/// <summary>
		/// Page resources are searched before application resources, so a page entry overrides an
		/// application entry with the same key. When neither has the key this returns null; callers
		/// cast with "as Style", so the style stays unset.
		/// </summary>
		private object BuscarRecurso(string clave)
		{
			if (Resources != null && Resources.TryGetValue(clave, out var valor))
				return valor;
			if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(clave, out valor))
				return valor;
			return null;
		}

		private View CrearFilaParametro()
		{
			var contenedor = new Grid
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand
			};
			// Row 0 takes all remaining height for the content. Row 1 is a fixed one-unit strip
			// that holds the separator line.
			contenedor.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
			contenedor.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });

			var fila = new Grid
			{
				Margin = new Thickness(30),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand
			};
			Grid.SetRow(fila, 0);
			// The five columns split the width 1:2:1:2:1 after the 30-unit margin on each side.
			// For a 760-wide row, 700 remains, giving 100, 200, 100, 200 and 100.
			fila.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			fila.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
			fila.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			fila.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
			fila.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

			var etiquetaFecha = new Label
			{
				FontSize = 15,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				HorizontalTextAlignment = TextAlignment.Start,
				Text = LangFile.Fecha,
				TextColor = Color.White,
				VerticalOptions = LayoutOptions.FillAndExpand,
				VerticalTextAlignment = TextAlignment.Center
			};
			Grid.SetColumn(etiquetaFecha, 0);
			fila.Children.Add(etiquetaFecha);

			var selectorFecha = new RadDateTimePicker
			{
				HorizontalOptions = LayoutOptions.StartAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand
			};
			Grid.SetColumn(selectorFecha, 1);
			selectorFecha.SetValue(PickerContentView.BorderColorProperty, Color.FromRgb(15, 18, 26));
			// Date, placeholder and maximum all follow the item's fecha, and the minimum follows
			// fechaMinimo, so both ends of the selectable range come from the row item.
			selectorFecha.SetBinding(RadDateTimePicker.DateProperty, new Binding("fecha"));
			selectorFecha.DisplayLabelStyle = BuscarRecurso("labelDatePicker") as Style;
			selectorFecha.SetBinding(RadDateTimePicker.MaximumDateProperty, new Binding("fecha"));
			selectorFecha.SetBinding(RadDateTimePicker.MinimumDateProperty, new Binding("fechaMinimo"));
			selectorFecha.SetBinding(RadPickerBase.PlaceholderProperty, new Binding("fecha"));
			selectorFecha.PlaceholderLabelStyle = BuscarRecurso("labelDatePicker") as Style;
			// "g" is the .NET general short date/time pattern, so the spinners offer both date and
			// time parts.
			selectorFecha.SetValue(RadMultiSpinnerPickerBase.SpinnerFormatProperty, "g");
			selectorFecha.SelectorSettings = new PickerPopupSelectorSettings
			{
				AcceptButtonStyle = BuscarRecurso("combo-aceptar_key") as Style,
				CancelButtonStyle = BuscarRecurso("combo-cancelar_key") as Style
			};
			fila.Children.Add(selectorFecha);

			var etiquetaNombre = new Label
			{
				FontSize = 15,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				HorizontalTextAlignment = TextAlignment.Start,
				TextColor = Color.White,
				VerticalOptions = LayoutOptions.FillAndExpand,
				VerticalTextAlignment = TextAlignment.Center
			};
			Grid.SetColumn(etiquetaNombre, 2);
			etiquetaNombre.SetBinding(Label.TextProperty, new Binding("nombre"));
			fila.Children.Add(etiquetaNombre);

			var entradaValor = new Entry
			{
				FontSize = 15,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				HorizontalTextAlignment = TextAlignment.Start,
				PlaceholderColor = Color.FromRgb(128, 132, 139),
				TextColor = Color.FromRgb(128, 132, 139),
				VerticalOptions = LayoutOptions.FillAndExpand,
				VerticalTextAlignment = TextAlignment.Center
			};
			Grid.SetColumn(entradaValor, 3);
			// The placeholder shows the old value while the bound text holds the new one, so an
			// empty entry still shows what was stored before.
			entradaValor.SetBinding(Entry.PlaceholderProperty, new Binding("valorAntiguo"));
			entradaValor.SetBinding(Entry.ReturnCommandParameterProperty, new Binding("."));
			entradaValor.SetBinding(Entry.TextProperty, new Binding("valor"));
			// Every text change, including one made through the binding, calls activarGuardar.
			entradaValor.TextChanged += activarGuardar;
			fila.Children.Add(entradaValor);

			var botonValidar = new RadButton
			{
				BackgroundColor = Color.FromRgb(54, 168, 132),
				BorderThickness = new Thickness(0),
				FontSize = 15,
				HeightRequest = 20,
				Text = LangFile.Validar,
				TextColor = Color.White
			};
			Grid.SetColumn(botonValidar, 4);
			// A row's binding context is its item, so the command is reached through
			// listaParametros's BindingContext. The parameter "." passes the row item itself to
			// that command.
			botonValidar.SetBinding(Button.CommandProperty, new Binding("BindingContext.CommandValidarPolimero", source: listaParametros));
			botonValidar.SetBinding(Button.CommandParameterProperty, new Binding("."));
			botonValidar.SetBinding(VisualElement.IsEnabledProperty, new Binding("guardarActivado"));

			// When guardarActivado matches "false", the button is dimmed to 0.6, relabelled with
			// LangFile.Validado and disabled. Otherwise the bound IsEnabled and the Validar text
			// apply.
			var disparadorValidado = new DataTrigger(typeof(RadButton))
			{
				Binding = new Binding("guardarActivado"),
				Value = "false"
			};
			disparadorValidado.Setters.Add(new Setter { Property = VisualElement.OpacityProperty, Value = 0.6 });
			disparadorValidado.Setters.Add(new Setter { Property = Button.TextProperty, Value = LangFile.Validado });
			disparadorValidado.Setters.Add(new Setter { Property = VisualElement.IsEnabledProperty, Value = false });
			botonValidar.Triggers.Add(disparadorValidado);
			fila.Children.Add(botonValidar);

			contenedor.Children.Add(fila);

			// VerticalOptions End keeps the line at the bottom of its one-unit row under the
			// content grid.
			var separador = new BoxView
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.End,
				Color = Color.FromRgb(59, 67, 70)
			};
			Grid.SetRow(separador, 1);
			contenedor.Children.Add(separador);

			return contenedor;
		}
	}
}
