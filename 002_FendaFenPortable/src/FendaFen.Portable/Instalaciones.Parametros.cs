/*
 * Builds the validation-error panel and the row template for this page's parameter list.
 * onValidated rebuilds the validadores panel from a validation result, adding one row per error
 * with a tap-to-dismiss icon; the panel is hidden when its last row goes. CrearPlantillaParametro
 * returns a DataTemplate whose rows bind date, name, value and a validate button to each item, and
 * the button to a command on the list's view model. BuscarRecurso resolves that template's styles
 * from the page's resources, falling back to the application's.
 */
using Plugin.Media;
using System;
using System.Collections.Generic;
using System.Net.Http;
using Telerik.XamarinForms.Common;
using Telerik.XamarinForms.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace FendaFen.Portable
{
    public partial class Instalaciones : ContentPage
    {
        public Instalaciones()
        {
            InitializeComponent();

        }

        /// <summary>
        /// Aplica estilo a los validadores en caso de ser incorrectos.
        /// </summary>
        /// <param name="args"></param>
        public void onValidated(ValidatedEventArgs args)
        {
            // Both branches clear the previous errors first, so the panel shows only the latest
            // result.
            if (args.IsValid)
            {
                validadores.Children.Clear();
            }
            else
            {
                validadores.Children.Clear();
                validadores.IsVisible = true;

                foreach (var error in args.Errors)
                {
                    // One grid per error, declared inside the loop so each close command captures
                    // its own row.
                    Grid grid = new Grid()
                    {
                        Margin = new Thickness(0, 10, 0, 10),
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        HorizontalOptions = LayoutOptions.FillAndExpand
                    };
                    grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });


                    // Star widths 6 and 1 split the row into 6/7 for the message and 1/7 for the
                    // close icon; in a 700-unit row that is 600 and 100.
                    grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(6, GridUnitType.Star) });
                    grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });


                    var entry = error.Entry;
                    var message = error.Message;

                    var label = new Label() { Text = message.Replace("È cat", "*"), FontSize = 12, TextColor = Color.Red, HorizontalOptions = LayoutOptions.StartAndExpand };
                    grid.Children.Add(label);

                    Grid.SetColumn(label, 0);

                    // The close icon is a cross-mark SVG from embedded resources, rotated 45
                    // degrees, on a translucent white background.
                    var closeButton = new Telerik.XamarinForms.Primitives.SvgImage()
                    {
                        Uri = "resx:///FendaFen.Portable.Resources.Imagenes.cross-mark.svg",
                        Rotation = 45,
                        WidthRequest = 20,
                        HeightRequest = 18,
                        Color = Color.Red,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Background = new SolidColorBrush(Color.FromHex("#88ffffff")),
                        Margin = new Thickness(0, 0, 5, 0)
                    };
                    grid.Children.Add(closeButton);
                    closeButton.GestureRecognizers.Add(new TapGestureRecognizer
                    {
                        Command = new Command(() =>
                        {
                            // Hides the panel only when the tapped row is the last one left, such
                            // as a single child at index 0; with two rows the panel stays visible
                            // after the removal.
                            if (validadores.Children.Count == 1 && validadores.Children.IndexOf(grid) == 0)
                            {
                                validadores.IsVisible = false;
                            }
                            validadores.Children.Remove(grid);
                        })
                    }
                    );
                    Grid.SetColumn(closeButton, 1);
                    validadores.Children.Add(grid);

                }
            }
        }

        /// <summary>
        /// Plantilla de cada parámetro de la lista: fecha, nombre, valor y botón de validar.
        /// </summary>
        private DataTemplate CrearPlantillaParametro()
        {
            // The factory runs once for each item view the list creates, so every row gets its own
            // controls bound to that item.
            return new DataTemplate(() =>
            {
                var raiz = new Grid()
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                raiz.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                // Row 0 takes the remaining height for the content; row 1 is one unit high for the
                // separator line.
                raiz.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });

                var contenido = new Grid()
                {
                    Margin = new Thickness(30),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                // The five columns are 1:2:1:2:1 out of seven stars: date label 1/7, picker 2/7,
                // name 1/7, value entry 2/7, validate button 1/7.
                contenido.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                contenido.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(2, GridUnitType.Star) });
                contenido.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                contenido.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(2, GridUnitType.Star) });
                contenido.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });

                var etiquetaFecha = new Label()
                {
                    FontSize = 15,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HorizontalTextAlignment = TextAlignment.Start,
                    Text = Idiomas.LangFile.Fecha,
                    TextColor = Color.White,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    VerticalTextAlignment = TextAlignment.Center
                };
                Grid.SetColumn(etiquetaFecha, 0);
                contenido.Children.Add(etiquetaFecha);

                var selectorFecha = new RadDateTimePicker()
                {
                    BorderColor = Color.FromHex("#0F121A"),
                    DisplayLabelStyle = (Style)BuscarRecurso("labelDatePicker"),
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    PlaceholderLabelStyle = (Style)BuscarRecurso("labelDatePicker"),
                    SpinnerFormat = "g",
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    SelectorSettings = new PickerPopupSelectorSettings()
                    {
                        AcceptButtonStyle = (Style)BuscarRecurso("combo-aceptar_key"),
                        CancelButtonStyle = (Style)BuscarRecurso("combo-cancelar_key")
                    }
                };
                // Date and MaximumDate share the item's fecha, so no date later than the item's
                // own can be chosen; fechaMinimo bounds it from below.
                selectorFecha.SetBinding(RadDateTimePicker.DateProperty, "fecha");
                selectorFecha.SetBinding(RadDateTimePicker.MaximumDateProperty, "fecha");
                selectorFecha.SetBinding(RadDateTimePicker.MinimumDateProperty, "fechaMinimo");
                selectorFecha.SetBinding(RadPickerBase.PlaceholderProperty, "fecha");
                Grid.SetColumn(selectorFecha, 1);
                contenido.Children.Add(selectorFecha);

                var etiquetaNombre = new Label()
                {
                    FontSize = 15,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HorizontalTextAlignment = TextAlignment.Start,
                    TextColor = Color.White,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    VerticalTextAlignment = TextAlignment.Center
                };
                etiquetaNombre.SetBinding(Label.TextProperty, "nombre");
                Grid.SetColumn(etiquetaNombre, 2);
                contenido.Children.Add(etiquetaNombre);

                var entradaValor = new Entry()
                {
                    FontSize = 15,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HorizontalTextAlignment = TextAlignment.Start,
                    Keyboard = Keyboard.Numeric,
                    PlaceholderColor = Color.FromHex("#80848B"),
                    TextColor = Color.FromHex("#80848B"),
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    VerticalTextAlignment = TextAlignment.Center
                };
                // The previous value shows as placeholder until text is entered, and each edit
                // calls activarGuardar.
                entradaValor.SetBinding(Entry.PlaceholderProperty, "valorAntiguo");
                entradaValor.SetBinding(Entry.ReturnCommandParameterProperty, ".");
                entradaValor.SetBinding(Entry.TextProperty, "valor");
                entradaValor.TextChanged += activarGuardar;
                Grid.SetColumn(entradaValor, 3);
                contenido.Children.Add(entradaValor);

                var botonValidar = new RadButton()
                {
                    BackgroundColor = Color.FromHex("#36A884"),
                    BorderThickness = new Thickness(0),
                    FontSize = 15,
                    HeightRequest = 20,
                    Text = Idiomas.LangFile.Validar,
                    TextColor = Color.White
                };
                // The command comes from listaParametros' BindingContext rather than from the
                // row's item. The parameter is the item itself, so the view model receives the
                // parameter to validate.
                botonValidar.SetBinding(Button.CommandProperty, new Binding("BindingContext.CommandValidarPolimero", source: listaParametros));
                botonValidar.SetBinding(Button.CommandParameterProperty, ".");
                // IsEnabled also follows guardarActivado, so the button is off whenever saving is
                // not active.
                botonValidar.SetBinding(VisualElement.IsEnabledProperty, "guardarActivado");

                // While guardarActivado matches "false", the button is dimmed to 0.6, relabelled
                // with LangFile.Validado and disabled.
                var disparadorValidado = new DataTrigger(typeof(RadButton))
                {
                    Binding = new Binding("guardarActivado"),
                    Value = "false"
                };
                disparadorValidado.Setters.Add(new Setter { Property = VisualElement.OpacityProperty, Value = 0.6 });
                disparadorValidado.Setters.Add(new Setter { Property = Button.TextProperty, Value = Idiomas.LangFile.Validado });
                disparadorValidado.Setters.Add(new Setter { Property = VisualElement.IsEnabledProperty, Value = false });
                botonValidar.Triggers.Add(disparadorValidado);
                Grid.SetColumn(botonValidar, 4);
                contenido.Children.Add(botonValidar);

                Grid.SetRow(contenido, 0);
                raiz.Children.Add(contenido);

                var separador = new BoxView()
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.End,
                    Color = Color.FromHex("#3B4346")
                };
                // The separator sits at the bottom of its one-unit row under each item.
                Grid.SetRow(separador, 1);
                raiz.Children.Add(separador);

                return raiz;
            });
        }

        private object BuscarRecurso(string clave)
        {
            object valor = null;
            // A miss in the page's own Resources leaves valor null and falls through to the
            // application resources.
            if (Resources != null && Resources.TryGetValue(clave, out valor))
            {
                return valor;
            }
            // With no application or resource dictionary, the ?. chain skips the lookup and null
            // is returned, which the style casts above accept as no style.
            Application.Current?.Resources?.TryGetValue(clave, out valor);
            return valor;
        }
    }
}
