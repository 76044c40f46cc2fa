/*
 * Builds in code a page for entering piece counts, start and end dates, operation state and piece
 * type, with a navigation bar above a centred block and a save button. Shared helpers create
 * labelled rows, counter labels and star-sized lengths, and read styles from the application
 * resources. Row visibility and counter text are bound to NoSeriado and three count properties of
 * the page's binding context. validar checks the three count inputs.
 */
using FendaFen.Portable.Auxiliares;
using FendaFen.Portable.Idiomas;
using System;
using System.Collections.Generic;
using Telerik.XamarinForms.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FendaFen.Portable
{
    public partial class AsignarOFIndiferida : ContentPage
    {
        RadButton menu_button;
        Label lbl_tituloVentana;
        RadDateTimePicker fechaInicio;
        RadDateTimePicker fechaFin;
        RadNumericInput ntry_PiezasTerminadas;
        RadNumericInput ntry_PiezasAchatarradas;
        RadNumericInput ntry_PiezasApartadas;
        RadSegmentedControl estadoOperacion;
        RadSegmentedControl estadoPieza;
        Label lbl_PiezasAProducir;
        Label lbl_PiezasHechas;
        Label lbl_PiezasRestantes;

        public AsignarOFIndiferida()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The three count rows bind IsVisible to NoSeriado and the type row binds to its inverse,
        /// so only one of these two groups is shown at a time.
        /// </summary>
        void InitializeComponent()
        {
            var inverseBoolConverter = new InverseBoolConverter();
            Resources.Add("InverseBoolConverter", inverseBoolConverter);

            menu_button = new RadButton
            {
                FontFamily = (string)RecursoApp("IconsFont"),
                FontSize = 20,
                IsVisible = true,
                Rotation = 180,
                Style = (Style)RecursoApp("boton-atras_key"),
                Text = "\uE820",
                WidthRequest = 40
            };
            menu_button.Clicked += Back;

            var logo = new Image
            {
                Margin = new Thickness(20, 0, 0, 0),
                HeightRequest = 40,
                HorizontalOptions = LayoutOptions.Start,
                Source = "logo.png",
                StyleClass = new List<string> { "logo" }
            };

            lbl_tituloVentana = new Label
            {
                Style = (Style)RecursoApp("titulo_key"),
                Text = LangFile.AsignarOFIndiferido,
                VerticalTextAlignment = TextAlignment.Center
            };

            var cabecera = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { menu_button, logo, lbl_tituloVentana }
            };
            var contenedorCabecera = new Grid { Children = { cabecera } };
            Grid.SetRow(contenedorCabecera, 0);
            var barraNavegacion = new Grid
            {
                RowSpacing = 0,
                StyleClass = new List<string> { "navbar" },
                Children = { contenedorCabecera }
            };

            var tituloBloque = new Label
            {
                FontSize = 22,
                HorizontalOptions = LayoutOptions.Center,
                Text = LangFile.ConteoPiezas
            };
            Grid.SetRow(tituloBloque, 0);
            Grid.SetColumn(tituloBloque, 1);

            fechaInicio = new RadDateTimePicker { SpinnerFormat = "g", SelectorSettings = CrearSelectorSettings() };
            fechaFin = new RadDateTimePicker { SpinnerFormat = "g", SelectorSettings = CrearSelectorSettings() };

            ntry_PiezasTerminadas = new RadNumericInput { Minimum = 0, Step = 1, Value = 0 };
            ntry_PiezasAchatarradas = new RadNumericInput { Minimum = 0, Step = 1, Value = 0 };
            ntry_PiezasApartadas = new RadNumericInput { Minimum = 0, Step = 1, Value = 0 };

            estadoOperacion = new RadSegmentedControl
            {
                HeightRequest = 60,
                SegmentTextColor = Color.White,
                VerticalOptions = LayoutOptions.Start
            };
            estadoPieza = new RadSegmentedControl
            {
                HeightRequest = 60,
                SegmentTextColor = Color.White,
                VerticalOptions = LayoutOptions.Start
            };

            var filaFechaInicio = CrearFila(0, LangFile.FechaIni, fechaInicio);
            var filaFechaFin = CrearFila(0, LangFile.FechaFin, fechaFin);

            var filaTerminadas = CrearFila(1, LangFile.Terminadas, ntry_PiezasTerminadas);
            filaTerminadas.SetBinding(IsVisibleProperty, "NoSeriado");

            var filaAchatarradas = CrearFila(2, LangFile.Achatarradas, ntry_PiezasAchatarradas);
            filaAchatarradas.SetBinding(IsVisibleProperty, "NoSeriado");

            var filaApartadas = CrearFila(3, LangFile.Apartadas, ntry_PiezasApartadas);
            filaApartadas.SetBinding(IsVisibleProperty, "NoSeriado");

            var filaEstado = CrearFila(4, LangFile.Estado, estadoOperacion);

            var filaTipo = CrearFila(0, LangFile.Tipo, estadoPieza);
            filaTipo.SetBinding(IsVisibleProperty, new Binding("NoSeriado", converter: inverseBoolConverter));

            var separador = new StackLayout
            {
                Margin = new Thickness(150, 20, 150, 0),
                StyleClass = new List<string> { "linea-datos-maquina" },
                Children =
                {
                    new BoxView { HeightRequest = 2, Color = Color.FromHex("#3B4346") }
                }
            };

            lbl_PiezasAProducir = CrearValorContador("PiezasAProducir");
            lbl_PiezasHechas = CrearValorContador("PiezasHechas");
            lbl_PiezasRestantes = CrearValorContador("PiezasRestantes");

            var contadores = new Grid
            {
                Margin = new Thickness(0, 20, 0, 10),
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = Estrella(20) },
                    new ColumnDefinition { Width = Estrella(25) },
                    new ColumnDefinition { Width = Estrella(25) },
                    new ColumnDefinition { Width = Estrella(25) },
                    new ColumnDefinition { Width = Estrella(5) }
                },
                Children =
                {
                    CrearContador(1, LangFile.AProducir1, lbl_PiezasAProducir),
                    CrearContador(2, LangFile.Hechos1, lbl_PiezasHechas),
                    CrearContador(3, LangFile.Restantes1, lbl_PiezasRestantes)
                }
            };
            Grid.SetRow(contadores, 4);

            var datos = new StackLayout
            {
                Margin = new Thickness(0, 20, 0, 0),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Children =
                {
                    filaFechaInicio,
                    filaFechaFin,
                    filaTerminadas,
                    filaAchatarradas,
                    filaApartadas,
                    filaEstado,
                    filaTipo,
                    separador,
                    contadores
                }
            };
            Grid.SetRow(datos, 1);

            var guardar = new RadButton
            {
                BackgroundColor = Color.FromHex("#4287CC"),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Style = (Style)RecursoApp("btn-aceptar_key"),
                StyleClass = new List<string> { "boton" },
                Text = LangFile.Guardar,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = 150
            };
            guardar.SetValue(RadButton.HorizontalContentAlignmentProperty, TextAlignment.Center);
            guardar.Clicked += asingarOFIndiferida;
            Grid.SetRow(guardar, 2);

            var bloque = new StackLayout
            {
                Margin = new Thickness(10, 5, 10, 5),
                Padding = new Thickness(20, 20),
                HorizontalOptions = LayoutOptions.Center,
                StyleClass = new List<string> { "bloque" },
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Children = { tituloBloque, datos, guardar }
            };
            Grid.SetRow(bloque, 1);

            Content = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = Estrella(10) },
                    new RowDefinition { Height = Estrella(90) }
                },
                Children = { barraNavegacion, bloque }
            };
        }

        /// <summary>
        /// Callers cast the returned entry to Style or string, so the key must exist in the
        /// application resources with that type.
        /// </summary>
        static object RecursoApp(string clave)
        {
            return Application.Current.Resources[clave];
        }

        /// <summary>
        /// Star lengths split the leftover space in proportion. For example, the page rows of 10
        /// and 90 give the navigation bar one tenth of the height.
        /// </summary>
        static GridLength Estrella(double valor)
        {
            return new GridLength(valor, GridUnitType.Star);
        }

        static PickerPopupSelectorSettings CrearSelectorSettings()
        {
            return new PickerPopupSelectorSettings
            {
                AcceptButtonStyle = (Style)RecursoApp("combo-aceptar_key"),
                CancelButtonStyle = (Style)RecursoApp("combo-cancelar_key")
            };
        }

        /// <summary>
        /// The four columns are 25, 15, 35 and 25 stars, with the label in column 1, the control in
        /// column 2 and the outer columns left empty. On a width of 1000, the label gets 150 and
        /// the control gets 350.
        /// </summary>
        static Grid CrearFila(int fila, string texto, View control)
        {
            var etiqueta = new Label
            {
                FontSize = 20,
                Text = texto,
                VerticalOptions = LayoutOptions.Center
            };
            var celdaEtiqueta = new Grid { Children = { etiqueta } };
            Grid.SetColumn(celdaEtiqueta, 1);

            var celdaControl = new Grid { Children = { control } };
            Grid.SetColumn(celdaControl, 2);

            var grid = new Grid
            {
                Margin = new Thickness(0, 10),
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = Estrella(25) },
                    new ColumnDefinition { Width = Estrella(15) },
                    new ColumnDefinition { Width = Estrella(35) },
                    new ColumnDefinition { Width = Estrella(25) }
                },
                Children = { celdaEtiqueta, celdaControl }
            };
            Grid.SetRow(grid, fila);
            return grid;
        }

        /// <summary>
        /// The label's text follows the named property of the binding context.
        /// </summary>
        static Label CrearValorContador(string ruta)
        {
            var valor = new Label
            {
                Margin = new Thickness(10, 0, 0, 0),
                FontSize = 18,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            valor.SetBinding(Label.TextProperty, ruta);
            return valor;
        }

        static StackLayout CrearContador(int columna, string texto, Label valor)
        {
            var contador = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    new Label
                    {
                        FontSize = 18,
                        Text = texto,
                        VerticalOptions = LayoutOptions.Center
                    },
                    valor
                }
            };
            Grid.SetColumn(contador, columna);
            return contador;
        }

        /// <summary>
        /// All three inputs are checked without stopping at the first gap, so each empty input
        /// shows its own placeholder message. The result is true only when none of the inputs is
        /// null.
        /// </summary>
        bool validar()
        {
            bool valido = true;
            if (ntry_PiezasApartadas.Value == null)
            {
                ntry_PiezasApartadas.Placeholder = "Falta piezas apartadas";
                valido = false;
            }
            if (ntry_PiezasAchatarradas.Value == null)
            {
                ntry_PiezasAchatarradas.Placeholder = "Falta piezas achatarradas";
                valido = false;
            }
            if (ntry_PiezasTerminadas.Value == null)
            {
                ntry_PiezasTerminadas.Placeholder = "Falta piezas terminadas";
                valido = false;
            }
            return valido;
        }
    }
}
