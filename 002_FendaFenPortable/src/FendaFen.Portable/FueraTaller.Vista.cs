/*
 * Builds the page in code: a side drawer whose main content holds a top bar and a framed area with
 * a single-selection, read-only data grid, and below it two action buttons and two filter
 * switches, and whose drawer content is a scrollable menu. Small helpers look up application
 * resources by key and build the grid columns, filter blocks and menu buttons, so every styled
 * element depends on those keys existing in the application resources. Click and toggle handlers
 * are attached as each control is created.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Telerik.XamarinForms.DataGrid;
using Telerik.XamarinForms.Input;
using Telerik.XamarinForms.Primitives;
using Telerik.XamarinForms.Primitives.SideDrawer;
using FendaFen.Portable.Clases;

namespace FendaFen.Portable
{
    public partial class FueraTaller : ContentPage
    {
        #region Variables

        /// <summary>
        /// varaible que contendra la lista para el datagrid
        /// </summary>
        List<Fuera> Fueras;

        /// <summary>
        /// Set as the page Content at the end of InitializeComponent; its menu opens from the
        /// bottom edge with a length of 200.
        /// </summary>
        RadSideDrawer Drawer;
        RadButton test_Menu_button;
        Grid ImageHolder;
        /// <summary>
        /// Columns bind by property name strings, so each name passed to CrearColumnaTexto must
        /// match a property of the bound items exactly, because the compiler cannot check them.
        /// </summary>
        RadDataGrid gridFueraTaller;
        RadButton DarSalidaButton;
        RadButton DarEntradaButton;
        Switch ToggleSinSalida;
        Switch ToggleFuera;
        RadButton Turnos_Menu_button;
        RadButton Maquina_Menu_button;
        RadButton Manuales_Menu_button;
        RadButton Alarmas_Menu_button;
        RadButton Mantenimientos_Menu_button;
        RadButton Procesos_Menu_button;
        RadButton Notas_Menu_button;
        RadButton Maquinas_Menu_button;
        RadButton LecturaEscritura_Menu_button;
        RadButton Ajustes_Menu_button;
        RadButton CerrarSesion_Menu_button;

        #endregion

        #region constructor

        #endregion

        #region Diseño

        /// <summary>
        /// Construye la pagina: barra superior, datagrid con las operaciones fuera,
        /// botones de entrada y salida, filtros y el menu lateral
        /// </summary>
        private void InitializeComponent()
        {
            Drawer = new RadSideDrawer
            {
                StyleId = "Drawer",
                DrawerLength = 200d,
                DrawerLocation = SideDrawerLocation.Bottom
            };

            var gridPrincipal = new Grid { RowSpacing = 0 };
            gridPrincipal.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10, GridUnitType.Star) });
            gridPrincipal.RowDefinitions.Add(new RowDefinition { Height = new GridLength(90, GridUnitType.Star) });

            // barra superior
            var barraNavegacion = new Grid { RowSpacing = 0, StyleClass = new List<string> { "navbar" } };

            var gridCabecera = new Grid();
            Grid.SetColumn(gridCabecera, 0);
            var cabecera = new StackLayout { Orientation = StackOrientation.Horizontal };

            test_Menu_button = new RadButton
            {
                StyleId = "test_Menu_button",
                FontFamily = (string)Recurso("IconsFont"),
                Text = "\uE820",
                IsVisible = true,
                Style = (Style)Recurso("boton-atras_key"),
                WidthRequest = 40d,
                Rotation = 180d,
                FontSize = 20d
            };
            test_Menu_button.Clicked += Back;
            cabecera.Children.Add(test_Menu_button);

            var logo = new Image
            {
                StyleClass = new List<string> { "logo" },
                Source = ImageSource.FromFile("logo.png"),
                HeightRequest = 40d,
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(20d, 0d, 0d, 0d)
            };
            cabecera.Children.Add(logo);

            var titulo = new Label
            {
                VerticalTextAlignment = TextAlignment.Center,
                Style = (Style)Recurso("titulo_key"),
                Text = Idiomas.LangFile.FueraTaller
            };
            cabecera.Children.Add(titulo);

            gridCabecera.Children.Add(cabecera);
            barraNavegacion.Children.Add(gridCabecera);

            ImageHolder = new Grid
            {
                StyleId = "ImageHolder",
                HeightRequest = 56d,
                WidthRequest = 56d,
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            Grid.SetColumn(ImageHolder, 1);
            ImageHolder.Children.Add(new Image
            {
                Source = ImageSource.FromFile("hamburgerBtn.png"),
                Aspect = Aspect.AspectFit,
                HeightRequest = 40d
            });
            barraNavegacion.Children.Add(ImageHolder);

            gridPrincipal.Children.Add(barraNavegacion);

            // contenedor principal
            var contenedor = new Frame
            {
                StyleClass = new List<string> { "contenedor" },
                Padding = new Thickness(2d),
                BackgroundColor = Color.Transparent
            };
            Grid.SetRow(contenedor, 1);

            var contenedorFilas = new Grid { RowSpacing = 0 };
            contenedorFilas.RowDefinitions.Add(new RowDefinition { Height = new GridLength(92, GridUnitType.Star) });
            contenedorFilas.RowDefinitions.Add(new RowDefinition { Height = new GridLength(8, GridUnitType.Star) });

            var gridDatos = new Grid { RowSpacing = 0 };
            Grid.SetRow(gridDatos, 0);

            gridFueraTaller = new RadDataGrid
            {
                StyleId = "gridFueraTaller",
                SelectionMode = DataGridSelectionMode.Single,
                UserFilterMode = DataGridUserFilterMode.Disabled,
                AutoGenerateColumns = false,
                UserEditMode = DataGridUserEditMode.None,
                WidthRequest = 700d
            };

            var columnaPlantilla = new DataGridTemplateColumn
            {
                HeaderStyle = (DataGridColumnHeaderStyle)Recurso("Cabecera-datagrid-SinFiltro")
            };
            columnaPlantilla.CellContentTemplate = SeleccionadoTemplate;
            gridFueraTaller.Columns.Add(columnaPlantilla);

            gridFueraTaller.Columns.Add(CrearColumnaTexto("refOF", Idiomas.LangFile.OF));
            gridFueraTaller.Columns.Add(CrearColumnaTexto("cliente", Idiomas.LangFile.Cliente));
            gridFueraTaller.Columns.Add(CrearColumnaTexto("subCliente", Idiomas.LangFile.Subcliente));
            gridFueraTaller.Columns.Add(CrearColumnaTexto("nomrePieza", Idiomas.LangFile.Pieza));
            gridFueraTaller.Columns.Add(CrearColumnaTexto("nombreParte", Idiomas.LangFile.Parte));
            gridFueraTaller.Columns.Add(CrearColumnaTexto("operacion", Idiomas.LangFile.Operacion));
            gridFueraTaller.Columns.Add(CrearColumnaTexto("tiempoEstimado", Idiomas.LangFile.Testimado));
            gridFueraTaller.Columns.Add(CrearColumnaTexto("fechaSalida", Idiomas.LangFile.Salida));

            gridDatos.Children.Add(gridFueraTaller);
            contenedorFilas.Children.Add(gridDatos);

            // fila de botones y filtros
            var gridInferior = new Grid();
            Grid.SetRow(gridInferior, 1);

            var gridBotones = new Grid();
            Grid.SetColumnSpan(gridBotones, 5);

            DarSalidaButton = new RadButton
            {
                StyleId = "DarSalidaButton",
                Text = Idiomas.LangFile.DarSalida,
                BackgroundColor = Color.FromHex("#585892")
            };
            Grid.SetColumn(DarSalidaButton, 1);
            DarSalidaButton.Clicked += DarSalida;
            gridBotones.Children.Add(DarSalidaButton);

            DarEntradaButton = new RadButton
            {
                StyleId = "DarEntradaButton",
                Text = Idiomas.LangFile.DarEntrada,
                BackgroundColor = Color.FromHex("#00C0D5")
            };
            Grid.SetColumn(DarEntradaButton, 2);
            DarEntradaButton.Clicked += DarEntrada;
            gridBotones.Children.Add(DarEntradaButton);

            ToggleSinSalida = new Switch { StyleId = "ToggleSinSalida" };
            var bloqueSinSalida = CrearBloqueFiltro(Idiomas.LangFile.SinSalida, ToggleSinSalida);
            Grid.SetColumn(bloqueSinSalida, 3);
            gridBotones.Children.Add(bloqueSinSalida);

            ToggleFuera = new Switch { StyleId = "ToggleFuera" };
            var bloqueFuera = CrearBloqueFiltro(Idiomas.LangFile.Fuera, ToggleFuera);
            Grid.SetColumn(bloqueFuera, 4);
            gridBotones.Children.Add(bloqueFuera);

            gridInferior.Children.Add(gridBotones);
            contenedorFilas.Children.Add(gridInferior);

            contenedor.Content = contenedorFilas;
            gridPrincipal.Children.Add(contenedor);

            Drawer.MainContent = gridPrincipal;

            // menu lateral
            var menu = new StackLayout { VerticalOptions = LayoutOptions.End };

            Turnos_Menu_button = CrearBotonMenu("Turnos_Menu_button", "boton-menu", Idiomas.LangFile.Turnos, Turnos_clicked);
            menu.Children.Add(Turnos_Menu_button);
            Maquina_Menu_button = CrearBotonMenu("Maquina_Menu_button", "boton-menu", Idiomas.LangFile.Maquina, Maquina_clicked);
            menu.Children.Add(Maquina_Menu_button);
            Manuales_Menu_button = CrearBotonMenu("Manuales_Menu_button", "boton-menu", Idiomas.LangFile.Manuales, Manuales_clicked);
            menu.Children.Add(Manuales_Menu_button);
            Alarmas_Menu_button = CrearBotonMenu("Alarmas_Menu_button", "boton-menu", Idiomas.LangFile.Alarmas, Alarmas_clicked);
            menu.Children.Add(Alarmas_Menu_button);
            Mantenimientos_Menu_button = CrearBotonMenu("Mantenimientos_Menu_button", "boton-menu", Idiomas.LangFile.Mantenimientos, Mantenimiento_clicked);
            menu.Children.Add(Mantenimientos_Menu_button);
            Procesos_Menu_button = CrearBotonMenu("Procesos_Menu_button", "boton-menu", Idiomas.LangFile.Procesos, HProcesos_clicked);
            menu.Children.Add(Procesos_Menu_button);
            Notas_Menu_button = CrearBotonMenu("Notas_Menu_button", "boton-menu", Idiomas.LangFile.Notas, Notas_clicked);
            menu.Children.Add(Notas_Menu_button);

            var menuInferior = new StackLayout { Margin = new Thickness(0d, 10d, 0d, 0d) };
            Maquinas_Menu_button = CrearBotonMenu("Maquinas_Menu_button", "boton-maquinas", Idiomas.LangFile.MaquinasConfig, MaquinasActivas_clicked);
            menuInferior.Children.Add(Maquinas_Menu_button);
            LecturaEscritura_Menu_button = CrearBotonMenu("LecturaEscritura_Menu_button", "boton-lecturaescritura", Idiomas.LangFile.LecturaEscritura, LecturaEscritura_Clicked);
            menuInferior.Children.Add(LecturaEscritura_Menu_button);
            Ajustes_Menu_button = CrearBotonMenu("Ajustes_Menu_button", "boton-ajustes", Idiomas.LangFile.Ajustes, Ajustes_Clicked);
            menuInferior.Children.Add(Ajustes_Menu_button);
            CerrarSesion_Menu_button = CrearBotonMenu("CerrarSesion_Menu_button", "boton-cerrarsesion", Idiomas.LangFile.CerrarSesion, CerrarSesion_Clicked);
            menuInferior.Children.Add(CerrarSesion_Menu_button);
            menu.Children.Add(menuInferior);

            Drawer.DrawerContent = new ScrollView { Content = menu };

            Content = Drawer;
        }

        /// <summary>
        /// Devuelve un recurso de la aplicacion por su clave
        /// </summary>
        private object Recurso(string clave)
        {
            // The ResourceDictionary indexer throws KeyNotFoundException for a missing key, and
            // callers cast the result directly, so a value of the wrong type fails with
            // InvalidCastException.
            return Application.Current.Resources[clave];
        }

        /// <summary>
        /// Crea una columna de texto del datagrid con los estilos de cabecera y contenido
        /// </summary>
        private DataGridTextColumn CrearColumnaTexto(string propiedad, string cabecera)
        {
            return new DataGridTextColumn
            {
                PropertyName = propiedad,
                HeaderText = cabecera,
                HeaderStyle = (DataGridColumnHeaderStyle)Recurso("Cabecera-datagrid"),
                CellContentStyle = (DataGridStyle)Recurso("Contenido-datagrid")
            };
        }

        /// <summary>
        /// Crea el bloque con la etiqueta y el switch de un filtro
        /// </summary>
        private Frame CrearBloqueFiltro(string texto, Switch interruptor)
        {
            var bloque = new Frame
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                StyleClass = new List<string> { "bloque" }
            };
            var fila = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Center
            };
            fila.Children.Add(new Label
            {
                Text = texto,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Start,
                Style = (Style)Recurso("label-toggle_key")
            });
            // Assigning Style here replaces any Style already on the switch passed in.
            interruptor.Style = (Style)Recurso("switch_key");
            interruptor.VerticalOptions = LayoutOptions.Center;
            interruptor.HorizontalOptions = LayoutOptions.Center;
            // Both filter switches raise the same aplicarFiltro handler, so only the sender tells
            // them apart.
            interruptor.Toggled += aplicarFiltro;
            fila.Children.Add(interruptor);
            bloque.Content = fila;
            return bloque;
        }

        /// <summary>
        /// Crea un boton del menu lateral
        /// </summary>
        private RadButton CrearBotonMenu(string nombre, string clase, string texto, EventHandler alPulsar)
        {
            // Every menu button shares the boton-menu_key Style, and the clase argument is the
            // only per-group difference.
            var boton = new RadButton
            {
                StyleId = nombre,
                StyleClass = new List<string> { clase },
                IsVisible = true,
                Style = (Style)Recurso("boton-menu_key"),
                Text = texto,
                VerticalOptions = LayoutOptions.End
            };
            // Each call makes a new button with its own subscription, so calling this again for
            // the same entry adds a second button rather than reusing one.
            boton.Clicked += alPulsar;
            return boton;
        }

        #endregion

        #region Botones

        #endregion

        #region Menú

        #endregion

    }
}
