/*
 * Builds in code the row layout for a Telerik RadListView: each row is a twelve-column grid placed
 * inside a RadBorder and wrapped in a ListViewTemplateCell. Labels, icons, entries and the combo
 * bind to properties of the row item, such as valor, toleranciaMin, editable and observacion. The
 * Sí/No buttons and the camera tap instead reach commands on the BindingContext of
 * RadList_ValoresPieza1, passing the row item as the parameter. Styles and border settings come
 * from ObtenerRecurso, which checks the page's resources before the application's. Text, focus and
 * selection events from the entry and combo are sent to handler methods of this partial class.
 */
using FendaFen.Portable.Idiomas;
using System;
using System.Collections.Generic;
using Telerik.XamarinForms.DataControls.ListView;
using Telerik.XamarinForms.Input;
using Telerik.XamarinForms.Primitives;
using Xamarin.Forms;

namespace FendaFen.Portable
{
    public partial class CalidadHistorico_cotas : ContentPage
    {
        /// <summary>
        /// Looks up a style or other resource by key. The page's own dictionary is searched first,
        /// so a page-level entry overrides an application-level entry with the same key.
        /// Application.Current.Resources is read with its indexer rather than TryGetValue, so a key
        /// found in neither dictionary is not turned into null here.
        /// </summary>
        private object ObtenerRecurso(string clave)
        {
            // Resources can be null when the page declares no dictionary, so it is checked before
            // TryGetValue is called.
            if (Resources != null && Resources.TryGetValue(clave, out object valor))
            {
                return valor;
            }

            return Application.Current.Resources[clave];
        }

        /// <summary>
        /// Builds a new visual tree on every call, so each row gets its own controls, bindings and
        /// event subscriptions. The object return type matches the Func&lt;object&gt; shape that
        /// DataTemplate's constructor takes.
        /// </summary>
        private object LoadDataTemplate()
        {
            // Star widths add up to 110, so each column gets weight/110 of the row. For example,
            // in a row 1100 units wide, column 0 (weight 5) gets 50 units and column 11 (weight
            // 15) gets 150. The columns hold, in order: critical icon, valor, icon, nominal,
            // tolerance min, tolerance max, utillaje name, serial combo, auxiliary measurement,
            // input, camera and observation.
            Grid grid_principal = new Grid()
            {
                StyleClass = new List<string> { "valores-listado-cont" },
                ColumnDefinitions =
                {
                    new ColumnDefinition {Width = new GridLength(5, GridUnitType.Star)},
                    new ColumnDefinition {Width = new GridLength(10, GridUnitType.Star)},
                    new ColumnDefinition {Width = new GridLength(5, GridUnitType.Star)},
                    new ColumnDefinition {Width = new GridLength(9, GridUnitType.Star)},
                    new ColumnDefinition {Width = new GridLength(7, GridUnitType.Star)},
                    new ColumnDefinition {Width = new GridLength(7, GridUnitType.Star)},
                    new ColumnDefinition {Width = new GridLength(14, GridUnitType.Star)},
                    new ColumnDefinition {Width = new GridLength(14, GridUnitType.Star)},
                    new ColumnDefinition {Width = new GridLength(5, GridUnitType.Star)},
                    new ColumnDefinition {Width = new GridLength(14, GridUnitType.Star)},
                    new ColumnDefinition {Width = new GridLength(5, GridUnitType.Star)},
                    new ColumnDefinition {Width = new GridLength(15, GridUnitType.Star)},
                }
            };

            // This red layer is added before the content, so it is drawn behind everything else.
            // Alpha 144 out of 255 leaves it partly transparent.
            Grid fondoRojo = new Grid()
            {
                BackgroundColor = Xamarin.Forms.Color.FromRgba(236, 55, 63, 144),
            };
            // It starts at column 0 and spans 11 columns, so it covers columns 0 to 10 and leaves
            // the observation column (11) uncoloured.
            Grid.SetColumnSpan(fondoRojo, 11);
            fondoRojo.SetBinding(VisualElement.IsVisibleProperty, "pintarRojo");
            grid_principal.Children.Add(fondoRojo);

