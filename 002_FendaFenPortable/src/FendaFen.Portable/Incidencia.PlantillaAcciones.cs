/*
 * Builds in code the row template for an incident page's actions list: a rounded border around a
 * five-column grid, with three bound entry fields and a delete button. CrearPlantillaAccion calls
 * CrearCampo once per field. CrearCampo styles each field through BuscarRecurso, which looks in
 * the page's resources before the application's. Every control binds against the row's data item,
 * and the delete button carries that item in its CommandParameter.
 */
namespace FendaFen.Portable
{
    using System.Collections.Generic;
    using Telerik.XamarinForms.DataControls.ListView;
    using Telerik.XamarinForms.Input;
    using Telerik.XamarinForms.Primitives;

    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

	public partial class Incidencia : ContentPage
	{
		// Row of the actions list: action, operator, date and a delete button.
		internal object CrearPlantillaAccion()
		{
			var borde = new RadBorder
			{
				BorderColor = Color.FromHex("#061229"),
				BackgroundColor = Color.FromHex("#232C3D"),
				Margin = new Thickness(5, 5, 5, 0),
				BorderThickness = new Thickness(0),
				CornerRadius = new Thickness(10)
			};

			var grid = new Grid();
			grid.StyleClass = new List<string> { "valores-listado-cont" };
			// The star weights 3, 27, 27, 27 and 13 add up to 97. Column 0 stays empty as a margin
			// of about 3%, and the button column gets about 13%.
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(27, GridUnitType.Star) });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(27, GridUnitType.Star) });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(27, GridUnitType.Star) });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(13, GridUnitType.Star) });

			grid.Children.Add(CrearCampo("accion", 1, true));
			grid.Children.Add(CrearCampo("operario", 2, false));
			// Only the action field stays editable. The operator and date entries are disabled.
			grid.Children.Add(CrearCampo("fechaStr", 3, false));

			var gridBoton = new Grid();
			Grid.SetColumn(gridBoton, 4);

			var botonEliminar = new Button
			{
				HeightRequest = 20,
				BackgroundColor = Color.FromHex("#F35049")
			};
			botonEliminar.Clicked += EliminarAccion_Clicked;
			// Binding to "." sets CommandParameter to the whole data item of the row, not to one
			// of its properties.
			botonEliminar.SetBinding(Button.CommandParameterProperty, new Binding("."));
			botonEliminar.ImageSource = ImageSource.FromFile("x_blanca.png");
			gridBoton.Children.Add(botonEliminar);

			grid.Children.Add(gridBoton);

			borde.Content = grid;

			var celda = new ListViewTemplateCell();
			celda.View = borde;
			return celda;
		}

		private Frame CrearCampo(string ruta, int columna, bool habilitado)
		{
			var marco = new Frame();
			marco.StyleClass = new List<string> { "entry-cont" };
			marco.Style = (Style)BuscarRecurso("entry-cont_key");
			Grid.SetColumn(marco, columna);

			var entrada = new RadEntry
			{
				FontSize = 14,
				TextColor = Color.White,
				BackgroundColor = Color.Transparent
			};
			entrada.SetBinding(RadEntry.TextProperty, new Binding(ruta));
			entrada.BorderStyle = (BorderStyle)BuscarRecurso("border-entry_key");
			if (!habilitado)
			{
				entrada.IsEnabled = false;
			}

			marco.Content = entrada;
			return marco;
		}

		private object BuscarRecurso(string clave)
		{
			object valor;
			// Page resources take precedence over application-wide ones. Null comes back when
			// neither dictionary holds the key, and callers cast that result directly.
			if (Resources != null && Resources.TryGetValue(clave, out valor))
			{
				return valor;
			}
			if (Application.Current != null && Application.Current.Resources != null
				&& Application.Current.Resources.TryGetValue(clave, out valor))
			{
				return valor;
			}
			return null;
		}
	}
}
