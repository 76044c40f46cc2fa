/*
 * Builds in code a page that, for the operator passed in, changes the stored position of a tool.
 * The page has a navigation bar, a tab view, a modal popup with a warehouse grid and a position
 * grid, and a modal loading spinner. A grid selection or an accept button reads the selected
 * PosicionCodigoModal row and passes its codigo, with the codigo of modeloHerramienta, to Logica
 * to change the position. It then reloads the header through CargarCabecera. The accept handlers
 * show the loading popup during the update, close the popups on their handled exits, and report an
 * empty selection or an exception through a PopUpStackLayoutCallback.
 */
using FendaFen.Portable.Idiomas;
using FendaFen.Portable;
using System;
using System.Collections.Generic;
using System.Linq;
using Telerik.XamarinForms.DataGrid;
using Telerik.XamarinForms.Input;
using Telerik.XamarinForms.Primitives;
using Xamarin.Forms;
using Xamarin.Forms.StyleSheets;
using Xamarin.Forms.Xaml;
using ZXing.Mobile;
using FendaFen.Portable.Modelos;
using FendaFen.Portable.Servicios;
using FendaFen.Portable.Componentes;
using ZXing;
using Telerik.XamarinForms.PdfViewer;
using System.Net.Http;
using FendaFen.Portable.Conexiones;

