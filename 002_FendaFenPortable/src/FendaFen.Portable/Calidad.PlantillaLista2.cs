/*
 * Builds, in code, the row view for each item of a Telerik list on the Calidad page: a rounded
 * border around a 14-column grid. Most controls bind to the row item's properties (values,
 * tolerances, icons, the measurement and its input type). Some column widths and label
 * visibilities bind instead through the element named "main" to the page's binding context, so one
 * page-level flag changes every row at once. Column 10 holds three alternative inputs (numeric
 * entry, text entry, yes/no buttons), each shown by its own flag on the item. User actions reach
 * the page through handlers on root, which must hold the page before LoadDataTemplate runs.
 */
using System.Collections.Generic;
using FendaFen.Portable.Idiomas;
using Telerik.XamarinForms.Input;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace FendaFen.Portable
{
    public partial class Calidad : ContentPage
    {
        private sealed partial class ValorCellTemplate
        {
            /// <summary>
            /// Called by the DataTemplate each time the list needs a new cell, so every row gets
            /// its own controls and its own name scope. The returned ListViewTemplateCell wraps
            /// border → grid → all row controls.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var cell = new Telerik.XamarinForms.DataControls.ListView.ListViewTemplateCell();
                // A fresh scope per cell keeps names such as "id" or "Btn_Si" from clashing
                // between rows, since every row registers the same names.
                INameScope nameScope = new NameScope();
                NameScope.SetNameScope(cell, nameScope);

                // Bindings whose source is this element and whose path starts with
                // "BindingContext." read the page's view model rather than the row item.
                object mainReference = root.FindByName("main");
                // Shared as the resting background of both yes/no buttons and as the colour the
                // checkeado triggers fall back to.
                var translucentBlack = new Color(0d, 0d, 0d, 0.20000000298023224);

                var border = new Telerik.XamarinForms.Primitives.RadBorder
                {
                    Margin = new Thickness(5d, 0d, 5d, 5d),
                    BackgroundColor = new Color(0.13725490868091583, 0.1725490242242813, 0.239215686917305, 1d)
                };
                border.SetValue(Telerik.XamarinForms.Primitives.RadBorder.BorderThicknessProperty, new Thickness(0d));
                border.SetValue(Telerik.XamarinForms.Primitives.RadBorder.CornerRadiusProperty, new Thickness(10d));

                var grid = new Grid();
                grid.StyleClass = new List<string> { "valores-listado-cont" };

                // Columns 0–5 have fixed star weights 5, 10, 5, 7, 7, 7. Columns 6–9 are bound
                // below, and columns 10–13 weigh 10, 7, 7, 5, giving 14 columns in all. The fixed
                // weights sum to 70, so if the four bound columns take no width, column 10 gets
                // 10/70 of the row.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(7, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(7, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(7, GridUnitType.Star) });

                // Column 6. Its width follows the page flag UtillajeVisible_Tab2 through the
                // convertirGridLengthColumnas converter, so hiding the tool column collapses its
                // space for every row.
                var utillajeColumn = new ColumnDefinition();
                utillajeColumn.SetBinding(ColumnDefinition.WidthProperty,
                    new Binding("BindingContext.UtillajeVisible_Tab2",
                        converter: (IValueConverter)FindResource("convertirGridLengthColumnas"), source: mainReference));
                grid.ColumnDefinitions.Add(utillajeColumn);

                // Column 7, where the serial-number combo box sits, sized by the page flag
                // NSerieUtillajeVisible_Tab2.
                var nSerieColumn = new ColumnDefinition();
                nSerieColumn.SetBinding(ColumnDefinition.WidthProperty,
                    new Binding("BindingContext.NSerieUtillajeVisible_Tab2",
                        converter: (IValueConverter)FindResource("convertirGridLengthColumnas"), source: mainReference));
                grid.ColumnDefinitions.Add(nSerieColumn);

                // Column 8, sized by CantPiezasRevisarVisible; the label placed there binds its
                // visibility to the same flag.
                var cantPiezasColumn = new ColumnDefinition();
                cantPiezasColumn.SetBinding(ColumnDefinition.WidthProperty,
                    new Binding("BindingContext.CantPiezasRevisarVisible",
                        converter: (IValueConverter)FindResource("convertirGridLengthColumnas"), source: mainReference));
                grid.ColumnDefinitions.Add(cantPiezasColumn);

                // Column 9, sized by ImportanciaCaracteristicaVisible, matching the visibility of
                // the label in that column.
                var importanciaColumn = new ColumnDefinition();
                importanciaColumn.SetBinding(ColumnDefinition.WidthProperty,
                    new Binding("BindingContext.ImportanciaCaracteristicaVisible",
                        converter: (IValueConverter)FindResource("convertirGridLengthColumnas"), source: mainReference));
                grid.ColumnDefinitions.Add(importanciaColumn);

                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(7, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(7, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) });

                // Rows whose item is not the current dimension are dimmed to 0.6 opacity and
                // disabled as a whole, which also blocks input in every child control.
                var cotaTrigger = new DataTrigger(typeof(Grid)) { Binding = new Binding("EsCotaActual"), Value = "False" };
                cotaTrigger.Setters.Add(new Setter { Property = VisualElement.OpacityProperty, Value = 0.6 });
                cotaTrigger.Setters.Add(new Setter { Property = VisualElement.IsEnabledProperty, Value = false });
                grid.Triggers.Add(cotaTrigger);

                // Added before the other children so it draws behind them. Spanning 14 columns
                // covers the whole row, and it shows only while the item's pintarRojo is true.
                var rojoBackground = new Grid { BackgroundColor = new Color(0.9529411792755127, 0.3137255012989044, 0.2862745225429535, 1d) };
                Grid.SetColumnSpan(rojoBackground, 14);
                rojoBackground.SetBinding(VisualElement.IsVisibleProperty, "pintarRojo");
                grid.Children.Add(rojoBackground);

                // Same layering as the previous background, driven by pintarNaranja. Because it is
                // added later, it draws over that one if both flags are true.
                var naranjaBackground = new Grid { BackgroundColor = new Color(0.9333333373069763, 0.5254902243614197, 0.14509804546833038, 1d) };
                Grid.SetColumnSpan(naranjaBackground, 14);
                naranjaBackground.SetBinding(VisualElement.IsVisibleProperty, "pintarNaranja");
                grid.Children.Add(naranjaBackground);

                // Hidden label that keeps the item's idOFs_Operaciones_Valor in the row, reachable
                // by the name "id" in the cell's scope.
                var idLabel = new Label { IsVisible = false };
                RegisterName(nameScope, "id", idLabel);
                Grid.SetColumn(idLabel, 0);
                idLabel.SetBinding(Label.TextProperty, "idOFs_Operaciones_Valor");
                grid.Children.Add(idLabel);

                // Column 0 shows an exclamation icon only while the item's critico is true. It is
                // registered under the name "Label_Id_Value".
                var criticoImage = new Image
                {
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    Source = ImageSource.FromFile("exclamation.png"),
                    Style = (Style)FindResource("iconos-grid")
                };
                RegisterName(nameScope, "Label_Id_Value", criticoImage);
                Grid.SetColumn(criticoImage, 0);
                criticoImage.SetBinding(VisualElement.IsVisibleProperty, "critico");
                grid.Children.Add(criticoImage);

                var valorLabel = CreateListadoLabel(1, LayoutOptions.Center, "valor");
                RegisterName(nameScope, "Label_Valor_Value", valorLabel);
                grid.Children.Add(valorLabel);

                // Column 2 shows the icon whose source comes from the item's imagenIcono64.
                var iconoLayout = new StackLayout { HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
                Grid.SetColumn(iconoLayout, 2);
                var iconoImage = new Image { Style = (Style)FindResource("iconos-grid") };
                iconoImage.SetBinding(Image.SourceProperty, "imagenIcono64");
                iconoLayout.Children.Add(iconoImage);
                grid.Children.Add(iconoLayout);

                var valorNominalLabel = CreateListadoLabel(3, LayoutOptions.End, "valorNominal");
                RegisterName(nameScope, "Label_ValorNominal_Value", valorNominalLabel);
                grid.Children.Add(valorNominalLabel);

                var toleranciaMinLabel = CreateListadoLabel(4, LayoutOptions.End, "toleranciaMin");
                RegisterName(nameScope, "Label_ToleranciaMin_Value", toleranciaMinLabel);
                grid.Children.Add(toleranciaMinLabel);

                var toleranciaMaxLabel = CreateListadoLabel(5, LayoutOptions.End, "toleranciaMax");
                RegisterName(nameScope, "Label_ToleranciaMax_Value", toleranciaMaxLabel);
                grid.Children.Add(toleranciaMaxLabel);

                // Column 6 label, hidden through the same page flag that sizes column 6, so the
                // text and its column disappear together.
                var utillajeLabel = CreateListadoLabel(6, LayoutOptions.Center, "utillajeNombre");
                RegisterName(nameScope, "Label_Utillaje_Value", utillajeLabel);
                utillajeLabel.SetBinding(VisualElement.IsVisibleProperty,
                    new Binding("BindingContext.UtillajeVisible_Tab2", source: mainReference));
                grid.Children.Add(utillajeLabel);

                // Column 7 combo for choosing a tool serial. Items come from the row's
                // serieUtillaje and are displayed by their nSerie. SelectedIndex is two-way with
                // the item's selectedIndex, so a pick writes back to the row item. The page then
                // reacts in combobox_Change2.
                var utillajeComboBox = new RadComboBox();
                Grid.SetColumn(utillajeComboBox, 7);
                utillajeComboBox.SetValue(RadComboBox.BackgroundColorProperty, new Color(0d, 0d, 0d, 0.13333334028720856));
                utillajeComboBox.SetValue(RadComboBox.DisplayMemberPathProperty, "nSerie");
                utillajeComboBox.SetValue(RadComboBox.DropDownBackgroundColorProperty, new Color(0.10588235408067703, 0.14509804546833038, 0.1921568661928177, 1d));
                utillajeComboBox.SetValue(RadComboBox.IsClearButtonVisibleProperty, false);
                utillajeComboBox.SetBinding(VisualElement.IsVisibleProperty, "mostrarUtillaje");
                utillajeComboBox.SetBinding(RadComboBox.ItemsSourceProperty, "serieUtillaje");
                utillajeComboBox.SetBinding(RadComboBox.SelectedIndexProperty, "selectedIndex", BindingMode.TwoWay);
                // Subscribed per cell, so each row's combo reports its own changes to the page.
                utillajeComboBox.SelectionChanged += root.combobox_Change2;
                utillajeComboBox.SetValue(RadComboBox.SelectionModeProperty, ComboBoxSelectionMode.Single);
                utillajeComboBox.Style = (Style)FindResource("valores-listado_key_combo");
                utillajeComboBox.VerticalOptions = LayoutOptions.Center;
                // Each loader receives root before its LoadDataTemplate is wrapped, because the
                // DataTemplate calls it later, whenever a list or selection view is built.
                var itemTemplateLoader = new ComboItemTemplate();
                itemTemplateLoader.root = root;
                utillajeComboBox.SetValue(RadComboBox.ItemTemplateProperty, new DataTemplate(itemTemplateLoader.LoadDataTemplate));
                var selectedItemTemplateLoader = new ComboSelectedItemTemplate();
                selectedItemTemplateLoader.root = root;
                utillajeComboBox.SetValue(RadComboBox.SelectedItemTemplateProperty, new DataTemplate(selectedItemTemplateLoader.LoadDataTemplate));
                grid.Children.Add(utillajeComboBox);

                var cantPiezasRevisarLabel = CreateListadoLabel(8, LayoutOptions.Center, "cantPiezasRevisar");
                RegisterName(nameScope, "Label_CantPiezasRevisar_Value", cantPiezasRevisarLabel);
                cantPiezasRevisarLabel.SetBinding(VisualElement.IsVisibleProperty,
                    new Binding("BindingContext.CantPiezasRevisarVisible", source: mainReference));
                grid.Children.Add(cantPiezasRevisarLabel);

                var importanciaCaracteristicaLabel = CreateListadoLabel(9, LayoutOptions.Center, "importanciaCaracteristica");
                RegisterName(nameScope, "Label_ImportanciaCaracteristica_Value", importanciaCaracteristicaLabel);
                importanciaCaracteristicaLabel.SetBinding(VisualElement.IsVisibleProperty,
                    new Binding("BindingContext.ImportanciaCaracteristicaVisible", source: mainReference));
                grid.Children.Add(importanciaCaracteristicaLabel);

                // The numeric and text entries both sit in column 10 and bind to Medicion. The
                // item's tipoValorNumerico and tipoValorTexto choose which one shows. Only the
                // numeric entry reports completion, edits and focus loss to the page for checking.
                var numericEntry = CreateMedicionEntry(Keyboard.Numeric, "tipoValorNumerico");
                numericEntry.Completed += root.ValueCompleteCheck;
                numericEntry.TextChanged += root.ValueChangeCheck;
                numericEntry.Unfocused += root.FocusOutCheck;
                grid.Children.Add(numericEntry);

                var textEntry = CreateMedicionEntry(Keyboard.Text, "tipoValorTexto");
                grid.Children.Add(textEntry);

                // Third alternative for column 10, shown when the item's tipoValorBooleano is
                // true. It holds one 58-unit row with the yes button in column 0 and the no button
                // in column 1.
                var booleanGrid = new Grid { HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
                Grid.SetColumn(booleanGrid, 10);
                booleanGrid.SetBinding(VisualElement.IsVisibleProperty, "tipoValorBooleano");
                booleanGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(58) });

                // Both buttons carry the same CommandParameter "2"; the page tells them apart by
                // the Clicked handler each one gets.
                var siButton = new RadButton
                {
                    Margin = new Thickness(5d),
                    BackgroundColor = translucentBlack,
                    CommandParameter = "2",
                    Text = LangFile.Si
                };
                RegisterName(nameScope, "Btn_Si", siButton);
                Grid.SetRow(siButton, 0);
                Grid.SetColumn(siButton, 0);
                siButton.Clicked += root.Btn_Si_Clicked;
                // checkeado matching "True" gives the yes button its highlight colour; matching
                // "False" returns it to translucentBlack. When checkeado matches neither, the
                // button keeps its initial translucentBlack background.
                AddCheckeadoTrigger(siButton, "True", new Color(0.21176470816135406, 0.658823549747467, 0.5176470875740051, 1d));
                AddCheckeadoTrigger(siButton, "False", translucentBlack);
                booleanGrid.Children.Add(siButton);

                var noButton = new RadButton
                {
                    Margin = new Thickness(5d),
                    BackgroundColor = translucentBlack,
                    CommandParameter = "2",
                    Text = LangFile.No
                };
                RegisterName(nameScope, "Btn_No", noButton);
                Grid.SetRow(noButton, 0);
                Grid.SetColumn(noButton, 1);
                noButton.Clicked += root.Btn_No_Clicked;
                // Mirror of the yes button: the no button is highlighted when checkeado matches
                // "False" and reset when it matches "True", so at most one of the pair is
                // highlighted.
                AddCheckeadoTrigger(noButton, "False", new Color(0.9450980424880981, 0.4156862795352936, 0.4470588266849518, 1d));
                AddCheckeadoTrigger(noButton, "True", translucentBlack);
                booleanGrid.Children.Add(noButton);
                grid.Children.Add(booleanGrid);

                // Column 11 switch, shown only for numeric items. It toggles the item's
                // inputarSoloDecimales two-way, so the flag is written straight back to the row
                // item.
                var soloDecimalesSwitch = new Switch
                {
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    Style = (Style)FindResource("switch_key")
                };
                Grid.SetColumn(soloDecimalesSwitch, 11);
                soloDecimalesSwitch.SetBinding(Switch.IsToggledProperty, "inputarSoloDecimales", BindingMode.TwoWay);
                soloDecimalesSwitch.SetBinding(VisualElement.IsVisibleProperty, "tipoValorNumerico");
                grid.Children.Add(soloDecimalesSwitch);

                // Column 12 shows a static document icon with no binding or gesture.
                var documentoLayout = new StackLayout { HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
                Grid.SetColumn(documentoLayout, 12);
                var documentoImage = new Image
                {
                    Source = ImageSource.FromFile("documentoicono.png"),
                    Style = (Style)FindResource("iconos-grid")
                };
                documentoLayout.Children.Add(documentoImage);
                grid.Children.Add(documentoLayout);

                // Column 13 appears only when the item's dejaImagen is true. A single tap runs
                // CImage_Handler from the binding context of the element named
                // RadList_ValoresPieza2. The path "." passes the row item itself as the command
                // parameter.
                var imagenLayout = new StackLayout { HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
                Grid.SetColumn(imagenLayout, 13);
                imagenLayout.SetBinding(VisualElement.IsVisibleProperty, "dejaImagen");
                var imagenTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                imagenTap.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("BindingContext.CImage_Handler", source: root.FindByName("RadList_ValoresPieza2")));
                imagenTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                imagenLayout.GestureRecognizers.Add(imagenTap);

                var imagenImage = new Image
                {
                    Source = ImageSource.FromFile("camaraicono.png"),
                    Style = (Style)FindResource("iconos-grid")
                };
                // Replaces the camera icon with imagenicono.png while the item's tieneFoto matches
                // "true". When the trigger no longer matches, the camera icon comes back.
                var fotoTrigger = new DataTrigger(typeof(Image)) { Binding = new Binding("tieneFoto"), Value = "true" };
                fotoTrigger.Setters.Add(new Setter { Property = Image.SourceProperty, Value = ImageSource.FromFile("imagenicono.png") });
                imagenImage.Triggers.Add(fotoTrigger);
                imagenLayout.Children.Add(imagenImage);
                grid.Children.Add(imagenLayout);

                border.Content = grid;
                cell.View = border;
                return cell;
            }

            /// <summary>
            /// Shared setup for the row's text labels. Each label is vertically centred, uses the
            /// valores-listado_key style and the "valores-listado" class, is placed in the given
            /// column, and shows the item property named by textPath.
            /// </summary>
            private Label CreateListadoLabel(int column, LayoutOptions horizontalOptions, string textPath)
            {
                var label = new Label
                {
                    HorizontalOptions = horizontalOptions,
                    VerticalOptions = LayoutOptions.Center,
                    Style = (Style)FindResource("valores-listado_key"),
                    StyleClass = new List<string> { "valores-listado" }
                };
                Grid.SetColumn(label, column);
                label.SetBinding(Label.TextProperty, textPath);
                return label;
            }

            /// <summary>
            /// Builds one column-10 measurement entry. Its Text binds to Medicion and it is enabled
            /// by esFuncionEnabled. visiblePath decides which input type shows it, and keyboard
            /// sets the on-screen keyboard. The caller adds it to the grid and attaches any
            /// handlers.
            /// </summary>
            private RadEntry CreateMedicionEntry(Keyboard keyboard, string visiblePath)
            {
                var entry = new RadEntry
                {
                    Margin = new Thickness(5d),
                    BackgroundColor = new Color(0d, 0d, 0d, 0.20000000298023224),
                    BorderStyle = (BorderStyle)FindResource("border-entry_key"),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    Style = (Style)FindResource("valores-listado_key_entry"),
                    StyleClass = new List<string> { "lista2" }
                };
                Grid.SetColumn(entry, 10);
                entry.SetValue(RadEntry.HorizontalTextAlignmentProperty, TextAlignment.Start);
                entry.SetValue(RadEntry.KeyboardProperty, keyboard);
                entry.SetValue(RadEntry.TextColorProperty, Color.White);
                entry.SetBinding(VisualElement.IsEnabledProperty, "esFuncionEnabled");
                entry.SetBinding(VisualElement.IsVisibleProperty, visiblePath);
                entry.SetBinding(RadEntry.TextProperty, "Medicion");

                // While desdeMaquina matches "true", the trigger forces IsEnabled to false over
                // the esFuncionEnabled binding, so the measurement cannot be typed in that case.
                // When it stops matching, the binding's value applies again.
                var maquinaTrigger = new DataTrigger(typeof(RadEntry)) { Binding = new Binding("desdeMaquina"), Value = "true" };
                maquinaTrigger.Setters.Add(new Setter { Property = VisualElement.IsEnabledProperty, Value = false });
                entry.Triggers.Add(maquinaTrigger);
                return entry;
            }

            /// <summary>
            /// Adds one DataTrigger on the item's checkeado. When checkeado matches value, the
            /// button's background becomes color; otherwise the button keeps its own background.
            /// </summary>
            private static void AddCheckeadoTrigger(VisualElement button, string value, Color color)
            {
                var trigger = new DataTrigger(typeof(RadButton)) { Binding = new Binding("checkeado"), Value = value };
                trigger.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = color });
                button.Triggers.Add(trigger);
            }

            /// <summary>
            /// Registers the element under name in the given cell scope. It also copies the name to
            /// StyleId unless one is already set, so a StyleId assigned earlier is kept.
            /// </summary>
            private static void RegisterName(INameScope nameScope, string name, Element element)
            {
                nameScope.RegisterName(name, element);
                if (element.StyleId == null)
                    element.StyleId = name;
            }

            /// <summary>
            /// Looks in the page's own resources first and then falls back to the application
            /// dictionary. A key found in neither is left to the application dictionary's indexer,
            /// which throws instead of returning null. Page entries therefore override application
            /// entries with the same key.
            /// </summary>
            private object FindResource(string key)
            {
                if (root.Resources != null && root.Resources.TryGetValue(key, out object value))
                    return value;
                return Application.Current.Resources[key];
            }
        }
    }
}