            // The orange layer is bound on its own. If pintarRojo and pintarNaranja are both true,
            // orange, added later, is drawn over red.
            Grid fondoNaranja = new Grid()
            {
                BackgroundColor = Xamarin.Forms.Color.FromRgba(238, 134, 37, 144),
            };
            // Same 11-column span as the red layer, for the same reason.
            Grid.SetColumnSpan(fondoNaranja, 11);
            fondoNaranja.SetBinding(VisualElement.IsVisibleProperty, "pintarNaranja");
            grid_principal.Children.Add(fondoNaranja);

            //Icono TolImagen
            Image imagenCritico = new Image
            {
                Source = new FileImageSource { File = "exclamation.png" },
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Style = (Style)ObtenerRecurso("iconos-grid")
            };
            // The exclamation icon shows only when the item's critico is true. The wrapping grid
            // is what gets placed in column 0.
            imagenCritico.SetBinding(VisualElement.IsVisibleProperty, "critico");
            Grid gridCritico = new Grid()
            {
                Children = { imagenCritico }
            };
            Grid.SetColumn(gridCritico, 0);
            grid_principal.Children.Add(gridCritico);

            //Valor
            Label labelValor = new Label()
            {
                VerticalOptions = LayoutOptions.Center,
                TextColor = new Color(1, 1, 1, 1),
                FontSize = 20,
                HorizontalTextAlignment = TextAlignment.End,
                Margin = new Thickness(0, 15, 5, 15)
            };
            Grid.SetColumn(labelValor, 1);
            // Aligned to the end of its cell, so the value sits against the icon in column 2.
            labelValor.SetBinding(Label.TextProperty, "valor");
            grid_principal.Children.Add(labelValor);

            //SourceIcono
            Image imagenIcono = new Image
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Style = (Style)ObtenerRecurso("iconos-grid")
            };
            // The icon comes from the item's sourceIcono rather than a fixed file, unlike the
            // exclamation and camera icons.
            imagenIcono.SetBinding(Image.SourceProperty, "sourceIcono");
            Grid gridIcono = new Grid()
            {
                Children = { imagenIcono }
            };
            Grid.SetColumn(gridIcono, 2);
            grid_principal.Children.Add(gridIcono);

            //Valor Nominal
            Label labelValorNominal = new Label()
            {
                VerticalOptions = LayoutOptions.Center,
                TextColor = new Color(1, 1, 1, 1),
                FontSize = 20,
                HorizontalTextAlignment = TextAlignment.Start,
                Margin = new Thickness(0, 15, 5, 15)
            };
            Grid.SetColumn(labelValorNominal, 3);
            // The nominal value and both tolerances (columns 3 to 5) are start-aligned, unlike the
            // end-aligned valor.
            labelValorNominal.SetBinding(Label.TextProperty, "valorNominal");
            grid_principal.Children.Add(labelValorNominal);

            //ToleranciaMin
            Label labelToleranciaMin = new Label()
            {
                VerticalOptions = LayoutOptions.Center,
                TextColor = new Color(1, 1, 1, 1),
                FontSize = 20,
                HorizontalTextAlignment = TextAlignment.Start,
                Margin = new Thickness(0, 15, 5, 15)
            };
            Grid.SetColumn(labelToleranciaMin, 4);
            labelToleranciaMin.SetBinding(Label.TextProperty, "toleranciaMin");
            grid_principal.Children.Add(labelToleranciaMin);

            //ToleranciaMax
            Label labelToleranciaMax = new Label()
            {
                VerticalOptions = LayoutOptions.Center,
                TextColor = new Color(1, 1, 1, 1),
                FontSize = 20,
                HorizontalTextAlignment = TextAlignment.Start,
                Margin = new Thickness(0, 15, 5, 15)
            };
            Grid.SetColumn(labelToleranciaMax, 5);
            labelToleranciaMax.SetBinding(Label.TextProperty, "toleranciaMax");
            grid_principal.Children.Add(labelToleranciaMax);

            //Utillajes
            Label labelUtillajes = new Label()
            {
                VerticalOptions = LayoutOptions.Center,
                TextColor = new Color(1, 1, 1, 1),
                FontSize = 20,
                HorizontalTextAlignment = TextAlignment.End,
                Margin = new Thickness(0, 15, 5, 15)
            };
            Grid.SetColumn(labelUtillajes, 6);
            // Shows the tool name in column 6. The selectable serial numbers sit in the combo in
            // column 7 next to it.
            labelUtillajes.SetBinding(Label.TextProperty, "utillajeNombre");
            grid_principal.Children.Add(labelUtillajes);