namespace FendaFen.Portable
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Roturadeherramienta : ContentPage
    {
        Operario operario;
        private PopUpStackLayoutCallback callback;

        /// <summary>
        /// The tool whose position the handlers change. It starts as null, so it has to be assigned
        /// before any handler reads its codigo.
        /// </summary>
        Herramienta modeloHerramienta;

        ControlTemplate EstilosTabs;
        RadButton test_Menu_button;
        Label lbl_tituloVentana;
        StackLayout Operario;
        Label NombreOperario;
        RadTabView tabView;
        RadPopup PopUpSeleccionarAlmacen;
        Grid bloqueAlmacenElegir;
        RadDataGrid gridAlmacenes;
        RadButton Btn_Aceptar_Modal;
        RadButton Btn_Cancelar_Modal;
        Grid bloqueAlmacenPosiciones;
        Label AlmacenLabel;
        RadDataGrid gridPosiciones;
        RadButton Btn_Aceptar_Modal2;
        RadButton Btn_Cancelar_Modal2;
        StackLayout PopUpCargaStack;
        RadPopup PopUpCarga;

        public Roturadeherramienta(Operario operario)
        {
            // Must run first, since it creates NombreOperario and tabView; the lines below would
            // dereference null without it.
            InitializeComponent();
            this.operario = operario;
            modeloHerramienta = null;
            // The operator's nombreUsuario is read at once, so operario cannot be null.
            NombreOperario.Text = operario.nombreUsuario;

            tabView.SelectedIndex = 0;
        }

        #region EVENTOS

        /// <summary>
        /// Pops this page off the navigation stack; wired to the rotated back button in the top
        /// bar.
        /// </summary>
        private async void Back(object sender, EventArgs e)
        {
                await Navigation.PopAsync();
        }


        void OnClickSeleccionarRowModal(object o, EventArgs e)
        {
            // This handler is wired to gridPosiciones.SelectionChanged and reads the row selected
            // in gridAlmacenes. The label is rebuilt from the localized prefix each time so text
            // does not accumulate, giving for example "Posicion: " + str_almacen + " - " +
            // str_ubicacion.
            AlmacenLabel.Text = Idiomas.LangFile.Posicion + ": ";
            object puntero = gridAlmacenes.SelectedItem;
            // With no selected row, the label keeps only the prefix set above.
            if (puntero == null)
                return;
            PosicionCodigoModal modelo = (PosicionCodigoModal)puntero;
            AlmacenLabel.Text += modelo.str_almacen + " - " + modelo.str_ubicacion;
        }

        private void OnClickSeleccionarRowModalAlmacen(object o, EventArgs e)
        {
            // This handler is wired to gridAlmacenes.SelectionChanged and reads the gridPosiciones
            // row. It updates the position directly, without the loading popup or the try/catch of
            // the accept buttons, so an exception from Logica leaves this event handler uncaught.
            object puntero = gridPosiciones.SelectedItem;
            if (puntero == null)
                return;
            PosicionCodigoModal modelo = (PosicionCodigoModal)puntero;

            //Informar el tabView con la posicion seleccioanda
            if (modelo.tipo == "HERRAMIENTA")
            {
                // Rows of type HERRAMIENTA use the string call. Any other tipo goes to the Puente
                // variant, which takes codigo as an int, so int.Parse throws FormatException when
                // codigo's text is not an integer.
                Logica.ModificarPosicionHerramienta(modelo.codigo, modeloHerramienta.codigo.ToString());
            }
            else
            {
                Logica.ModificarPosicionHerramientaPuente(modelo.codigo, int.Parse(modeloHerramienta.codigo.ToString()));
            }

            AlmacenLabel.Text = Idiomas.LangFile.Posicion + ": ";

            // Reloads the header for the same tool so the new position is shown.
            CargarCabecera(modeloHerramienta.codigo.ToString());
        }

        /// <summary>
        /// Boton aceptar del modal almacenes
        /// </summary>
        private void Btn_Aceptar_Modal_Clicked(object sender, EventArgs e)
        {
            // Toggles instead of setting, so the result depends on the current state; each handled
            // path below sets it to false in the end.
            PopUpSeleccionarAlmacen.IsOpen = !PopUpSeleccionarAlmacen.IsOpen;
            // The loading popup is hosted by PopUpCargaStack, so the stack is made visible along
            // with opening it.
            PopUpCarga.IsOpen = true;
            PopUpCargaStack.IsVisible = true;

            AlmacenLabel.Text = Idiomas.LangFile.Posicion + ": ";

            object puntero = gridAlmacenes.SelectedItem;
            // When no row is chosen, the handler reports the localized error and closes the popups
            // the same way the success path does.
            if (puntero == null)
            {
                callback = new PopUpStackLayoutCallback(LayoutBase, Header, Herramienta, Idiomas.LangFile.errorPulsarFilaIncorporarAlmacen);
                callback.IniciarCallback();

                PopUpSeleccionarAlmacen.IsOpen = false;
                PopUpCarga.IsOpen = false;
                PopUpCargaStack.IsVisible = false;
                return;
            }

            //obtener de la funcion debajo este bloque el codigo de la posicion, y seleccionar ford   el base de datos la herramienta y modificar su posicion
            PosicionCodigoModal modelo = (PosicionCodigoModal)puntero;

            // Only the update is guarded, and ex.ToString() puts the exception type and stack
            // trace into the shown message. CargarCabecera below is outside the try, so an
            // exception from it is not caught here.
            try
            {
                Logica.ModificarPosicionHerramienta(modelo.codigo, modeloHerramienta.codigo.ToString());
            }
            catch (Exception ex)
            {
                callback = new PopUpStackLayoutCallback(LayoutBase, Header, Herramienta, ex.ToString());
                callback.IniciarCallback();

                PopUpSeleccionarAlmacen.IsOpen = false;
                PopUpCarga.IsOpen = false;
                PopUpCargaStack.IsVisible = false;
                return;
            }

            CargarCabecera(modeloHerramienta.codigo.ToString());

            PopUpSeleccionarAlmacen.IsOpen = false;
            PopUpCarga.IsOpen = false;
            PopUpCargaStack.IsVisible = false;

        }

        /// <summary>
        /// Boton aceptar del modal posicionesr
        /// </summary>
        private void Btn_Aceptar_Modal_Clicked2(object sender, EventArgs e)
        {
            // Follows the same steps as Btn_Aceptar_Modal_Clicked, but takes the row from
            // gridPosiciones and always uses the string call, whatever the row's tipo.
            PopUpSeleccionarAlmacen.IsOpen = !PopUpSeleccionarAlmacen.IsOpen;

            PopUpCarga.IsOpen = true;
            PopUpCargaStack.IsVisible = true;

            AlmacenLabel.Text = Idiomas.LangFile.Posicion + ": ";

            object puntero = gridPosiciones.SelectedItem;
            if (puntero == null)
            {
                callback = new PopUpStackLayoutCallback(LayoutBase, Header, Herramienta, Idiomas.LangFile.errorPulsarFilaIncorporarAlmacen);
                callback.IniciarCallback();

                PopUpSeleccionarAlmacen.IsOpen = false;
                PopUpCarga.IsOpen = false;
                PopUpCargaStack.IsVisible = false;
                return;
            }

            //obtener de la funcion debajo este bloque el codigo de la posicion, y seleccionar ford   el base de datos la herramienta y modificar su posicion
            PosicionCodigoModal modelo = (PosicionCodigoModal)puntero;

            try
            {
                Logica.ModificarPosicionHerramienta(((PosicionCodigoModal)modelo).codigo, modeloHerramienta.codigo.ToString());

            }
            catch (Exception ex)
            {
                callback = new PopUpStackLayoutCallback(LayoutBase, Header, Herramienta, ex.ToString());
                callback.IniciarCallback();

                PopUpSeleccionarAlmacen.IsOpen = false;
                PopUpCarga.IsOpen = false;
                PopUpCargaStack.IsVisible = false;
                return;
            }

            CargarCabecera(modeloHerramienta.codigo.ToString());

            PopUpSeleccionarAlmacen.IsOpen = false;

            PopUpCarga.IsOpen = false;
            PopUpCargaStack.IsVisible = false;
        }

        /// <summary>
        /// Boton cancelar del modal de seleccion de almacenes
        /// </summary>
        private void CerrarSeleccionarAlmacen_Clicked(object sender, EventArgs e)
        {
            // Closes by toggling and resets the label; the grids keep their selected rows.
            PopUpSeleccionarAlmacen.IsOpen = !PopUpSeleccionarAlmacen.IsOpen;

            AlmacenLabel.Text = Idiomas.LangFile.Posicion + ": ";
        }
        #endregion

        #region FUNCIONES
        /// <summary>
        /// Busca un recurso por clave en la pagina y, si no esta, en la aplicacion
        /// </summary>
        private T ObtenerRecurso<T>(string clave)
        {
            object valor;
            // Page resources are checked before application ones. A key missing from both, or
            // holding another type, yields default(T), so a missing style leaves the property
            // null.
            if (Resources.TryGetValue(clave, out valor) && valor is T)
                return (T)valor;
            if (Application.Current != null && Application.Current.Resources.TryGetValue(clave, out valor) && valor is T)
                return (T)valor;
            return default(T);
        }

        private DataGridTemplateColumn CrearColumnaPlantilla()
        {
            // An empty template column that only carries the header style; it is placed first in
            // both grids.
            return new DataGridTemplateColumn
            {
                HeaderStyle = ObtenerRecurso<DataGridColumnHeaderStyle>("Cabecera-datagrid-SinFiltro")
            };
        }

        private DataGridTextColumn CrearColumnaTexto(string cabecera, string propiedad)
        {
            // Stretch shares spare width among the text columns, and PropertyName binds each cell
            // to that property of the row model.
            return new DataGridTextColumn
            {
                CellContentStyle = ObtenerRecurso<DataGridStyle>("Contenido-datagrid"),
                HeaderStyle = ObtenerRecurso<DataGridColumnHeaderStyle>("Cabecera-datagrid-SinFiltro"),
                HeaderText = cabecera,
                PropertyName = propiedad,
                SizeMode = DataGridColumnSizeMode.Stretch
            };
        }

        private RadDataGrid CrearGrid()
        {
            // Columns are added by hand because AutoGenerateColumns is off. Single-row selection,
            // with editing and filtering disabled, leaves SelectedItem as the only user input read
            // from these grids.
            return new RadDataGrid
            {
                AlternateRowBackgroundStyle = ObtenerRecurso<DataGridBorderStyle>("LineaAlt-datagrid"),
                AutoGenerateColumns = false,
                RowBackgroundStyle = ObtenerRecurso<DataGridBorderStyle>("Linea-datagrid"),
                SelectionMode = DataGridSelectionMode.Single,
                SelectionUnit = DataGridSelectionUnit.Row,
                UserEditMode = DataGridUserEditMode.None,
                UserFilterMode = DataGridUserFilterMode.Disabled
            };
        }

        private RadButton CrearBoton(string texto, Color fondo, int columna, EventHandler pulsado)
        {
            RadButton boton = new RadButton
            {
                Margin = new Thickness(5),
                BackgroundColor = fondo,
                Text = texto
            };
            // Row and column are attached properties that take effect once the button is placed in
            // a button grid: Aceptar uses column 0 and Cancelar column 1.
            boton.Clicked += pulsado;
            Grid.SetRow(boton, 0);
            Grid.SetColumn(boton, columna);
            return boton;
        }

        /// <summary>
        /// Builds the whole visual tree and assigns every UI field. Star rows of 10 and 90 give the
        /// bar 10% of the height and the tabs 90%, and the popup blocks split 10/80/10. Both popup
        /// blocks start hidden and share one cell of contenidoPopUp. Each RadPopup is attached
        /// through RadPopup.PopupProperty to a StackLayout in the root grid. The loading overlay
        /// color has alpha 149 of 255, so the page stays partly visible behind it.
        /// </summary>
        private void InitializeComponent()
        {
            Resources.Add(StyleSheet.FromResource("Styles/estilos.css", typeof(Roturadeherramienta).Assembly));

            EstilosTabs = new ControlTemplate();
            Resources.Add("EstilosTabs", EstilosTabs);

            Color colorAceptar = Color.FromRgb(54, 168, 132);
            Color colorCancelar = Color.FromRgb(241, 106, 114);

            // Barra superior
            test_Menu_button = new RadButton
            {
                FontFamily = ObtenerRecurso<string>("IconsFont"),
                FontSize = 20,
                IsVisible = true,
                Rotation = 180,
                Style = ObtenerRecurso<Style>("boton-atras_key"),
                Text = "\uE820",
                WidthRequest = 40
            };
            test_Menu_button.Clicked += Back;

            Image logo = new Image
            {
                Margin = new Thickness(20, 0, 0, 0),
                HeightRequest = 40,
                HorizontalOptions = LayoutOptions.Start,
                Source = "logo.png",
                StyleClass = new List<string> { "logo" }
            };
            Grid.SetColumn(logo, 1);

            lbl_tituloVentana = new Label
            {
                Style = ObtenerRecurso<Style>("titulo_key"),
                Text = Idiomas.LangFile.Cabezal,
                VerticalTextAlignment = TextAlignment.Center
            };
            Grid.SetColumn(lbl_tituloVentana, 2);

            Label iconoOperario = new Label
            {
                FontFamily = "FontIcono",
                Style = ObtenerRecurso<Style>("titulo_key"),
                HorizontalOptions = LayoutOptions.Center,
                Text = "\uE982",
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.Center
            };

            NombreOperario = new Label
            {
                FontFamily = "FontIcono",
                HorizontalOptions = LayoutOptions.Center,
                Style = ObtenerRecurso<Style>("titulo_key"),
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.Center
            };

            Operario = new StackLayout
            {
                Margin = new Thickness(10, 0),
                BackgroundColor = Color.Transparent,
                HeightRequest = 56,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Orientation = StackOrientation.Horizontal,
                Children = { iconoOperario, NombreOperario }
            };
            Grid.SetColumn(Operario, 3);

            Grid cabecera = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star }
                },
                Children = { test_Menu_button, logo, lbl_tituloVentana, Operario }
            };
            Grid.SetColumn(cabecera, 0);

            Grid barraNavegacion = new Grid
            {
                RowSpacing = 0,
                StyleClass = new List<string> { "navbar" },
                Children = { cabecera }
            };

            // Pestañas
            tabView = new RadTabView
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Header = new TabViewHeader
                {
                    HeightRequest = 40,
                    IsScrollable = true,
                    ItemSpacing = 4
                }
            };

            StackLayout contenedorTabs = new StackLayout { Children = { tabView } };
            Grid.SetRow(contenedorTabs, 1);

            Grid principal = new Grid
            {
                RowSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(10, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(90, GridUnitType.Star) }
                },
                Children = { barraNavegacion, contenedorTabs }
            };

            // Modal de seleccion de almacenes y posiciones
            Label tituloMover = new Label
            {
                FontSize = 20,
                StyleClass = new List<string> { "label-entry" },
                Text = Idiomas.LangFile.Mover
            };
            Grid.SetRow(tituloMover, 0);

            Label tituloMoverA = new Label
            {
                FontSize = 20,
                StyleClass = new List<string> { "label-entry" },
                Text = Idiomas.LangFile.MoverA
            };
            Grid.SetRow(tituloMoverA, 0);

            gridAlmacenes = CrearGrid();
            gridAlmacenes.SelectionChanged += OnClickSeleccionarRowModalAlmacen;
            gridAlmacenes.Columns.Add(CrearColumnaPlantilla());
            gridAlmacenes.Columns.Add(CrearColumnaTexto(Idiomas.LangFile.Almacen, "nombre"));
            gridAlmacenes.Columns.Add(CrearColumnaTexto(Idiomas.LangFile.Capacidad, "total"));
            Grid.SetRow(gridAlmacenes, 1);

            Btn_Aceptar_Modal = CrearBoton(Idiomas.LangFile.Aceptar, colorAceptar, 0, Btn_Aceptar_Modal_Clicked);
            Btn_Cancelar_Modal = CrearBoton(Idiomas.LangFile.Cancelar, colorCancelar, 1, CerrarSeleccionarAlmacen_Clicked);

            Grid botonesAlmacenes = new Grid
            {
                HorizontalOptions = LayoutOptions.Center,
                RowDefinitions = { new RowDefinition { Height = 58 } },
                Children = { Btn_Aceptar_Modal, Btn_Cancelar_Modal }
            };
            Grid.SetRow(botonesAlmacenes, 2);

            bloqueAlmacenElegir = new Grid
            {
                IsVisible = false,
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(10, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(80, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(10, GridUnitType.Star) }
                },
                Children = { tituloMoverA, gridAlmacenes, botonesAlmacenes }
            };

            AlmacenLabel = new Label { Style = ObtenerRecurso<Style>("titulo_key") };
            Grid.SetRow(AlmacenLabel, 0);

            gridPosiciones = CrearGrid();
            gridPosiciones.HeightRequest = 400;
            gridPosiciones.SelectionChanged += OnClickSeleccionarRowModal;
            gridPosiciones.Columns.Add(CrearColumnaPlantilla());
            gridPosiciones.Columns.Add(CrearColumnaTexto(Idiomas.LangFile.Posicion, "posicion"));
            gridPosiciones.Columns.Add(CrearColumnaTexto(Idiomas.LangFile.Herramienta, "herramienta"));
            gridPosiciones.Columns.Add(CrearColumnaTexto(Idiomas.LangFile.Tipo, "tipoHerramienta"));
            gridPosiciones.Columns.Add(CrearColumnaTexto(Idiomas.LangFile.Nserie, "nSerie"));
            gridPosiciones.Columns.Add(CrearColumnaTexto(Idiomas.LangFile.TiempoUso, "tiempoUso"));
            Grid.SetRow(gridPosiciones, 1);

            Btn_Aceptar_Modal2 = CrearBoton(Idiomas.LangFile.Aceptar, colorAceptar, 0, Btn_Aceptar_Modal_Clicked2);
            Btn_Cancelar_Modal2 = CrearBoton(Idiomas.LangFile.Cancelar, colorCancelar, 1, CerrarSeleccionarAlmacen_Clicked);

            Grid botonesPosiciones = new Grid
            {
                HorizontalOptions = LayoutOptions.Center,
                RowDefinitions = { new RowDefinition { Height = 58 } },
                Children = { Btn_Aceptar_Modal2, Btn_Cancelar_Modal2 }
            };
            Grid.SetRow(botonesPosiciones, 2);

            bloqueAlmacenPosiciones = new Grid
            {
                IsVisible = false,
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(10, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(80, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(10, GridUnitType.Star) }
                },
                Children = { AlmacenLabel, gridPosiciones, botonesPosiciones }
            };

            Grid contenidoPopUp = new Grid
            {
                Padding = new Thickness(20, 20),
                BackgroundColor = Color.FromRgb(46, 46, 47),
                WidthRequest = 900,
                Children = { bloqueAlmacenElegir, bloqueAlmacenPosiciones }
            };
            Grid.SetRow(contenidoPopUp, 0);

            RadBorder bordePopUp = new RadBorder
            {
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                CornerRadius = new Thickness(8),
                StyleClass = new List<string> { "popup" },
                Content = contenidoPopUp
            };

            PopUpSeleccionarAlmacen = new RadPopup
            {
                IsModal = true,
                IsOpen = false,
                Placement = PlacementMode.Center,
                Content = new AbsoluteLayout { Children = { tituloMover, bordePopUp } }
            };

            StackLayout contenedorPopUpAlmacen = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                IsVisible = true,
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Center
            };
            contenedorPopUpAlmacen.SetValue(RadPopup.PopupProperty, PopUpSeleccionarAlmacen);

            // Modal de carga
            ActivityIndicator indicadorCarga = new ActivityIndicator
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                IsRunning = true,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Color = colorAceptar
            };

            Grid bloqueCarga = new Grid
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                StyleClass = new List<string> { "bloque" },
                RowDefinitions = { new RowDefinition { Height = GridLength.Star } },
                Children = { indicadorCarga }
            };

            Grid contenidoCarga = new Grid
            {
                Padding = new Thickness(0),
                RowDefinitions = { new RowDefinition { Height = GridLength.Star } },
                ColumnDefinitions = { new ColumnDefinition { Width = GridLength.Star } },
                Children = { bloqueCarga }
            };

            RadBorder bordeCarga = new RadBorder
            {
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                CornerRadius = new Thickness(8),
                StyleClass = new List<string> { "popup" },
                Content = contenidoCarga
            };

            PopUpCarga = new RadPopup
            {
                IsModal = true,
                IsOpen = false,
                OutsideBackgroundColor = Color.FromRgba(27, 37, 49, 149),
                Placement = PlacementMode.Center,
                VerticalOffset = 0,
                Content = new AbsoluteLayout { Children = { bordeCarga } }
            };

            PopUpCargaStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                IsVisible = true,
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            PopUpCargaStack.SetValue(RadPopup.PopupProperty, PopUpCarga);

            Content = new Grid
            {
                Children = { principal, contenedorPopUpAlmacen, PopUpCargaStack }
            };
        }
        #endregion
    }

}
