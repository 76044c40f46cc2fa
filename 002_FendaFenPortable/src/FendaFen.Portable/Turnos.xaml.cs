/*
 * Builds a page entirely in code: a three-column grid of machine items bound to "TurnosMaquina"
 * with an accept button, a translucent loading overlay, and a hidden popup holding two hour
 * pickers. All three layers share the single cell of MaquinasTurnos, and the two overlays are
 * added after the content, so they draw above it. Btn_Seleccionar_Rango_Horas_Turnos opens the
 * popup, stores the pressed button's ClassId and starts Obtener_Fecha_Actual. That method asks the
 * server for its time and fills both pickers with a short run of dates ending at that day.
 * ReservaRecords is a serializable shape carrying a message and an array of result strings.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Xamarin.Forms;
using FendaFen.Portable.Idiomas;
using Telerik.XamarinForms.Primitives;
using Telerik.XamarinForms.Input;
using Telerik.XamarinForms.DataControls;
using System.Collections.ObjectModel;
using System.Net.Http;
using FendaFen.Portable.Helpers;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Xamarin.Essentials;
using Plugin.Connectivity;
using FendaFen.Portable.Clases;
using Telerik.XamarinForms.DataControls.ListView;
using System.Net.WebSockets;
using Newtonsoft.Json;
using System.Runtime.Serialization;
using Xamarin.Forms.StyleSheets;

using FendaFen.Portable.Auxiliares;

namespace FendaFen.Portable
{
    /// <summary>
    /// Maps the JSON keys "mensaje" and "resultados" onto the two properties.
    /// </summary>
    [DataContract]
    public class ReservaRecords
    {
        [DataMember(Name = "mensaje")]
        public string Mensaje
        {
            get; set;
        }
        [DataMember(Name = "resultados")]
        public string[] Resultados
        {
            get; set;
        }
    }

    public partial class Turnos : ContentPage
    {
        Grid MaquinasTurnos;
        Grid ContenidoGrid;
        CollectionView MaquinaslogueableslistView;
        StackLayout PopUpCargaStack;
        ActivityIndicator PopUpCarga;
        StackLayout PopUpHoras;
        RadListPicker comboFechaIni;
        RadListPicker comboFechaFin;

        /// <summary>
        /// Calls the page's own code-built layout method, so every field below is assigned before
        /// any handler can use it.
        /// </summary>
        public Turnos()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The content grid splits its height 90 to 10 between the list and the accept button, so a
        /// 1000-unit-high page gives 900 and 100. Styles are fetched through ObtenerEstilo when
        /// each control is built, so a key added to Resources later in this method is not seen by
        /// earlier lookups.
        /// </summary>
        private void InitializeComponent()
        {
            StackLayout titulo = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 10,
                VerticalOptions = LayoutOptions.Center
            };
            titulo.Children.Add(new Label
            {
                HorizontalOptions = LayoutOptions.Fill,
                Style = ObtenerEstilo("titulo_key"),
                Text = LangFile.Turnos,
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.Center
            });
            SetValue(NavigationPage.TitleViewProperty, titulo);

            Resources.Add("base64ToImageSourceConverter", new base64ToImageSourceConverter());
            Resources.Add(StyleSheet.FromResource("Styles/estilos.css", typeof(Turnos).Assembly));

            Style selectionHighlightStyle = new Style(typeof(RadBorder));
            selectionHighlightStyle.Setters.Add(new Setter { Property = RadBorder.BorderColorProperty, Value = Color.FromHex("#00B5DC") });
            selectionHighlightStyle.Setters.Add(new Setter { Property = RadBorder.BorderThicknessProperty, Value = new Thickness(1) });
            selectionHighlightStyle.Setters.Add(new Setter { Property = Xamarin.Forms.Layout.PaddingProperty, Value = new Thickness(0, 6, 0, 6) });
            selectionHighlightStyle.Setters.Add(new Setter { Property = VisualElement.HeightRequestProperty, Value = 40d });
            selectionHighlightStyle.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center });
            Resources.Add("selectionHighlightStyle", selectionHighlightStyle);

            Style estiloItemSpinner = new Style(typeof(SpinnerItemView));
            estiloItemSpinner.Setters.Add(new Setter { Property = SpinnerItemView.TextColorProperty, Value = Color.FromHex("#797979") });
            estiloItemSpinner.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.FromHex("#F2F2F2") });
            estiloItemSpinner.Setters.Add(new Setter { Property = RadBorder.CornerRadiusProperty, Value = new Thickness(10) });
            estiloItemSpinner.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(6, 4) });

            Style estiloItemSeleccionadoSpinner = new Style(typeof(SpinnerItemView));
            estiloItemSeleccionadoSpinner.Setters.Add(new Setter { Property = SpinnerItemView.TextColorProperty, Value = Color.FromHex("#00B5DC") });
            estiloItemSeleccionadoSpinner.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.FromHex("#E4F3F9") });
            estiloItemSeleccionadoSpinner.Setters.Add(new Setter { Property = RadBorder.CornerRadiusProperty, Value = new Thickness(10) });
            estiloItemSeleccionadoSpinner.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(6, 4) });

            Style estiloSpinner = new Style(typeof(RadSpinner));
            estiloSpinner.Setters.Add(new Setter { Property = RadSpinner.ItemStyleProperty, Value = estiloItemSpinner });
            estiloSpinner.Setters.Add(new Setter { Property = RadSpinner.SelectedItemStyleProperty, Value = estiloItemSeleccionadoSpinner });
            Resources.Add("spinnerStyle", estiloSpinner);

            MaquinasTurnos = new Grid { RowSpacing = 0 };
            MaquinasTurnos.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            MaquinasTurnos.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            ContenidoGrid = new Grid { RowSpacing = 0 };
            ContenidoGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(90, GridUnitType.Star) });
            ContenidoGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10, GridUnitType.Star) });

            MaquinaslogueableslistView = new CollectionView
            {
                ItemsLayout = new GridItemsLayout(ItemsLayoutOrientation.Vertical)
                {
                    HorizontalItemSpacing = 5,
                    Span = 3,
                    VerticalItemSpacing = 5
                },
                ItemTemplate = new DataTemplate(new PlantillaTurnoMaquina { root = this }.LoadDataTemplate)
            };
            MaquinaslogueableslistView.SetBinding(ItemsView.ItemsSourceProperty, "TurnosMaquina");
            ContenidoGrid.Children.Add(MaquinaslogueableslistView);

            RadButton botonAceptar = new RadButton
            {
                Margin = new Thickness(0),
                HorizontalOptions = LayoutOptions.Center,
                IsVisible = true,
                Style = ObtenerEstilo("btn-aceptar_key"),
                StyleClass = new List<string> { "boton" },
                Text = LangFile.Aceptar,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(botonAceptar, 1);
            botonAceptar.Clicked += AceptarSeleccionTurnos;
            ContenidoGrid.Children.Add(botonAceptar);
            MaquinasTurnos.Children.Add(ContenidoGrid);

            PopUpCargaStack = new StackLayout
            {
                BackgroundColor = Color.FromHex("#951B2531"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                IsVisible = false,
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(PopUpCargaStack, 0);
            Grid.SetColumn(PopUpCargaStack, 0);
            PopUpCarga = new ActivityIndicator
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                IsRunning = true,
                IsVisible = false,
                Scale = 1,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Color = Color.FromHex("#36A884")
            };
            PopUpCargaStack.Children.Add(PopUpCarga);
            MaquinasTurnos.Children.Add(PopUpCargaStack);

            PopUpHoras = new StackLayout
            {
                Margin = new Thickness(50, 30, 50, 5),
                BackgroundColor = Color.FromHex("#1A212E"),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                IsVisible = false,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(PopUpHoras, 0);
            Grid.SetColumn(PopUpHoras, 0);

            StackLayout contenidoHoras = new StackLayout
            {
                Margin = new Thickness(10, 5, 10, 5),
                Padding = new Thickness(35),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            contenidoHoras.Children.Add(new Label
            {
                FontSize = 20,
                HorizontalOptions = LayoutOptions.Center,
                Text = "Selecciona el horario del turno deseado",
                TextColor = Color.White
            });

            Grid gridHoras = new Grid
            {
                Margin = new Thickness(30, 40, 30, 50),
                HorizontalOptions = LayoutOptions.Center,
                RowSpacing = 10,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            gridHoras.RowDefinitions.Add(new RowDefinition { Height = new GridLength(25) });
            gridHoras.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
            gridHoras.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(200) });
            gridHoras.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(200) });

            Label etiquetaInicio = new Label { FontSize = 20, Text = "Hora Inicio", TextColor = Color.White };
            Grid.SetRow(etiquetaInicio, 0);
            Grid.SetColumn(etiquetaInicio, 0);
            gridHoras.Children.Add(etiquetaInicio);

            comboFechaIni = CrearComboHora(0, LangFile.HoraIni);
            comboFechaIni.SelectionChanged += handle_cambio_tipo;
            gridHoras.Children.Add(comboFechaIni);

            Label etiquetaFin = new Label { FontSize = 20, Text = "Hora Fin", TextColor = Color.White };
            Grid.SetRow(etiquetaFin, 0);
            Grid.SetColumn(etiquetaFin, 1);
            gridHoras.Children.Add(etiquetaFin);

            comboFechaFin = CrearComboHora(1, LangFile.HoraFin);
            comboFechaFin.SelectionChanged += handle_cambio_tipo_fin;
            gridHoras.Children.Add(comboFechaFin);

            contenidoHoras.Children.Add(gridHoras);

            StackLayout botonesHoras = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Center
            };
            Button botonCancelar = new Button
            {
                BackgroundColor = Color.IndianRed,
                Text = "Cancelar",
                VerticalOptions = LayoutOptions.End,
                WidthRequest = 150
            };
            botonCancelar.Clicked += Handle_Cancelar_Turnos;
            botonesHoras.Children.Add(botonCancelar);
            Button botonAceptarTurno = new Button
            {
                BackgroundColor = Color.LightSeaGreen,
                Text = "Aceptar Turno",
                VerticalOptions = LayoutOptions.End,
                WidthRequest = 150
            };
            botonAceptarTurno.Clicked += Handle_Iniciar_Turno_Rango_Horas;
            botonesHoras.Children.Add(botonAceptarTurno);
            contenidoHoras.Children.Add(botonesHoras);

            PopUpHoras.Children.Add(contenidoHoras);
            MaquinasTurnos.Children.Add(PopUpHoras);

            Content = MaquinasTurnos;
        }

        /// <summary>
        /// Places the picker in row 1 of the given column, under its label, and uses cabecera as
        /// the header text of the selection popup.
        /// </summary>
        RadListPicker CrearComboHora(int columna, string cabecera)
        {
            RadListPicker combo = new RadListPicker
            {
                Placeholder = "Selecciona la hora de inicio",
                StyleClass = new List<string> { "combo" },
                ItemStyle = ObtenerEstilo("Elementolist"),
                DisplayMemberPath = "nombre",
                SelectionHighlightStyle = ObtenerEstilo("Elementolistdestacado"),
                DisplayLabelStyle = ObtenerEstilo("Elementolistlabel"),
                PlaceholderLabelStyle = ObtenerEstilo("Elementolistlabel"),
                SelectedItemStyle = ObtenerEstilo("Elementolistseleccionado")
            };
            Grid.SetRow(combo, 1);
            Grid.SetColumn(combo, columna);
            combo.SetValue(PickerContentView.BorderColorProperty, Color.White);
            combo.SetValue(PickerContentView.BorderThicknessProperty, new Thickness(2));
            combo.SetValue(PickerContentView.CornerRadiusProperty, new Thickness(5));
            combo.SetValue(PickerContentView.BackgroundColorProperty, Color.FromHex("#333333"));

            PickerPopupSelectorSettings ajustes = new PickerPopupSelectorSettings
            {
                PopupViewStyle = ObtenerEstilo("combo-cont_key"),
                HeaderStyle = ObtenerEstilo("combo-header_key"),
                HeaderLabelStyle = ObtenerEstilo("combo-titulo_key"),
                AcceptButtonStyle = ObtenerEstilo("combo-aceptar_key"),
                CancelButtonStyle = ObtenerEstilo("combo-cancelar_key"),
                HeaderLabelText = cabecera
            };
            combo.SetValue(RadPickerBase.SelectorSettingsProperty, ajustes);
            return combo;
        }

        Style ObtenerEstilo(string clave)
        {
            object valor;
            // Page resources are checked before application resources, so a page entry hides an
            // application entry with the same key.
            if (Resources.TryGetValue(clave, out valor) || Application.Current.Resources.TryGetValue(clave, out valor))
            {
                // Returns null both when the key is missing and when the stored value is not a
                // Style.
                return valor as Style;
            }
            return null;
        }

        /// <summary>
        /// Holds the ClassId of the button that opened the hour popup and stays empty until that
        /// first happens.
        /// </summary>
        string idmaquinaturnos = "";

        //---------------------------------------------------
        //---------------Gestionar Rango de turnos ------------
        //---------------------------------------------------

        ObservableCollection<string> ListaFechas = new ObservableCollection<string>();
        /// <summary>
        /// A second press hides the popup without refetching dates. Obtener_Fecha_Actual is async
        /// void, so this method returns at once and the loading overlay stays until that call's
        /// finally block runs.
        /// </summary>
        public void Btn_Seleccionar_Rango_Horas_Turnos(object sender, EventArgs e)
        {
            if (PopUpHoras.IsVisible == false)
            {
                PopUpHoras.IsVisible = true;
                PopUpCargaStack.IsVisible = true;
                PopUpCarga.IsRunning = true;
                Button b = (Button)sender;
                idmaquinaturnos = b.ClassId;
                Obtener_Fecha_Actual();
            }
            else
            {
                PopUpHoras.IsVisible = false;
            }
        }

        private async void Obtener_Fecha_Actual()
        {
            try
            {
                LlamarServidor s = new LlamarServidor();
                string responseBody = await s.EnviarPostAsync(AppServicio.ObtenerServidor() + "/Auth/SystemTime");

                string fecha = JsonConvert.DeserializeObject<SystemTime>(responseBody).response;

                // Clearing first keeps repeated openings from piling up duplicate dates.
                ListaFechas.Clear();
                // Offsets run from -6 at i=1 up to 0 at i=7. The loop stops as soon as a computed
                // date equals the server date.
                for (int i = 1; i <= 7; i++)
                {
                    string f = Helpers.CharlasHelper.CalcularFecha(fecha, "FECHA_HOY", -(7 - i));
                    ListaFechas.Add(f);
                    if (f == fecha)
                    {
                        break;
                    }
                }
                // Both pickers share one collection instance, so later changes to it show in both.
                comboFechaIni.ItemsSource = ListaFechas;
                comboFechaFin.ItemsSource = ListaFechas;
            }
            catch (Exception)
            {
            }
            finally
            {
                // Runs on success and on any failure. On a failure the error is swallowed and the
                // pickers keep whatever items they already had.
                PopUpCargaStack.IsVisible = false;
                PopUpCarga.IsRunning = false;
            }
        }
    }
}