            // Explicit values such as BackgroundColor and margin are set next to the resource
            // style and take precedence over it. DisplayMemberPath and both templates read nSerie
            // from each entry of listaSerieUtillajes.
            RadComboBox comboUtillaje = new RadComboBox
            {
                Margin = new Thickness(0, 0, 5, 0),
                IsClearButtonVisible = false,
                DisplayMemberPath = "nSerie",
                SelectionMode = ComboBoxSelectionMode.Single,
                Style = (Style)ObtenerRecurso("valores-listado_key_combo"),
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = new Xamarin.Forms.Color(0, 0, 0, 0.133333334028721),
                DropDownBackgroundColor = Xamarin.Forms.Color.FromRgb(27, 37, 49),
                ItemTemplate = new DataTemplate(() =>
                {
                    // Two equal star rows, with the label spanning both, keep the serial number
                    // centred across the whole height of each dropdown item.
                    Grid grid = new Grid()
                    {
                        RowDefinitions =
                        {
                            new RowDefinition{ Height = new GridLength(1, GridUnitType.Star) },
                            new RowDefinition{ Height = new GridLength(1, GridUnitType.Star) }
                        },
                        Margin = new Thickness(0, 0, 0, 0),
                        BackgroundColor = Xamarin.Forms.Color.FromRgba(232, 71, 77, 255)
                    };

                    Label text = new Label
                    {
                        FontSize = 20,
                        TextColor = Xamarin.Forms.Color.White,
                        VerticalOptions = LayoutOptions.Center,
                        HorizontalOptions = LayoutOptions.Start,
                        HorizontalTextAlignment = TextAlignment.Start
                    };
                    text.SetBinding(Label.TextProperty, "nSerie");

                    grid.Children.Add(text, 0, 0);
                    Grid.SetRowSpan(text, 2);

                    return grid;
                }),
                SelectedItemTemplate = new DataTemplate(() =>
                {
                    // The closed combo shows only a bare label with the chosen serial, without the
                    // red item background.
                    Label text = new Label
                    {
                        FontSize = 20,
                        TextColor = Xamarin.Forms.Color.White,
                        VerticalOptions = LayoutOptions.Center,
                        HorizontalOptions = LayoutOptions.Start,
                        HorizontalTextAlignment = TextAlignment.Start
                    };
                    text.SetBinding(Label.TextProperty, "nSerie");

                    return text;
                }),
            };
            // Items come from the row's listaSerieUtillajes, and the selection is bound to
            // NSerieUtillajeSeleccionado on the same item. editable controls whether it can be
            // changed, and tieneNSerieUtillaje hides the whole combo.
            comboUtillaje.SetBinding(RadComboBox.ItemsSourceProperty, "listaSerieUtillajes");
            // The selection handler is attached once per built row, because a new combo is created
            // on every template call.
            comboUtillaje.SelectionChanged += handle_dropdown_utillaje;
            comboUtillaje.SetBinding(RadComboBox.SelectedItemProperty, "NSerieUtillajeSeleccionado");
            comboUtillaje.SetBinding(VisualElement.IsEnabledProperty, "editable");
            comboUtillaje.SetBinding(VisualElement.IsVisibleProperty, "tieneNSerieUtillaje");

            Grid gridUtillaje = new Grid
            {
                Children = { comboUtillaje }
            };
            Grid.SetColumn(gridUtillaje, 7);
            grid_principal.Children.Add(gridUtillaje);

            //Medicion_aux
            Label labelMedicionAux = new Label()
            {
                VerticalOptions = LayoutOptions.Center,
                TextColor = new Color(1, 1, 1, 1),
                FontSize = 20,
                HorizontalTextAlignment = TextAlignment.End,
                Margin = new Thickness(0, 15, 5, 15)
            };
            Grid.SetColumn(labelMedicionAux, 8);
            labelMedicionAux.SetBinding(Label.TextProperty, "medicionAux");
            // The auxiliary measurement shows only when mostrarValoresFueraLimites is true.
            labelMedicionAux.SetBinding(VisualElement.IsVisibleProperty, "mostrarValoresFueraLimites");
            grid_principal.Children.Add(labelMedicionAux);

