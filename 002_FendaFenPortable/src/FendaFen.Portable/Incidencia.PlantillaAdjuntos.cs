/*
 * Builds the row template for the page's list of attachments as a card holding an editable name, a
 * read-only file field and a red delete button. The template's factory runs once for each cell it
 * creates, so every row gets its own controls, bound to that row's data item. Styles come from
 * BuscarRecurso by key, and clicks go to EliminarAdjunto_Clicked.
 */
using FendaFen.Portable.Idiomas;
using Plugin.LocalNotifications;
using System.Collections.Generic;
using Telerik.XamarinForms.DataControls.ListView;
using Telerik.XamarinForms.Input;
using Telerik.XamarinForms.Primitives;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FendaFen.Portable 
{
    public partial class Incidencia : ContentPage
	{
       

        public Incidencia()
		{
			// Loads the XAML part of the page, so elements named in XAML exist only after this
			// call.
			InitializeComponent ();
		}

        private DataTemplate CrearPlantillaAdjunto()
        {
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    StyleClass = new List<string> { "valores-listado-cont" }
                };
                // The star weights 3:42:42:13 add up to 100, so each works as a percentage of the
                // row width; at 400 px the columns are 12, 168, 168 and 52 px. Column 0 gets no
                // child and is only a left gap.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(42, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(42, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(13, GridUnitType.Star) });

                var entradaNombre = new RadEntry
                {
                    FontSize = 14,
                    TextColor = Color.White,
                    BackgroundColor = Color.Transparent,
                    BorderStyle = BuscarRecurso("border-entry_key") as BorderStyle
                };
                entradaNombre.SetBinding(RadEntry.TextProperty, new Binding("nombre"));

                var marcoNombre = new Frame
                {
                    StyleClass = new List<string> { "entry-cont" },
                    Style = BuscarRecurso("entry-cont_key") as Style,
                    Content = entradaNombre
                };
                Grid.SetColumn(marcoNombre, 1);
                grid.Children.Add(marcoNombre);

                var entradaFichero = new RadEntry
                {
                    FontSize = 14,
                    TextColor = Color.White,
                    BackgroundColor = Color.Transparent,
                    BorderStyle = BuscarRecurso("border-entry_key") as BorderStyle,
                    IsEnabled = false
                };
                entradaFichero.SetBinding(RadEntry.TextProperty, new Binding("fichero"));

                var marcoFichero = new Frame
                {
                    StyleClass = new List<string> { "entry-cont" },
                    Style = BuscarRecurso("entry-cont_key") as Style,
                    Content = entradaFichero
                };
                Grid.SetColumn(marcoFichero, 2);
                grid.Children.Add(marcoFichero);

                var botonEliminar = new Button
                {
                    HeightRequest = 20,
                    BackgroundColor = Color.FromHex("#F35049"),
                    ImageSource = "x_blanca.png"
                };
                botonEliminar.Clicked += EliminarAdjunto_Clicked;
                // Binding to "." passes the row's whole data item as the CommandParameter, so the
                // shared click handler knows which row was tapped.
                botonEliminar.SetBinding(Button.CommandParameterProperty, new Binding("."));

                var gridBoton = new Grid();
                Grid.SetColumn(gridBoton, 3);
                gridBoton.Children.Add(botonEliminar);
                grid.Children.Add(gridBoton);

                var borde = new RadBorder
                {
                    BorderColor = Color.FromHex("#061229"),
                    BackgroundColor = Color.FromHex("#232C3D"),
                    Margin = new Thickness(5, 5, 5, 0),
                    BorderThickness = new Thickness(0),
                    CornerRadius = new Thickness(10),
                    Content = grid
                };

                // The border wraps the grid so the card has rounded corners and a gap between
                // rows.
                return new ListViewTemplateCell { View = borde };
            });
        }

	}
}
