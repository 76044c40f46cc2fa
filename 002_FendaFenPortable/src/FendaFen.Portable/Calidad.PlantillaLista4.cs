/*
 * Builds, in code, the row view for one list of piece values: a template cell holding a rounded
 * border around a 14-column grid whose children bind to properties of each row item.
 * LoadDataTemplate creates the whole tree and reads styles, converters and the entry border style
 * through ResolveStaticResource, which looks in root's resources before the application's. Input
 * events are wired to handlers on root. Four column widths and some visibilities bind to flags on
 * the BindingContext of the element named main, so page-level settings reshape every row. The
 * serial-number combo box gets two nested templates whose loaders receive this row's elements
 * ahead of parentValues.
 */
using FendaFen.Portable.Auxiliares;
using FendaFen.Portable.Idiomas;
using FendaFen.Portable.Models;
using FendaFen.Portable.ViewModels.Calidad;
using System;
using System.Collections.Generic;
using System.Linq;
using Telerik.XamarinForms.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FendaFen.Portable
{
    public partial class Calidad : ContentPage
    {
        private sealed partial class PlantillaValoresPieza4
        {
            /// <summary>
            /// Runs each time the list needs a new row. Every call builds fresh controls and a
            /// fresh name scope, so the names registered at the end never collide across cells.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var cell = new Telerik.XamarinForms.DataControls.ListView.ListViewTemplateCell();
                // Attaching the scope to the cell lets lookups by name from inside this cell
                // resolve the elements registered below.
                var nameScope = new Xamarin.Forms.Internals.NameScope();
                Xamarin.Forms.Internals.NameScope.SetNameScope(cell, nameScope);

                var border = new Telerik.XamarinForms.Primitives.RadBorder
                {
                    Margin = new Thickness(5, 0, 5, 5),
                    BackgroundColor = Color.FromHex("#232C3D"),
                    BorderThickness = new Thickness(0),
                    CornerRadius = new Thickness(10)
                };

                // Resolved once per row and used as the binding source for the page-level
                // visibility flags. Those flags live on main's BindingContext, not on the row
                // item.
                object mainPage = root.FindByName<object>("main");
                var columnConverter = (IValueConverter)ResolveStaticResource("convertirGridLengthColumnas");
                var iconStyle = (Style)ResolveStaticResource("iconos-grid");

                var grid = new Grid { StyleClass = new List<string> { "valores-listado-cont" } };
                // Column layout, left to right: 0 critical marker, 1 value, 2 icon, 3 nominal, 4
                // min tolerance, 5 max tolerance, 6 tooling, 7 serial combo, 8 pieces to check, 9
                // importance, 10 measurement input, 11 decimals switch, 12 document, 13 photo. The
                // fixed star weights sum to 70. If the four bound columns resolve to zero width,
                // column 1 takes 10/70 of the row.
                grid.ColumnDefinitions.Add(StarColumn(5));
                grid.ColumnDefinitions.Add(StarColumn(10));
                grid.ColumnDefinitions.Add(StarColumn(5));
                grid.ColumnDefinitions.Add(StarColumn(7));
                grid.ColumnDefinitions.Add(StarColumn(7));
                grid.ColumnDefinitions.Add(StarColumn(7));
                // Columns 6 to 9 take their width from the converter applied to each page flag.
                // Changing a flag resizes that column in every row without rebuilding the
                // template.
                grid.ColumnDefinitions.Add(BoundColumn(new Binding("BindingContext.UtillajeVisible_Tab1", converter: columnConverter, source: mainPage)));
                grid.ColumnDefinitions.Add(BoundColumn(new Binding("BindingContext.NSerieUtillajeVisible_Tab1", converter: columnConverter, source: mainPage)));
                grid.ColumnDefinitions.Add(BoundColumn(new Binding("BindingContext.CantPiezasRevisarVisible", converter: columnConverter, source: mainPage)));
                grid.ColumnDefinitions.Add(BoundColumn(new Binding("BindingContext.ImportanciaCaracteristicaVisible", converter: columnConverter, source: mainPage)));
                grid.ColumnDefinitions.Add(StarColumn(10));
                grid.ColumnDefinitions.Add(StarColumn(7));
                grid.ColumnDefinitions.Add(StarColumn(7));
                grid.ColumnDefinitions.Add(StarColumn(5));

                // Applies when the row item's EsCotaActual matches the value False. The whole grid
                // is then dimmed to 0.6 opacity and disabled. When it stops matching, the
                // trigger's setters are undone.
                var inactiveTrigger = new DataTrigger(typeof(Grid)) { Binding = new Binding("EsCotaActual"), Value = "False" };
                inactiveTrigger.Setters.Add(new Setter { Property = VisualElement.OpacityProperty, Value = 0.6 });
                inactiveTrigger.Setters.Add(new Setter { Property = VisualElement.IsEnabledProperty, Value = false });
                grid.Triggers.Add(inactiveTrigger);

                // The two colored backgrounds span all 14 columns and are added before any
                // content, so they draw behind it. If both are visible, the orange one, added
                // later, covers the red.
                var redBackground = new Grid { BackgroundColor = Color.FromHex("#F35049") };
                Grid.SetColumnSpan(redBackground, 14);
                redBackground.SetBinding(VisualElement.IsVisibleProperty, "pintarRojo");
                grid.Children.Add(redBackground);

                var orangeBackground = new Grid { BackgroundColor = Color.FromHex("#EE8625") };
                Grid.SetColumnSpan(orangeBackground, 14);
                orangeBackground.SetBinding(VisualElement.IsVisibleProperty, "pintarNaranja");
                grid.Children.Add(orangeBackground);

                // Hidden label that only carries the row's id in the visual tree. It is not
                // registered by name.
                var idLabel = new Label { IsVisible = false };
                Grid.SetColumn(idLabel, 0);
                idLabel.SetBinding(Label.TextProperty, "idOFs_Operaciones_Valor");
                grid.Children.Add(idLabel);

                var criticalImage = new Image
                {
                    HorizontalOptions = LayoutOptions.Center,
                    Source = "exclamation.png",
                    Style = iconStyle,
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(criticalImage, 0);
                criticalImage.SetBinding(VisualElement.IsVisibleProperty, "critico");
                grid.Children.Add(criticalImage);

                // Column 1 shows the measured value, centered. The nominal and tolerance columns
                // that follow are end-aligned.
                var valueLabel = CreateValueLabel(1, LayoutOptions.Center, "valor");
                grid.Children.Add(valueLabel);

                var iconLayout = new StackLayout { HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
                Grid.SetColumn(iconLayout, 2);
                var iconImage = new Image { Style = iconStyle };
                iconImage.SetBinding(Image.SourceProperty, "imagenIcono64");
                iconLayout.Children.Add(iconImage);
                grid.Children.Add(iconLayout);

                var nominalLabel = CreateValueLabel(3, LayoutOptions.End, "valorNominal");
                grid.Children.Add(nominalLabel);

                var toleranceMinLabel = CreateValueLabel(4, LayoutOptions.End, "toleranciaMin");
                grid.Children.Add(toleranceMinLabel);

                var toleranceMaxLabel = CreateValueLabel(5, LayoutOptions.End, "toleranciaMax");
                grid.Children.Add(toleranceMaxLabel);

                var toolingLabel = CreateValueLabel(6, LayoutOptions.Center, "utillajeNombre");
                // Column 6 is hidden by two routes: its width through the converter, and this
                // label's visibility through the same flag read directly.
                toolingLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("BindingContext.UtillajeVisible_Tab1", source: mainPage));
                grid.Children.Add(toolingLabel);

                // Its column width follows NSerieUtillajeVisible_Tab1 on the page, while the combo
                // itself shows only when the row's mostrarUtillaje is true.
                var serialComboBox = new RadComboBox
                {
                    BackgroundColor = Color.FromHex("#22000000"),
                    DisplayMemberPath = "nSerie",
                    DropDownBackgroundColor = Color.FromHex("#1B2531"),
                    IsClearButtonVisible = false
                };
                Grid.SetColumn(serialComboBox, 7);
                serialComboBox.SetBinding(VisualElement.IsVisibleProperty, "mostrarUtillaje");
                serialComboBox.SetBinding(RadComboBox.ItemsSourceProperty, "serieUtillaje");
                // Two-way, so a user's pick is written back to the row item's selectedIndex before
                // or alongside the SelectionChanged handler on root.
                serialComboBox.SetBinding(RadComboBox.SelectedIndexProperty, new Binding("selectedIndex", BindingMode.TwoWay));
                serialComboBox.SelectionChanged += root.combobox_Change4;
                serialComboBox.SelectionMode = ComboBoxSelectionMode.Single;
                serialComboBox.Style = (Style)ResolveStaticResource("valores-listado_key_combo");
                serialComboBox.VerticalOptions = LayoutOptions.Center;

                // DataTemplate stores the loader's delegate and calls it each time content is
                // created. parentValues is therefore set here, before the combo box is attached to
                // the grid, and the nested loader sees it when it instantiates. The array lists
                // the innermost elements first: the new template, the combo, grid, border and
                // cell, then this loader's own parentValues.
                var itemLoader = new PlantillaSerieValoresPieza4 { root = root };
                var itemTemplate = new DataTemplate(itemLoader.LoadDataTemplate);
                itemLoader.parentValues = new object[] { itemTemplate, serialComboBox, grid, border, cell }.Concat(parentValues).ToArray();
                serialComboBox.ItemTemplate = itemTemplate;

                // The selected-item template is built the same way as the drop-down item template
                // but through its own loader.
                var selectedItemLoader = new PlantillaSerieSeleccionadaValoresPieza4 { root = root };
                var selectedItemTemplate = new DataTemplate(selectedItemLoader.LoadDataTemplate);
                selectedItemLoader.parentValues = new object[] { selectedItemTemplate, serialComboBox, grid, border, cell }.Concat(parentValues).ToArray();
                serialComboBox.SelectedItemTemplate = selectedItemTemplate;
                grid.Children.Add(serialComboBox);

                var piecesLabel = CreateValueLabel(8, LayoutOptions.Center, "cantPiezasRevisar");
                piecesLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("BindingContext.CantPiezasRevisarVisible", source: mainPage));
                grid.Children.Add(piecesLabel);

                var importanceLabel = CreateValueLabel(9, LayoutOptions.Center, "importanciaCaracteristica");
                importanceLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("BindingContext.ImportanciaCaracteristicaVisible", source: mainPage));
                grid.Children.Add(importanceLabel);

                // Column 10 holds three alternative inputs, the numeric entry, the text entry and
                // the yes/no grid. Each one's visibility follows its own tipoValor flag on the row
                // item. Only the numeric entry has completion, change and focus-loss handlers
                // attached.
                var numericEntry = CreateMeasurementEntry("tipoValorNumerico", Keyboard.Numeric, "lista4");
                numericEntry.Completed += root.ValueCompleteCheck;
                numericEntry.TextChanged += root.ValueChangeCheck;
                numericEntry.Unfocused += root.FocusOutCheck;
                grid.Children.Add(numericEntry);

                var textEntry = CreateMeasurementEntry("tipoValorTexto", Keyboard.Text, "lista2");
                grid.Children.Add(textEntry);

                // A single fixed 58-unit row holds the yes and no buttons side by side.
                var booleanGrid = new Grid { HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
                Grid.SetColumn(booleanGrid, 10);
                booleanGrid.SetBinding(VisualElement.IsVisibleProperty, "tipoValorBooleano");
                booleanGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(58) });

                // Both buttons send CommandParameter 4 and color themselves from the row's
                // checkeado value. See CreateAnswerButton.
                var yesButton = CreateAnswerButton(0, LangFile.Si, "True", "#36A884");
                yesButton.Clicked += root.Btn_Si_Clicked;
                booleanGrid.Children.Add(yesButton);

                var noButton = CreateAnswerButton(1, LangFile.No, "False", "#F16A72");
                noButton.Clicked += root.Btn_No_Clicked;
                booleanGrid.Children.Add(noButton);
                grid.Children.Add(booleanGrid);

                var decimalsSwitch = new Switch
                {
                    HorizontalOptions = LayoutOptions.Center,
                    Style = (Style)ResolveStaticResource("switch_key"),
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(decimalsSwitch, 11);
                // Two-way, so toggling writes inputarSoloDecimales back to the row item. The
                // switch appears only for numeric values.
                decimalsSwitch.SetBinding(Switch.IsToggledProperty, new Binding("inputarSoloDecimales", BindingMode.TwoWay));
                decimalsSwitch.SetBinding(VisualElement.IsVisibleProperty, "tipoValorNumerico");
                grid.Children.Add(decimalsSwitch);

                // Document icon with no binding or gesture, shown in every row.
                var documentLayout = new StackLayout { HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
                Grid.SetColumn(documentLayout, 12);
                documentLayout.Children.Add(new Image { Source = "documentoicono.png", Style = iconStyle });
                grid.Children.Add(documentLayout);

                var photoLayout = new StackLayout { HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
                Grid.SetColumn(photoLayout, 13);
                photoLayout.SetBinding(VisualElement.IsVisibleProperty, "dejaImagen");

                var photoTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                // The command comes from the BindingContext of the element named
                // RadList_ValoresPieza4 rather than from the row. The parameter, bound to ".", is
                // the row item itself, so the handler knows which row was tapped.
                photoTap.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("BindingContext.CImage_Handler", source: root.FindByName<object>("RadList_ValoresPieza4")));
                photoTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                photoLayout.GestureRecognizers.Add(photoTap);

                var cameraImage = new Image { Source = "camaraicono.png", Style = iconStyle };
                // Starts as the camera icon and switches to imagenicono.png while the row's
                // tieneFoto matches the value true. It reverts when the trigger stops matching.
                var photoTrigger = new DataTrigger(typeof(Image)) { Binding = new Binding("tieneFoto"), Value = "true" };
                photoTrigger.Setters.Add(new Setter { Property = Image.SourceProperty, Value = ImageSource.FromFile("imagenicono.png") });
                cameraImage.Triggers.Add(photoTrigger);
                photoLayout.Children.Add(cameraImage);
                grid.Children.Add(photoLayout);

                // Each name points to the element passed with it. Code that looks up these names
                // within a cell receives exactly these objects.
                RegisterName(nameScope, "Label_Id_Value", criticalImage);
                RegisterName(nameScope, "Label_Valor_Value", valueLabel);
                RegisterName(nameScope, "Label_ValorNominal_Value", nominalLabel);
                RegisterName(nameScope, "Label_ToleranciaMin_Value", toleranceMinLabel);
                RegisterName(nameScope, "Label_ToleranciaMax_Value", toleranceMaxLabel);
                RegisterName(nameScope, "Label_Utillaje_Value", toolingLabel);
                RegisterName(nameScope, "Label_CantPiezasRevisar_Value", piecesLabel);
                RegisterName(nameScope, "Label_ImportanciaCaracteristica_Value", importanceLabel);
                RegisterName(nameScope, "Btn_Si", yesButton);
                RegisterName(nameScope, "Btn_No", noButton);

                // The cell owns the border, and the border owns the grid. The cell is returned as
                // the template's content.
                border.Content = grid;
                cell.View = border;
                return cell;
            }

            /// <summary>
            /// Proportional column. For example, a weight of 10 gets twice the share of a weight of
            /// 5 in the leftover width.
            /// </summary>
            private static ColumnDefinition StarColumn(double value)
            {
                return new ColumnDefinition { Width = new GridLength(value, GridUnitType.Star) };
            }

            /// <summary>
            /// A width left unset until the binding supplies one, so the column's size is entirely
            /// the converter's result.
            /// </summary>
            private static ColumnDefinition BoundColumn(Binding widthBinding)
            {
                var column = new ColumnDefinition();
                column.SetBinding(ColumnDefinition.WidthProperty, widthBinding);
                return column;
            }

            /// <summary>
            /// Registering a name twice in the same scope fails, which the fresh scope per cell
            /// avoids. StyleId is filled only when empty, so an element that already has one keeps
            /// it.
            /// </summary>
            private static void RegisterName(Xamarin.Forms.Internals.INameScope nameScope, string name, Element element)
            {
                nameScope.RegisterName(name, element);
                if (element.StyleId == null)
                {
                    element.StyleId = name;
                }
            }

            /// <summary>
            /// Mirrors static resource lookup: root's dictionary first, then the application's. If
            /// neither has the key, the application indexer throws. The callers' casts throw when
            /// the resource has a different type.
            /// </summary>
            private object ResolveStaticResource(string key)
            {
                if (root.Resources != null && root.Resources.TryGetValue(key, out object value))
                {
                    return value;
                }
                return Application.Current.Resources[key];
            }

            /// <summary>
            /// Shared builder for read-only value cells. It applies both the keyed style and the
            /// style class, places the label in the given column and binds its text to the given
            /// path on the row item.
            /// </summary>
            private Label CreateValueLabel(int column, LayoutOptions horizontalOptions, string textPath)
            {
                var label = new Label
                {
                    HorizontalOptions = horizontalOptions,
                    Style = (Style)ResolveStaticResource("valores-listado_key"),
                    StyleClass = new List<string> { "valores-listado" },
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(label, column);
                label.SetBinding(Label.TextProperty, textPath);
                return label;
            }

            /// <summary>
            /// Every entry built here lands in column 10 with its text bound to Medicion, so the
            /// numeric and text inputs share one value property. The keyboard and style class
            /// differ per call. visiblePath picks which type flag shows the entry.
            /// </summary>
            private RadEntry CreateMeasurementEntry(string visiblePath, Keyboard keyboard, string styleClass)
            {
                var entry = new RadEntry
                {
                    Margin = new Thickness(5),
                    BackgroundColor = Color.FromHex("#33000000"),
                    BorderStyle = (BorderStyle)ResolveStaticResource("border-entry_key"),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HorizontalTextAlignment = TextAlignment.Start,
                    Keyboard = keyboard,
                    Style = (Style)ResolveStaticResource("valores-listado_key_entry"),
                    StyleClass = new List<string> { styleClass },
                    TextColor = Color.White,
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(entry, 10);
                // Enabled state normally follows esFuncionEnabled. The trigger below also disables
                // the entry while desdeMaquina matches the value true.
                entry.SetBinding(VisualElement.IsEnabledProperty, "esFuncionEnabled");
                entry.SetBinding(VisualElement.IsVisibleProperty, visiblePath);
                entry.SetBinding(RadEntry.TextProperty, "Medicion");

                var machineTrigger = new DataTrigger(typeof(RadEntry)) { Binding = new Binding("desdeMaquina"), Value = "true" };
                machineTrigger.Setters.Add(new Setter { Property = VisualElement.IsEnabledProperty, Value = false });
                entry.Triggers.Add(machineTrigger);
                return entry;
            }

            /// <summary>
            /// Builds a yes or no answer button whose color tracks checkeado through two triggers.
            /// </summary>
            private static RadButton CreateAnswerButton(int column, string text, string highlightValue, string highlightColor)
            {
                var button = new RadButton
                {
                    Margin = new Thickness(5),
                    BackgroundColor = Color.FromHex("#33000000"),
                    CommandParameter = "4",
                    Text = text
                };
                Grid.SetRow(button, 0);
                Grid.SetColumn(button, column);

                // Highlight applies when checkeado matches this button's value. For the yes
                // button, True gives #36A884. For the no button, False gives #F16A72.
                var highlightTrigger = new DataTrigger(typeof(RadButton)) { Binding = new Binding("checkeado"), Value = highlightValue };
                highlightTrigger.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.FromHex(highlightColor) });
                button.Triggers.Add(highlightTrigger);

                // The neutral trigger watches the opposite value. Any highlightValue other than
                // True makes it watch True. If checkeado matches neither value, neither trigger
                // applies and the initial #33000000 background stays.
                var neutralTrigger = new DataTrigger(typeof(RadButton))
                {
                    Binding = new Binding("checkeado"),
                    Value = highlightValue == "True" ? "False" : "True"
                };
                neutralTrigger.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.FromHex("#33000000") });
                button.Triggers.Add(neutralTrigger);
                return button;
            }
        }
    }
}