            //Entry
            RadEntry entryValor = new RadEntry
            {
                TextColor = Xamarin.Forms.Color.White,
                Keyboard = Keyboard.Numeric,
                Style = (Style)ObtenerRecurso("valores-listado_key_entry"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalOptions = LayoutOptions.Center,
                BorderStyle = (BorderStyle)ObtenerRecurso("border-entry_key"),
                BackgroundColor = new Xamarin.Forms.Color(0, 0, 0, 0.2),
                Margin = new Thickness(5),
            };
            // Column 0 here refers to gridEntrada, not the main grid. The numeric entry and the
            // Sí/No buttons share that one cell, and TipoValorNumerico or TipoValorBooleano
            // decides which one is visible.
            Grid.SetColumn(entryValor, 0);
            entryValor.SetBinding(VisualElement.IsVisibleProperty, "TipoValorNumerico");
            // The typed measurement goes to medicionResponsable. Input is enabled by
            // esFuncionEnabled, not by editable as with the other inputs.
            entryValor.SetBinding(RadEntry.TextProperty, "medicionResponsable");
            entryValor.SetBinding(VisualElement.IsEnabledProperty, "esFuncionEnabled");
            // Every text change and every loss of focus is passed to the page's check handlers.
            entryValor.TextChanged += ValueChangeCheck;
            entryValor.Unfocused += FocusOutCheck;

            RadButton btnSi = new RadButton
            {
                StyleId = "Btn_Si",
                Margin = new Thickness(5),
                Text = FendaFen.Portable.Idiomas.LangFile.Si,
                BackgroundColor = new Xamarin.Forms.Color(0, 0, 0, 0.2),
                Triggers =
                {
                    new DataTrigger(typeof(RadButton))
                    {
                        // When Checkeado matches "True" the button turns green. When it matches
                        // "False" it turns #33000000, where 0x33 = 51 and 51/255 = 0.2, the same
                        // translucent black as the starting background. If neither trigger
                        // matches, the initial 0.2-alpha background stays.
                        Binding = new Binding("Checkeado"),
                        Value = "True",
                        Setters = {
                            new Setter { Property = VisualElement.BackgroundColorProperty, Value = Xamarin.Forms.Color.FromHex("#36A884") }
                        }
                    },
                    new DataTrigger(typeof(RadButton))
                    {
                        Binding = new Binding("Checkeado"),
                        Value = "False",
                        Setters = {
                            new Setter { Property = VisualElement.BackgroundColorProperty, Value = Xamarin.Forms.Color.FromHex("#33000000") }
                        }
                    }
                }
            };
            Grid.SetRow(btnSi, 0);
            Grid.SetColumn(btnSi, 0);
            // The row's BindingContext is the item, so the page-level command is reached through
            // the list control's BindingContext. The "." binding passes the row item itself as the
            // parameter.
            btnSi.SetBinding(Button.CommandProperty, new Binding("BindingContext.CSiClicked", source: RadList_ValoresPieza1));
            btnSi.SetBinding(Button.CommandParameterProperty, new Binding("."));
            // Both buttons are locked by editable, the same flag that locks the combo and the
            // observation entry.
            btnSi.SetBinding(VisualElement.IsEnabledProperty, new Binding("editable"));

            RadButton btnNo = new RadButton
            {
                Margin = new Thickness(5),
                Text = FendaFen.Portable.Idiomas.LangFile.No,
                BackgroundColor = new Xamarin.Forms.Color(0, 0, 0, 0.2),
                Triggers =
                {
                    new DataTrigger(typeof(RadButton))
                    {
                        // These triggers are the reverse of Sí: pink-red when Checkeado matches
                        // "False" and translucent black when it matches "True", so at most one of
                        // the two buttons is highlighted.
                        Binding = new Binding("Checkeado"),
                        Value = "False",
                        Setters = {
                            new Setter { Property = VisualElement.BackgroundColorProperty, Value = Xamarin.Forms.Color.FromHex("#f16a72") }
                        }
                    },
                    new DataTrigger(typeof(RadButton))
                    {
                        Binding = new Binding("Checkeado"),
                        Value = "True",
                        Setters = {
                            new Setter { Property = VisualElement.BackgroundColorProperty, Value = Xamarin.Forms.Color.FromHex("#33000000") }
                        }
                    }
                }
            };
            Grid.SetRow(btnNo, 0);
            Grid.SetColumn(btnNo, 1);
            // Same pattern as Sí, but it runs CNoClicked.
            btnNo.SetBinding(Button.CommandProperty, new Binding("BindingContext.CNoClicked", source: RadList_ValoresPieza1));
            btnNo.SetBinding(Button.CommandParameterProperty, new Binding("."));
            btnNo.SetBinding(VisualElement.IsEnabledProperty, new Binding("editable"));

            // One fixed 58-unit row, with Sí in column 0 and No in column 1 side by side, centred
            // in the input cell.
            Grid gridBooleano = new Grid
            {
                RowDefinitions = {
                    new RowDefinition{ Height = new GridLength(58)}
                },
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Children = { btnSi, btnNo }
            };
            Grid.SetColumn(gridBooleano, 0);
            // Shown only for boolean-type values, and placed in the same cell as the numeric
            // entry.
            gridBooleano.SetBinding(VisualElement.IsVisibleProperty, "TipoValorBooleano");

            Grid gridEntrada = new Grid
            {
                Children = { entryValor, gridBooleano }
            };
            // The shared input cell goes into column 9 of the main grid.
            Grid.SetColumn(gridEntrada, 9);
            grid_principal.Children.Add(gridEntrada);

            //Observacion
            TapGestureRecognizer tapImagen = new TapGestureRecognizer()
            {
                NumberOfTapsRequired = 1,
            };
            // A single tap runs CImage_Handler from the list's BindingContext, with the row item
            // as the parameter.
            tapImagen.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.CImage_Handler", source: RadList_ValoresPieza1));
            tapImagen.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));

