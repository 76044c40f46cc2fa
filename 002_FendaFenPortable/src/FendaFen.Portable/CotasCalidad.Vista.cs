/*
 * Builds this page's whole view in code: a root grid holds a side drawer that opens from the
 * bottom and is 200 units long. The drawer's main content splits 10 to 90 star between a header
 * bar (back button, logo, title, menu image) and a read-only data grid whose columns bind to item
 * property names. The drawer content is a scrollable stack of menu buttons, each wired to a page
 * handler. Styles and fonts come from application-wide resources through Recurso, so those keys
 * must exist before the page is built.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Newtonsoft.Json;
using Telerik.XamarinForms.DataControls;
using Telerik.XamarinForms.DataGrid;
using Telerik.XamarinForms.Input;
using Telerik.XamarinForms.Primitives;
using Telerik.XamarinForms.Primitives.SideDrawer;

namespace FendaFen.Portable
{
    public partial class CotasCalidad : ContentPage
    {
        private RadSideDrawer Drawer;
        private RadButton test_Menu_button;
        private Grid ImageHolder;
        private RadDataGrid gridHistoricoProduccion;
        private RadButton Turnos_Menu_button;
        private RadButton Maquina_Menu_button;
        private RadButton Manuales_Menu_button;
        private RadButton Mantenimientos_Menu_button;
        private RadButton FueraTaller_Menu_button;
        private RadButton Procesos_Menu_button;
        private RadButton Notas_Menu_button;
        private RadButton Maquinas_Menu_button;
        private RadButton LecturaEscritura_Menu_button;
        private RadButton Ajustes_Menu_button;
        private RadButton CerrarSesion_Menu_button;

        private void InitializeComponent()
        {
            var contenido = new Grid { RowSpacing = 0 };
            contenido.RowDefinitions.Add(new RowDefinition { Height = new GridLength(100, GridUnitType.Star) });
            contenido.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(100, GridUnitType.Star) });

            Drawer = new RadSideDrawer
            {
                DrawerLength = 200,
                DrawerLocation = SideDrawerLocation.Bottom
            };

            var principal = new Grid { RowSpacing = 0 };
            principal.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10, GridUnitType.Star) });
            principal.RowDefinitions.Add(new RowDefinition { Height = new GridLength(90, GridUnitType.Star) });

            var barra = new Grid
            {
                RowSpacing = 0,
                StyleClass = new List<string> { "navbar" }
            };

            var cabecera = new StackLayout { Orientation = StackOrientation.Horizontal };

            test_Menu_button = new RadButton
            {
                FontFamily = Recurso<string>("IconsFont"),
                Text = "\uE820",
                IsVisible = true,
                Style = Recurso<Style>("boton-atras_key"),
                WidthRequest = 40,
                Rotation = 180,
                FontSize = 20
            };
            test_Menu_button.Clicked += Back;
            cabecera.Children.Add(test_Menu_button);

            cabecera.Children.Add(new Image
            {
                StyleClass = new List<string> { "logo" },
                Source = "logo.png",
                HeightRequest = 40,
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(20, 0, 0, 0)
            });

            cabecera.Children.Add(new Label
            {
                VerticalTextAlignment = TextAlignment.Center,
                Style = Recurso<Style>("titulo_key"),
                Text = Idiomas.LangFile.Cotas
            });

            var columnaCabecera = new Grid();
            Grid.SetColumn(columnaCabecera, 0);
            columnaCabecera.Children.Add(cabecera);
            barra.Children.Add(columnaCabecera);

            ImageHolder = new Grid
            {
                HeightRequest = 56,
                WidthRequest = 56,
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            Grid.SetColumn(ImageHolder, 1);
            ImageHolder.Children.Add(new Image
            {
                Source = "hamburgerBtn.png",
                Aspect = Aspect.AspectFit,
                HeightRequest = 40
            });
            barra.Children.Add(ImageHolder);

            principal.Children.Add(barra);

            gridHistoricoProduccion = new RadDataGrid
            {
                AutoGenerateColumns = false,
                UserEditMode = DataGridUserEditMode.None,
                SelectionStyle = Recurso<DataGridBorderStyle>("Seleccionado-datagrid"),
                RowBackgroundStyle = Recurso<DataGridBorderStyle>("Linea-datagrid"),
                AlternateRowBackgroundStyle = Recurso<DataGridBorderStyle>("LineaAlt-datagrid")
            };
            Grid.SetRow(gridHistoricoProduccion, 1);

            string formatoFecha = "{0: dd/MM/yyyy - HH:mm:ss}";

            gridHistoricoProduccion.Columns.Add(ConfigurarColumna(new DataGridTextColumn(), "nombre", "Nombre"));
            gridHistoricoProduccion.Columns.Add(ConfigurarColumna(new DataGridTextColumn(), "cantidad", "Cantidad"));
            gridHistoricoProduccion.Columns.Add(ConfigurarColumna(new DataGridTextColumn(), "edicion", "Edicion"));
            gridHistoricoProduccion.Columns.Add(ConfigurarColumna(new DataGridTextColumn(), "lote", "Lote"));

            var fechaIni = ConfigurarColumna(new DataGridTextColumn(), "fechaIni", "FechaIni");
            fechaIni.CellContentFormat = formatoFecha;
            gridHistoricoProduccion.Columns.Add(fechaIni);

            var fechaFin = ConfigurarColumna(new DataGridDateColumn(), "fechaFin", "FechaFin");
            fechaFin.SetValue(DataGridTextColumn.CellContentFormatProperty, formatoFecha);
            gridHistoricoProduccion.Columns.Add(fechaFin);

            gridHistoricoProduccion.Columns.Add(ConfigurarColumna(new DataGridDateColumn(), "textoIncidencia", "TextoIncidencia"));
            gridHistoricoProduccion.Columns.Add(ConfigurarColumna(new DataGridDateColumn(), "observacion", "Observacion"));
            gridHistoricoProduccion.Columns.Add(ConfigurarColumna(new DataGridTextColumn(), "estado", "Estado"));

            principal.Children.Add(gridHistoricoProduccion);

            Drawer.MainContent = principal;

            var menu = new StackLayout { VerticalOptions = LayoutOptions.End };

            Turnos_Menu_button = CrearBotonMenu("boton-menu", Idiomas.LangFile.Turnos, Turnos_clicked);
            menu.Children.Add(Turnos_Menu_button);
            Maquina_Menu_button = CrearBotonMenu("boton-menu", Idiomas.LangFile.Maquina, Maquina_clicked);
            menu.Children.Add(Maquina_Menu_button);
            Manuales_Menu_button = CrearBotonMenu("boton-menu", Idiomas.LangFile.Manuales, Manuales_clicked);
            menu.Children.Add(Manuales_Menu_button);
            Mantenimientos_Menu_button = CrearBotonMenu("boton-menu", Idiomas.LangFile.Mantenimientos, Mantenimiento_clicked);
            menu.Children.Add(Mantenimientos_Menu_button);
            FueraTaller_Menu_button = CrearBotonMenu("boton-menu", Idiomas.LangFile.FueraTaller, FueraTaller_clicked);
            menu.Children.Add(FueraTaller_Menu_button);
            Procesos_Menu_button = CrearBotonMenu("boton-menu", Idiomas.LangFile.Procesos, HProcesos_clicked);
            menu.Children.Add(Procesos_Menu_button);
            Notas_Menu_button = CrearBotonMenu("boton-menu", Idiomas.LangFile.Notas, Notas_clicked);
            menu.Children.Add(Notas_Menu_button);

            var menuInferior = new StackLayout { Margin = new Thickness(0, 10, 0, 0) };

            Maquinas_Menu_button = CrearBotonMenu("boton-maquinas", Idiomas.LangFile.MaquinasConfig, MaquinasActivas_clicked);
            menuInferior.Children.Add(Maquinas_Menu_button);
            LecturaEscritura_Menu_button = CrearBotonMenu("boton-lecturaescritura", Idiomas.LangFile.LecturaEscritura, LecturaEscritura_Clicked);
            menuInferior.Children.Add(LecturaEscritura_Menu_button);
            Ajustes_Menu_button = CrearBotonMenu("boton-ajustes", Idiomas.LangFile.Ajustes, Ajustes_Clicked);
            menuInferior.Children.Add(Ajustes_Menu_button);
            CerrarSesion_Menu_button = CrearBotonMenu("boton-cerrarsesion", Idiomas.LangFile.CerrarSesion, CerrarSesion_Clicked);
            menuInferior.Children.Add(CerrarSesion_Menu_button);

            menu.Children.Add(menuInferior);

            Drawer.DrawerContent = new ScrollView { Content = menu };

            contenido.Children.Add(Drawer);
            Content = contenido;
        }

        private static T Recurso<T>(string clave)
        {
            // A missing key, or an entry whose type is not T, makes this throw, so every style
            // lookup depends on the application's resource dictionary.
            return (T)Application.Current.Resources[clave];
        }

        private static T ConfigurarColumna<T>(T columna, string propiedad, string cabecera) where T : DataGridTypedColumn
        {
            columna.PropertyName = propiedad;
            columna.HeaderText = cabecera;
            columna.HeaderStyle = Recurso<DataGridColumnHeaderStyle>("Cabecera-datagrid");
            columna.CellContentStyle = Recurso<DataGridStyle>("Contenido-datagrid");
            // Stretch makes the columns share the grid's width instead of sizing to their content.
            columna.SizeMode = DataGridColumnSizeMode.Stretch;
            return columna;
        }

        private static RadButton CrearBotonMenu(string claseEstilo, string texto, EventHandler pulsado)
        {
            var boton = new RadButton
            {
                StyleClass = new List<string> { claseEstilo },
                IsVisible = true,
                Style = Recurso<Style>("boton-menu_key"),
                Text = texto,
                VerticalOptions = LayoutOptions.End
            };
            boton.Clicked += pulsado;
            return boton;
        }
    }


}
