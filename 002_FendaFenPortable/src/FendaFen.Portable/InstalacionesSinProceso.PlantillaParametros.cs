/*
 * Builds the page for installations without a process, including a code-built row template for its
 * parameter list. The constructor prepares the page-level save label and date limits, and hooks
 * the Appearing handler. Each template row binds to one item: a date picker, the item's name, a
 * numeric entry for the new value and a validate button. The button's command comes from the
 * list's own BindingContext. Styles for the picker come from ObtenerRecurso, which falls back from
 * page to application resources.
 */
using FendaFen.Portable.Auxiliares;
using FendaFen.Portable.Idiomas;
using System;
using Telerik.XamarinForms.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FendaFen.Portable
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InstalacionesSinProceso : ContentPage
    {
        /// <summary>
        /// The save label starts disabled and shows the validate text. The page date picker's upper
        /// limit is DateTime.Now taken once here, so a page left open keeps that earlier limit.
        /// </summary>
        public InstalacionesSinProceso()
        {
            InitializeComponent();
            labelGuardarInstalacion.Text = LangFile.Validar;
            labelGuardarInstalacion.IsEnabled = false;
            Fecha.MinimumDate = InstalacionesSinProcesoViewModel.fechaPrueba;
            Fecha.MaximumDate = DateTime.Now;
            this.Appearing += InstalacionesSinProceso_Appearing;
        }

        /// <summary>
        /// Searches the page's resources first and then the application's, so a key defined in both
        /// resolves to the page copy. It returns null when neither has the key; callers cast with
        /// "as Style", so a missing key leaves that style unset rather than throwing.
        /// </summary>
        object ObtenerRecurso(string clave)
        {
            object valor;
            if (Resources != null && Resources.TryGetValue(clave, out valor))
                return valor;
            if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(clave, out valor))
                return valor;
            return null;
        }

        /// <summary>
        /// The factory lambda runs once for each row the list creates, so every row gets its own
        /// controls, bindings and TextChanged subscription.
        /// </summary>
        DataTemplate CrearPlantillaParametro()
        {
            return new DataTemplate(() =>
            {
                var gridFila = new Grid
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                // The first row takes all remaining height for the content; the second, one unit
                // high, holds only the separator line.
                gridFila.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                gridFila.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });

                var gridParametro = new Grid
                {
                    Margin = new Thickness(30),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                Grid.SetRow(gridParametro, 0);
                // The five star columns split the width inside the 30-unit margin as 1:2:1:2:1.
                // For example, 700 units of width gives 100 for the date label, 200 for the
                // picker, 100 for the name, 200 for the entry and 100 for the button.
                gridParametro.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                gridParametro.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
                gridParametro.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                gridParametro.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
                gridParametro.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                var labelFecha = new Label
                {
                    FontSize = 15,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HorizontalTextAlignment = TextAlignment.Start,
                    Text = LangFile.Fecha,
                    TextColor = Color.White,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    VerticalTextAlignment = TextAlignment.Center
                };
                Grid.SetColumn(labelFecha, 0);
                gridParametro.Children.Add(labelFecha);

                var selectorFecha = new RadDateTimePicker
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    SpinnerFormat = "g",
                    DisplayLabelStyle = ObtenerRecurso("labelDatePicker") as Style,
                    PlaceholderLabelStyle = ObtenerRecurso("labelDatePicker") as Style,
                    SelectorSettings = new PickerPopupSelectorSettings
                    {
                        AcceptButtonStyle = ObtenerRecurso("combo-aceptar_key") as Style,
                        CancelButtonStyle = ObtenerRecurso("combo-cancelar_key") as Style
                    }
                };
                Grid.SetColumn(selectorFecha, 1);
                selectorFecha.SetValue(PickerContentView.BorderColorProperty, Color.FromHex("#0F121A"));
                // Date and MaximumDate are both bound to "fecha", so the picker allows only dates
                // from "fechaMinimo" up to the item's current date. The placeholder also shows
                // "fecha".
                selectorFecha.SetBinding(RadDateTimePicker.DateProperty, new Binding("fecha"));
                selectorFecha.SetBinding(RadDateTimePicker.MaximumDateProperty, new Binding("fecha"));
                selectorFecha.SetBinding(RadDateTimePicker.MinimumDateProperty, new Binding("fechaMinimo"));
                selectorFecha.SetBinding(RadPickerBase.PlaceholderProperty, new Binding("fecha"));
                gridParametro.Children.Add(selectorFecha);

                var labelNombre = new Label
                {
                    FontSize = 15,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HorizontalTextAlignment = TextAlignment.Start,
                    TextColor = Color.White,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    VerticalTextAlignment = TextAlignment.Center
                };
                Grid.SetColumn(labelNombre, 2);
                labelNombre.SetBinding(Label.TextProperty, new Binding("nombre"));
                gridParametro.Children.Add(labelNombre);

                var entradaValor = new Entry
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
                Grid.SetColumn(entradaValor, 3);
                // An empty entry shows the item's "valorAntiguo" as a grey placeholder, while
                // typed text goes two-way into "valor".
                entradaValor.SetBinding(Entry.PlaceholderProperty, new Binding("valorAntiguo"));
                // The return-key parameter is the row's item itself; no ReturnCommand is bound in
                // this template.
                entradaValor.SetBinding(Entry.ReturnCommandParameterProperty, new Binding("."));
                entradaValor.SetBinding(Entry.TextProperty, new Binding("valor"));
                // Every row's entry reports each text change to the same page handler.
                entradaValor.TextChanged += activarGuardar;
                gridParametro.Children.Add(entradaValor);

                var botonValidar = new RadButton
                {
                    BackgroundColor = Color.FromHex("#36A884"),
                    BorderThickness = new Thickness(0),
                    FontSize = 15,
                    HeightRequest = 20,
                    Text = LangFile.Validar,
                    TextColor = Color.White
                };
                Grid.SetColumn(botonValidar, 4);
                // The row's BindingContext is the item, so this binding uses the list control as
                // its source to reach the page-level command. The command parameter below passes
                // the item being validated.
                botonValidar.SetBinding(Button.CommandProperty, new Binding("BindingContext.CommandValidarPolimero", source: listaParametros));
                botonValidar.SetBinding(Button.CommandParameterProperty, new Binding("."));
                // The button is enabled only while "guardarActivado" is true. When it is false,
                // the trigger below also lowers the opacity to 0.6 and replaces the text with the
                // "validated" string.
                botonValidar.SetBinding(VisualElement.IsEnabledProperty, new Binding("guardarActivado"));
                var disparadorValidado = new DataTrigger(typeof(RadButton))
                {
                    Binding = new Binding("guardarActivado"),
                    Value = false
                };
                disparadorValidado.Setters.Add(new Setter { Property = VisualElement.OpacityProperty, Value = 0.6 });
                disparadorValidado.Setters.Add(new Setter { Property = Button.TextProperty, Value = LangFile.Validado });
                disparadorValidado.Setters.Add(new Setter { Property = VisualElement.IsEnabledProperty, Value = false });
                botonValidar.Triggers.Add(disparadorValidado);
                gridParametro.Children.Add(botonValidar);

                gridFila.Children.Add(gridParametro);

                // VerticalOptions End in the one-unit second row draws a thin line below each
                // parameter.
                var separador = new BoxView
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.End,
                    Color = Color.FromHex("#3B4346")
                };
                Grid.SetRow(separador, 1);
                gridFila.Children.Add(separador);

                return gridFila;
            });
        }
    }
}