            Image imagenCamara = new Image
            {
                Source = new FileImageSource { File = "camaraicono.png" },
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                Style = (Style)ObtenerRecurso("iconos-grid"),
                HeightRequest = 50
            };

            StackLayout stackImagen = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Children = { imagenCamara }
            };
            // The recognizer is attached to the StackLayout, not the image, so the tap works on
            // the whole container.
            stackImagen.GestureRecognizers.Add(tapImagen);
            Grid.SetColumn(stackImagen, 10);
            // The camera cell shows only when the item's dejaImagen is true.
            stackImagen.SetBinding(VisualElement.IsVisibleProperty, "dejaImagen");
            grid_principal.Children.Add(stackImagen);

            RadEntry entryObservacion = new RadEntry
            {
                TextColor = Xamarin.Forms.Color.White,
                Style = (Style)ObtenerRecurso("valores-listado_key_entry"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalOptions = LayoutOptions.Center,
                BorderStyle = (BorderStyle)ObtenerRecurso("border-entry_key"),
                BackgroundColor = new Xamarin.Forms.Color(0, 0, 0, 0.2),
                Margin = new Thickness(5, 5, 10, 5),
            };
            // The observation text binds to observacion and is enabled by editable. Its wider
            // right margin of 10 keeps it away from the row's right edge.
            entryObservacion.SetBinding(RadEntry.TextProperty, "observacion");
            entryObservacion.SetBinding(VisualElement.IsEnabledProperty, new Binding("editable"));

            Grid gridObservacion = new Grid
            {
                Children = { entryObservacion }
            };
            // Column 11 lies outside the 11-column span of the red and orange layers, so the
            // observation cell never gets their colour.
            Grid.SetColumn(gridObservacion, 11);
            grid_principal.Children.Add(gridObservacion);

            // Zero thickness and corner radius make this a plain rectangular background, with
            // alpha 153 (0.6). Its bottom margin of 5 leaves a gap between rows.
            RadBorder borde = new RadBorder
            {
                BackgroundColor = Xamarin.Forms.Color.FromRgba(49, 49, 57, 153),
                Margin = new Thickness(5, 0, 5, 5),
                BorderThickness = new Thickness(0),
                CornerRadius = new Thickness(0),
                Content = grid_principal
            };

            // The cell type expected by RadListView templates wraps the bordered grid as its View.
            return new ListViewTemplateCell
            {
                View = borde
            };
        }
    }
}
