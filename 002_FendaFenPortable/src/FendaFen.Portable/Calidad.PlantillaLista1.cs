/*
 * Builds in code the row cell for the first list of part values: a rounded border around a
 * 14-column grid. The grid's labels, inputs, icons and buttons bind to the row item, while a few
 * visibility flags and four column widths bind to the BindingContext of main instead. Small
 * helpers make the repeated labels and triggers, and ObtenerRecurso resolves styles from the page
 * first and the application second. Input events go to the page's handlers, and each cell gets its
 * own name scope so those handlers can find the row's controls by name.
 */
using FendaFen.Portable.Auxiliares;
using FendaFen.Portable.Idiomas;
using FendaFen.Portable.ViewModels.Calidad;
using System;
using System.Collections.Generic;
using Telerik.XamarinForms.DataControls.ListView;
using Telerik.XamarinForms.Input;
using Telerik.XamarinForms.Primitives;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace FendaFen.Portable
{
    public partial class Calidad : ContentPage
    {
        /// <summary>
        /// Runs once for each cell the list creates, so every cell gets its own controls and
        /// triggers. The only things shared between rows are the column converter and main, which
        /// is the binding source for page-wide flags.
        /// </summary>
        private ListViewTemplateCell CrearCeldaValoresPieza1()
        {
            var celda = new ListViewTemplateCell();

            var borde = new RadBorder
            {
                Margin = new Thickness(5, 0, 5, 5),
                BackgroundColor = Color.FromHex("#232C3D"),
                BorderThickness = new Thickness(0),
                CornerRadius = new Thickness(10)
            };

            var grid = new Grid { StyleClass = new List<string> { "valores-listado-cont" } };

            // Fetched once and shared by the four variable columns; a key found in neither
            // dictionary throws here, before any column is made.
            var convertidorColumnas = (IValueConverter)ObtenerRecurso("convertirGridLengthColumnas");

            // Fixed proportional width: the ten fixed columns add up to 70 stars, so if the
            // variable columns took no width, a 7-star column would get 7/70, or 10%, of the row.
            ColumnDefinition Columna(double estrellas)
            {
                return new ColumnDefinition { Width = new GridLength(estrellas, GridUnitType.Star) };
            }

            // The width is bound to a path on main through convertidorColumnas, so changing that
            // page flag resizes the column in every row at once without rebuilding the cells.
            ColumnDefinition ColumnaVariable(string ruta)
            {
                var columna = new ColumnDefinition();
                columna.SetBinding(ColumnDefinition.WidthProperty, new Binding(ruta, converter: convertidorColumnas, source: main));
                return columna;
            }

            // Column order fixes the indices used by SetColumn below: 0 is id and critical icon, 1
            // value, 2 icon, 3-5 nominal and tolerances, 6-9 the optional fields, 10 the input, 11
            // the decimals switch, 12 document, 13 photo.
            grid.ColumnDefinitions.Add(Columna(5));
            grid.ColumnDefinitions.Add(Columna(10));
            grid.ColumnDefinitions.Add(Columna(5));
            grid.ColumnDefinitions.Add(Columna(7));
            grid.ColumnDefinitions.Add(Columna(7));
            grid.ColumnDefinitions.Add(Columna(7));
            grid.ColumnDefinitions.Add(ColumnaVariable("BindingContext.UtillajeVisible_Tab1"));
            grid.ColumnDefinitions.Add(ColumnaVariable("BindingContext.NSerieUtillajeVisible_Tab1"));
            grid.ColumnDefinitions.Add(ColumnaVariable("BindingContext.CantPiezasRevisarVisible"));
            grid.ColumnDefinitions.Add(ColumnaVariable("BindingContext.ImportanciaCaracteristicaVisible"));
            grid.ColumnDefinitions.Add(Columna(10));
            grid.ColumnDefinitions.Add(Columna(7));
            grid.ColumnDefinitions.Add(Columna(7));
            grid.ColumnDefinitions.Add(Columna(5));

            // Rows whose EsCotaActual matches "False" are dimmed to 60% opacity and the grid
            // itself is disabled.
            var cotaNoActual = new DataTrigger(typeof(Grid)) { Binding = new Binding("EsCotaActual"), Value = "False" };
            cotaNoActual.Setters.Add(new Setter { Property = VisualElement.OpacityProperty, Value = 0.6 });
            cotaNoActual.Setters.Add(new Setter { Property = VisualElement.IsEnabledProperty, Value = false });
            grid.Triggers.Add(cotaNoActual);

            // Full-width colour layers are added before the content so they render beneath it;
            // when pintarRojo and pintarNaranja are both true, the orange layer, added later,
            // covers the red one.
            var fondoRojo = new Grid { BackgroundColor = Color.FromHex("#F35049") };
            Grid.SetColumnSpan(fondoRojo, 14);
            fondoRojo.SetBinding(VisualElement.IsVisibleProperty, new Binding("pintarRojo"));
            grid.Children.Add(fondoRojo);

            var fondoNaranja = new Grid { BackgroundColor = Color.FromHex("#EE8625") };
            Grid.SetColumnSpan(fondoNaranja, 14);
            fondoNaranja.SetBinding(VisualElement.IsVisibleProperty, new Binding("pintarNaranja"));
            grid.Children.Add(fondoNaranja);

            // Hidden carrier of the row id, kept for lookup under the name "id" registered below.
            var etiquetaId = new Label { IsVisible = false };
            Grid.SetColumn(etiquetaId, 0);
            etiquetaId.SetBinding(Label.TextProperty, new Binding("idOFs_Operaciones_Valor"));
            grid.Children.Add(etiquetaId);

            // Warning icon in column 0, shown only while the row's critico is true.
            var imagenCritico = new Image
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Source = "exclamation.png",
                Style = (Style)ObtenerRecurso("iconos-grid")
            };
            Grid.SetColumn(imagenCritico, 0);
            imagenCritico.SetBinding(VisualElement.IsVisibleProperty, new Binding("critico"));
            grid.Children.Add(imagenCritico);

            // Read-only text cells; CrearEtiquetaValor applies the shared label style and binds
            // Text to the given path.
            var etiquetaValor = CrearEtiquetaValor(1, LayoutOptions.Center, "valor");
            grid.Children.Add(etiquetaValor);

            var contenedorIcono = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(contenedorIcono, 2);
            var imagenIcono = new Image { Style = (Style)ObtenerRecurso("iconos-grid") };
            imagenIcono.SetBinding(Image.SourceProperty, new Binding("imagenIcono64"));
            contenedorIcono.Children.Add(imagenIcono);
            grid.Children.Add(contenedorIcono);

            var etiquetaValorNominal = CrearEtiquetaValor(3, LayoutOptions.End, "valorNominal");
            grid.Children.Add(etiquetaValorNominal);

            var etiquetaToleranciaMin = CrearEtiquetaValor(4, LayoutOptions.End, "toleranciaMin");
            grid.Children.Add(etiquetaToleranciaMin);

            var etiquetaToleranciaMax = CrearEtiquetaValor(5, LayoutOptions.End, "toleranciaMax");
            grid.Children.Add(etiquetaToleranciaMax);

            // Visibility follows the same page flag on main that drives column 6's width, so the
            // label and the column appear and disappear together.
            var etiquetaUtillaje = CrearEtiquetaValor(6, LayoutOptions.Center, "utillajeNombre");
            etiquetaUtillaje.SetBinding(VisualElement.IsVisibleProperty, new Binding("BindingContext.UtillajeVisible_Tab1", source: main));
            grid.Children.Add(etiquetaUtillaje);

            // Serial-number picker for the tooling. Each item shows its nSerie, and both templates
            // come from the page's serial templates through CrearPlantillaSerieUtillaje and
            // CrearPlantillaSerieUtillajeSeleccionada.
            var comboSerieUtillaje = new RadComboBox
            {
                BackgroundColor = Color.FromHex("#22000000"),
                DisplayMemberPath = "nSerie",
                DropDownBackgroundColor = Color.FromHex("#1B2531"),
                IsClearButtonVisible = false,
                SelectionMode = ComboBoxSelectionMode.Single,
                Style = (Style)ObtenerRecurso("valores-listado_key_combo"),
                VerticalOptions = LayoutOptions.Center,
                ItemTemplate = new DataTemplate(CrearPlantillaSerieUtillaje),
                SelectedItemTemplate = new DataTemplate(CrearPlantillaSerieUtillajeSeleccionada)
            };
            Grid.SetColumn(comboSerieUtillaje, 7);
            // Unlike its neighbours, this visibility comes from the row's mostrarUtillaje, not
            // from a page flag, so column 7 can keep its width while the combo is hidden in some
            // rows.
            comboSerieUtillaje.SetBinding(VisualElement.IsVisibleProperty, new Binding("mostrarUtillaje"));
            comboSerieUtillaje.SetBinding(RadComboBox.ItemsSourceProperty, new Binding("serieUtillaje"));
            // TwoWay writes the chosen index back into the row's selectedIndex; combobox_Change1
            // also receives each SelectionChanged.
            comboSerieUtillaje.SetBinding(RadComboBox.SelectedIndexProperty, new Binding("selectedIndex", BindingMode.TwoWay));
            comboSerieUtillaje.SelectionChanged += combobox_Change1;
            grid.Children.Add(comboSerieUtillaje);

            // As with column 6, these labels share their page flag with their column's width.
            var etiquetaCantPiezas = CrearEtiquetaValor(8, LayoutOptions.Center, "cantPiezasRevisar");
            etiquetaCantPiezas.SetBinding(VisualElement.IsVisibleProperty, new Binding("BindingContext.CantPiezasRevisarVisible", source: main));
            grid.Children.Add(etiquetaCantPiezas);

            var etiquetaImportancia = CrearEtiquetaValor(9, LayoutOptions.Center, "importanciaCaracteristica");
            etiquetaImportancia.SetBinding(VisualElement.IsVisibleProperty, new Binding("BindingContext.ImportanciaCaracteristicaVisible", source: main));
            grid.Children.Add(etiquetaImportancia);

            // Column 10 stacks three alternative inputs: numeric, text and yes/no. The row's
            // tipoValorNumerico, tipoValorTexto and tipoValorBooleano decide which one shows, and
            // all of them bind to the same Medicion value.
            var entradaNumerica = new RadEntry
            {
                Margin = new Thickness(5),
                BackgroundColor = Color.FromHex("#33000000"),
                BorderStyle = (Telerik.XamarinForms.Input.BorderStyle)ObtenerRecurso("border-entry_key"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                Keyboard = Keyboard.Numeric,
                Style = (Style)ObtenerRecurso("valores-listado_key_entry"),
                StyleClass = new List<string> { "lista1" },
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(entradaNumerica, 10);
            // Only the numeric entry reports Completed, TextChanged and Unfocused to the page's
            // check handlers; the text entry has none.
            entradaNumerica.Completed += ValueCompleteCheck;
            entradaNumerica.SetBinding(VisualElement.IsEnabledProperty, new Binding("esFuncionEnabled"));
            entradaNumerica.SetBinding(VisualElement.IsVisibleProperty, new Binding("tipoValorNumerico"));
            entradaNumerica.SetBinding(RadEntry.TextProperty, new Binding("Medicion"));
            entradaNumerica.TextChanged += ValueChangeCheck;
            entradaNumerica.Unfocused += FocusOutCheck;
            // Each entry gets its own trigger from a separate CrearBloqueoDesdeMaquina call, which
            // disables the entry while the row's desdeMaquina matches "true".
            entradaNumerica.Triggers.Add(CrearBloqueoDesdeMaquina());
            grid.Children.Add(entradaNumerica);

            var entradaTexto = new RadEntry
            {
                BackgroundColor = Color.FromHex("#33000000"),
                Margin = new Thickness(5),
                BorderStyle = (Telerik.XamarinForms.Input.BorderStyle)ObtenerRecurso("border-entry_key"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                Keyboard = Keyboard.Text,
                Style = (Style)ObtenerRecurso("valores-listado_key_entry"),
                StyleClass = new List<string> { "lista2" },
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(entradaTexto, 10);
            entradaTexto.SetBinding(VisualElement.IsEnabledProperty, new Binding("esFuncionEnabled"));
            entradaTexto.SetBinding(VisualElement.IsVisibleProperty, new Binding("tipoValorTexto"));
            // The text entry binds Medicion explicitly as TwoWay, so typed text goes straight back
            // to the row without running the numeric checks.
            entradaTexto.SetBinding(RadEntry.TextProperty, new Binding("Medicion", BindingMode.TwoWay));
            entradaTexto.Triggers.Add(CrearBloqueoDesdeMaquina());
            grid.Children.Add(entradaTexto);

            var gridBooleano = new Grid
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(gridBooleano, 10);
            gridBooleano.SetBinding(VisualElement.IsVisibleProperty, new Binding("tipoValorBooleano"));
            // A single fixed row, 58 units high, holds both buttons side by side: Si in column 0
            // and No in column 1.
            gridBooleano.RowDefinitions.Add(new RowDefinition { Height = new GridLength(58) });

            var botonSi = new RadButton
            {
                Margin = new Thickness(5),
                BackgroundColor = Color.FromHex("#33000000"),
                CommandParameter = "1",
                Text = LangFile.Si
            };
            Grid.SetRow(botonSi, 0);
            Grid.SetColumn(botonSi, 0);
            botonSi.Clicked += Btn_Si_Clicked;
            // Colours follow checkeado. "True" turns Si green and leaves No plain, and "False"
            // turns No red and leaves Si plain. Any other value, null included, matches neither
            // trigger, so both buttons keep the base colour.
            botonSi.Triggers.Add(CrearColorCheckeado("True", Color.FromHex("#36A884")));
            botonSi.Triggers.Add(CrearColorCheckeado("False", Color.FromHex("#33000000")));
            gridBooleano.Children.Add(botonSi);

            var botonNo = new RadButton
            {
                Margin = new Thickness(5),
                BackgroundColor = Color.FromHex("#33000000"),
                CommandParameter = "1",
                Text = LangFile.No
            };
            Grid.SetRow(botonNo, 0);
            Grid.SetColumn(botonNo, 1);
            botonNo.Clicked += Btn_No_Clicked;
            botonNo.Triggers.Add(CrearColorCheckeado("False", Color.FromHex("#f16a72")));
            botonNo.Triggers.Add(CrearColorCheckeado("True", Color.FromHex("#33000000")));
            gridBooleano.Children.Add(botonNo);

            grid.Children.Add(gridBooleano);

            var interruptorDecimales = new Switch
            {
                HorizontalOptions = LayoutOptions.Center,
                Style = (Style)ObtenerRecurso("switch_key"),
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(interruptorDecimales, 11);
            // Two-way switch for inputarSoloDecimales, shown only alongside the numeric entry
            // because it shares the tipoValorNumerico visibility.
            interruptorDecimales.SetBinding(Switch.IsToggledProperty, new Binding("inputarSoloDecimales", BindingMode.TwoWay));
            interruptorDecimales.SetBinding(VisualElement.IsVisibleProperty, new Binding("tipoValorNumerico"));
            grid.Children.Add(interruptorDecimales);

            var contenedorDocumento = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            // Static document icon with no binding and no gesture attached.
            Grid.SetColumn(contenedorDocumento, 12);
            contenedorDocumento.Children.Add(new Image
            {
                Source = "documentoicono.png",
                Style = (Style)ObtenerRecurso("iconos-grid")
            });
            grid.Children.Add(contenedorDocumento);

            var contenedorFoto = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(contenedorFoto, 13);
            contenedorFoto.SetBinding(VisualElement.IsVisibleProperty, new Binding("dejaImagen"));
            var toqueFoto = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            // The tap runs CImage_Handler from the list's BindingContext, not from the row's, and
            // passes the row item itself (path ".") as the parameter, so one page-level command
            // serves every row.
            toqueFoto.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.CImage_Handler", source: RadList_ValoresPieza1));
            toqueFoto.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            contenedorFoto.GestureRecognizers.Add(toqueFoto);

            var imagenCamara = new Image
            {
                Source = "camaraicono.png",
                Style = (Style)ObtenerRecurso("iconos-grid")
            };
            // Swaps the camera icon for imagenicono.png while tieneFoto matches "true"; otherwise
            // camaraicono.png stays.
            var conFoto = new DataTrigger(typeof(Image)) { Binding = new Binding("tieneFoto"), Value = "true" };
            conFoto.Setters.Add(new Setter { Property = Image.SourceProperty, Value = ImageSource.FromFile("imagenicono.png") });
            imagenCamara.Triggers.Add(conFoto);
            contenedorFoto.Children.Add(imagenCamara);
            grid.Children.Add(contenedorFoto);

            borde.Content = grid;
            celda.View = borde;

            // Each cell gets its own name scope, so the same names can be registered in every row
            // without clashing, and handlers can look up controls within one cell.
            var nombres = new NameScope();
            NameScope.SetNameScope(celda, nombres);

            // Registers a control under the name and copies the name into StyleId only when no
            // StyleId is set, so an existing one is kept.
            void Registrar(string nombre, Element elemento)
            {
                ((INameScope)nombres).RegisterName(nombre, elemento);
                if (elemento.StyleId == null)
                    elemento.StyleId = nombre;
            }

            Registrar("id", etiquetaId);
            // Label_Id_Value is registered for the critical icon image, while the id label is
            // registered as "id".
            Registrar("Label_Id_Value", imagenCritico);
            Registrar("Label_Valor_Value", etiquetaValor);
            Registrar("Label_ValorNominal_Value", etiquetaValorNominal);
            Registrar("Label_ToleranciaMin_Value", etiquetaToleranciaMin);
            Registrar("Label_ToleranciaMax_Value", etiquetaToleranciaMax);
            Registrar("Label_Utillaje_Value", etiquetaUtillaje);
            Registrar("Label_CantPiezasRevisar_Value", etiquetaCantPiezas);
            Registrar("Label_ImportanciaCaracteristica_Value", etiquetaImportancia);
            Registrar("Btn_Si", botonSi);
            Registrar("Btn_No", botonNo);

            return celda;
        }

        /// <summary>
        /// Shared factory for the read-only labels: it places the label in the given column,
        /// centres it vertically, applies the list label style and binds Text to ruta on the row
        /// item.
        /// </summary>
        private Label CrearEtiquetaValor(int columna, LayoutOptions horizontal, string ruta)
        {
            var etiqueta = new Label
            {
                HorizontalOptions = horizontal,
                VerticalOptions = LayoutOptions.Center,
                Style = (Style)ObtenerRecurso("valores-listado_key"),
                StyleClass = new List<string> { "valores-listado" }
            };
            Grid.SetColumn(etiqueta, columna);
            etiqueta.SetBinding(Label.TextProperty, new Binding(ruta));
            return etiqueta;
        }

        /// <summary>
        /// Returns a new trigger on each call that disables a RadEntry while its row's desdeMaquina
        /// matches "true".
        /// </summary>
        private static DataTrigger CrearBloqueoDesdeMaquina()
        {
            var desdeMaquina = new DataTrigger(typeof(RadEntry)) { Binding = new Binding("desdeMaquina"), Value = "true" };
            desdeMaquina.Setters.Add(new Setter { Property = VisualElement.IsEnabledProperty, Value = false });
            return desdeMaquina;
        }

        /// <summary>
        /// Returns a new trigger on each call that sets a button's background to color while the
        /// row's checkeado matches valor; CrearCeldaValoresPieza1 gives each button two of them.
        /// </summary>
        private static DataTrigger CrearColorCheckeado(string valor, Color color)
        {
            var checkeado = new DataTrigger(typeof(RadButton)) { Binding = new Binding("checkeado"), Value = valor };
            checkeado.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = color });
            return checkeado;
        }

        /// <summary>
        /// Page resources win over application ones. A key missing from both makes the application
        /// dictionary's indexer throw, and a value of the wrong type makes the caller's cast throw.
        /// </summary>
        private object ObtenerRecurso(string clave)
        {
            if (Resources != null && Resources.TryGetValue(clave, out object valor))
                return valor;
            return Application.Current.Resources[clave];
        }
    }
}
