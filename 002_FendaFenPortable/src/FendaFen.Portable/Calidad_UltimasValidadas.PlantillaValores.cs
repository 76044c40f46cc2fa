/*
 * Builds in code the visual tree for one row of a Telerik list: a rounded border around an
 * 11-column grid. The grid holds warning bands, bound value labels, a serial-number combo box,
 * either a numeric entry or yes/no buttons, and document and camera icons. LoadDataTemplate
 * returns a new cell each time it runs, and its controls bind to properties of the row's item.
 * Events from these controls go to handlers on root. Styles are resolved through FindResource,
 * which walks the parentValues chain before the application resources, and the nested combo-box
 * template loaders receive that chain extended with this row's own ancestors.
 */
using System;
using System.Collections.Generic;
using FendaFen.Portable.Idiomas;
using Telerik.XamarinForms.DataControls.ListView;
using Telerik.XamarinForms.Input;
using Telerik.XamarinForms.Primitives;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace FendaFen.Portable
{
    public partial class Calidad_UltimasValidadas : ContentPage
    {
        private sealed partial class PlantillaValoresPieza1
        {
            /// <summary>
            /// Shared starting background for the measurement entry and both yes/no buttons. The
            /// buttons' triggers also return to it when checkeado takes its inactive value.
            /// </summary>
            private static readonly Color InactiveColor = Color.FromHex("#33000000");

            /// <summary>
            /// Each call builds a separate element tree with its own NameScope, so names such as
            /// "Btn_Si" are unique within one cell and not across the page. The tree is assembled
            /// bottom-up, and the border and cell are attached only at the end.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var cell = new ListViewTemplateCell();
                var nameScope = new NameScope();
                NameScope.SetNameScope(cell, nameScope);

                var border = new RadBorder
                {
                    BackgroundColor = Color.FromHex("#232C3D"),
                    Margin = new Thickness(5, 0, 5, 5)
                };
                border.SetValue(RadBorder.BorderThicknessProperty, new Thickness(0));
                border.SetValue(RadBorder.CornerRadiusProperty, new Thickness(10));

                var grid = new Grid();
                grid.StyleClass = new List<string> { "valores-listado-cont" };
                // Star weights sum to 93, so each column takes its share of the row width. For
                // example, column 1 (weight 10) gets 10/93, about 10.8%, and columns 6 and 7
                // (weight 15) get about 16.1% each.
                foreach (var width in new double[] { 5, 10, 5, 7, 7, 7, 15, 15, 10, 7, 5 })
                {
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(width, GridUnitType.Star) });
                }

                // Both bands span all 11 columns and are added before every other child, so later
                // children draw on top of them. If pintarRojo and pintarNaranja are both true, the
                // orange band, added second, covers the red one.
                var redBand = new Grid { BackgroundColor = Color.FromHex("#F35049") };
                Grid.SetColumnSpan(redBand, 11);
                redBand.SetBinding(VisualElement.IsVisibleProperty, "pintarRojo");
                grid.Children.Add(redBand);

                var orangeBand = new Grid { BackgroundColor = Color.FromHex("#EE8625") };
                Grid.SetColumnSpan(orangeBand, 11);
                orangeBand.SetBinding(VisualElement.IsVisibleProperty, "pintarNaranja");
                grid.Children.Add(orangeBand);

                // Hidden label that keeps the row's idOFs_Operaciones_Valor in the tree under the
                // name "id". It shares column 0 with the critico icon.
                var labelId = new Label { IsVisible = false };
                Grid.SetColumn(labelId, 0);
                labelId.SetBinding(Label.TextProperty, "idOFs_Operaciones_Valor");
                grid.Children.Add(labelId);

                var imageCritico = new Image
                {
                    Source = ImageSource.FromFile("exclamation.png"),
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(imageCritico, 0);
                imageCritico.SetBinding(VisualElement.IsVisibleProperty, "critico");
                // FindResource throws KeyNotFoundException when no parent or application
                // dictionary has the key, so a missing style stops the whole row from building.
                imageCritico.Style = (Style)FindResource("iconos-grid");
                grid.Children.Add(imageCritico);

                var labelValor = CreateValueLabel("valor", 1, LayoutOptions.Center);
                grid.Children.Add(labelValor);

                var stackIcono = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(stackIcono, 2);
                var imageIcono = new Image();
                imageIcono.SetBinding(Image.SourceProperty, "imagenIcono64");
                imageIcono.Style = (Style)FindResource("iconos-grid");
                stackIcono.Children.Add(imageIcono);
                grid.Children.Add(stackIcono);

                var labelValorNominal = CreateValueLabel("valorNominal", 3, LayoutOptions.End);
                grid.Children.Add(labelValorNominal);

                var labelToleranciaMin = CreateValueLabel("toleranciaMin", 4, LayoutOptions.End);
                grid.Children.Add(labelToleranciaMin);

                var labelToleranciaMax = CreateValueLabel("toleranciaMax", 5, LayoutOptions.End);
                grid.Children.Add(labelToleranciaMax);

                var labelUtillaje = CreateValueLabel("utillajeNombre", 6, LayoutOptions.Center);
                grid.Children.Add(labelUtillaje);

                // The combo box lists the row's serieUtillaje entries by nSerie. The two-way
                // binding on SelectedIndex writes the user's choice back into the item's
                // selectedIndex, and every row's combo box raises SelectionChanged into the same
                // root.combobox_Change1 handler.
                var comboSerie = new RadComboBox();
                Grid.SetColumn(comboSerie, 7);
                comboSerie.SetBinding(RadComboBox.ItemsSourceProperty, "serieUtillaje");
                comboSerie.SetValue(RadComboBox.IsClearButtonVisibleProperty, false);
                comboSerie.SetValue(RadComboBox.DisplayMemberPathProperty, "nSerie");
                comboSerie.SetBinding(RadComboBox.SelectedIndexProperty, new Binding("selectedIndex", BindingMode.TwoWay));
                comboSerie.SetValue(RadComboBox.SelectionModeProperty, ComboBoxSelectionMode.Single);
                comboSerie.SelectionChanged += root.combobox_Change1;
                comboSerie.Style = (Style)FindResource("valores-listado_key_combo");
                comboSerie.VerticalOptions = LayoutOptions.Center;
                comboSerie.SetBinding(VisualElement.IsVisibleProperty, "mostrarUtillaje");
                comboSerie.SetValue(RadComboBox.BackgroundColorProperty, Color.FromHex("#22000000"));
                comboSerie.SetValue(RadComboBox.DropDownBackgroundColorProperty, Color.FromHex("#1B2531"));

                // LoadTemplate is given a delegate and not a built view, so the combo box calls
                // PlantillaSerie.LoadDataTemplate whenever it needs an item view. WithParents puts
                // the template, combo box, grid, border and cell ahead of this loader's chain, so
                // the nested loader's resource lookups search the nearest ancestors first.
                var itemTemplate = new DataTemplate();
                var itemTemplateLoader = new PlantillaSerie();
                itemTemplateLoader.parentValues = WithParents(itemTemplate, comboSerie, grid, border, cell);
                itemTemplateLoader.root = root;
                ((IDataTemplate)itemTemplate).LoadTemplate = itemTemplateLoader.LoadDataTemplate;
                comboSerie.SetValue(RadComboBox.ItemTemplateProperty, itemTemplate);

                // Same wiring as the item template, but used for the view of the currently
                // selected serial number.
                var selectedItemTemplate = new DataTemplate();
                var selectedItemTemplateLoader = new PlantillaSerieSeleccionada();
                selectedItemTemplateLoader.parentValues = WithParents(selectedItemTemplate, comboSerie, grid, border, cell);
                selectedItemTemplateLoader.root = root;
                ((IDataTemplate)selectedItemTemplate).LoadTemplate = selectedItemTemplateLoader.LoadDataTemplate;
                comboSerie.SetValue(RadComboBox.SelectedItemTemplateProperty, selectedItemTemplate);
                grid.Children.Add(comboSerie);

                // The entry shares column 8 with the yes/no grid. Which one shows depends on
                // tipoValorNumerico and tipoValorBooleano, and if both are true the yes/no grid,
                // added later, draws on top. Typed text flows back through the Medicion binding,
                // and ValueChangeCheck, ValueCompleteCheck and FocusOutCheck on root react to each
                // change, to completion and to loss of focus.
                var entryMedicion = new RadEntry();
                Grid.SetColumn(entryMedicion, 8);
                entryMedicion.SetBinding(VisualElement.IsVisibleProperty, "tipoValorNumerico");
                entryMedicion.SetBinding(RadEntry.TextProperty, "Medicion");
                entryMedicion.SetValue(RadEntry.TextColorProperty, Color.White);
                entryMedicion.SetValue(RadEntry.KeyboardProperty, Keyboard.Numeric);
                entryMedicion.Style = (Style)FindResource("valores-listado_key_entry");
                entryMedicion.StyleClass = new List<string> { "lista" };
                entryMedicion.HorizontalOptions = LayoutOptions.FillAndExpand;
                entryMedicion.SetValue(RadEntry.HorizontalTextAlignmentProperty, TextAlignment.Start);
                entryMedicion.VerticalOptions = LayoutOptions.Center;
                entryMedicion.BorderStyle = (BorderStyle)FindResource("border-entry_key");
                entryMedicion.Completed += root.ValueCompleteCheck;
                entryMedicion.TextChanged += root.ValueChangeCheck;
                entryMedicion.BackgroundColor = InactiveColor;
                entryMedicion.Margin = new Thickness(5);
                entryMedicion.Unfocused += root.FocusOutCheck;
                // Binding IsEnabled to esFuncionEnabled lets the item lock the entry while it
                // stays visible.
                entryMedicion.SetBinding(VisualElement.IsEnabledProperty, "esFuncionEnabled");
                grid.Children.Add(entryMedicion);

                var gridBooleano = new Grid
                {
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(gridBooleano, 8);
                gridBooleano.SetBinding(VisualElement.IsVisibleProperty, "tipoValorBooleano");
                // A single fixed 58-unit row holds both buttons side by side in columns 0 and 1.
                // gridBooleano defines no columns, so Xamarin.Forms creates implicit ones for
                // them.
                gridBooleano.RowDefinitions.Add(new RowDefinition { Height = new GridLength(58) });

                // Yes takes its active colour when checkeado matches "True" and the inactive
                // colour when it matches "False", and No uses the reverse. With any other
                // checkeado value neither trigger applies and both keep InactiveColor.
                var btnSi = CreateCheckButton(LangFile.Si, 0, root.Btn_Si_Clicked, "True", Color.FromHex("#36A884"), "False");
                gridBooleano.Children.Add(btnSi);

                var btnNo = CreateCheckButton(LangFile.No, 1, root.Btn_No_Clicked, "False", Color.FromHex("#f16a72"), "True");
                gridBooleano.Children.Add(btnNo);
                grid.Children.Add(gridBooleano);

                var stackDocumento = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(stackDocumento, 9);
                var imageDocumento = new Image { Source = ImageSource.FromFile("documentoicono.png") };
                imageDocumento.Style = (Style)FindResource("iconos-grid");
                stackDocumento.Children.Add(imageDocumento);
                grid.Children.Add(stackDocumento);

                var stackCamara = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(stackCamara, 10);
                stackCamara.SetBinding(VisualElement.IsVisibleProperty, "dejaImagen");
                var tapCamara = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                // The command is read from the binding context of the element named
                // RadList_ValoresPieza1 on root, not from the row item. The CommandParameter "."
                // then passes the row's own item to that shared handler, so one command serves
                // every row.
                tapCamara.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("BindingContext.CImage_Handler", source: root.FindByName<object>("RadList_ValoresPieza1")));
                tapCamara.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                stackCamara.GestureRecognizers.Add(tapCamara);
                var imageCamara = new Image { Source = ImageSource.FromFile("camaraicono.png") };
                imageCamara.Style = (Style)FindResource("iconos-grid");
                stackCamara.Children.Add(imageCamara);
                grid.Children.Add(stackCamara);

                // Registration comes after the tree is complete. Each name is bound to the element
                // passed in the same call, so "Label_Id_Value" refers to the critico image.
                RegisterName(nameScope, "id", labelId);
                RegisterName(nameScope, "Label_Id_Value", imageCritico);
                RegisterName(nameScope, "Label_Valor_Value", labelValor);
                RegisterName(nameScope, "Label_ValorNominal_Value", labelValorNominal);
                RegisterName(nameScope, "Label_ToleranciaMin_Value", labelToleranciaMin);
                RegisterName(nameScope, "Label_ToleranciaMax_Value", labelToleranciaMax);
                RegisterName(nameScope, "Label_Utillaje_Value", labelUtillaje);
                RegisterName(nameScope, "Btn_Si", btnSi);
                RegisterName(nameScope, "Btn_No", btnNo);

                border.Content = grid;
                cell.View = border;
                return cell;
            }

            /// <summary>
            /// Applies both a StyleClass and the keyed style "valores-listado_key". Callers add the
            /// returned label to the grid themselves.
            /// </summary>
            private Label CreateValueLabel(string path, int column, LayoutOptions horizontalOptions)
            {
                var label = new Label
                {
                    HorizontalOptions = horizontalOptions,
                    VerticalOptions = LayoutOptions.Center
                };
                label.SetBinding(Label.TextProperty, path);
                Grid.SetColumn(label, column);
                label.StyleClass = new List<string> { "valores-listado" };
                label.Style = (Style)FindResource("valores-listado_key");
                return label;
            }

            /// <summary>
            /// Click handling and colour are separate. The clicked handler runs on root, and the
            /// background comes only from the two triggers. activeValue and inactiveValue are
            /// compared with the row's checkeado, and an unmatched value leaves the initial
            /// InactiveColor.
            /// </summary>
            private RadButton CreateCheckButton(string text, int column, EventHandler clicked, string activeValue, Color activeColor, string inactiveValue)
            {
                var button = new RadButton
                {
                    Margin = new Thickness(5),
                    Text = text,
                    BackgroundColor = InactiveColor
                };
                Grid.SetRow(button, 0);
                Grid.SetColumn(button, column);
                button.Clicked += clicked;
                button.CommandParameter = "5";
                button.Triggers.Add(CreateCheckTrigger(activeValue, activeColor));
                button.Triggers.Add(CreateCheckTrigger(inactiveValue, InactiveColor));
                return button;
            }

            /// <summary>
            /// Each trigger sets the button's background only while the bound checkeado equals
            /// value. When it stops matching, the background reverts to what it was before the
            /// trigger applied.
            /// </summary>
            private static DataTrigger CreateCheckTrigger(string value, Color backgroundColor)
            {
                var trigger = new DataTrigger(typeof(RadButton))
                {
                    Binding = new Binding("checkeado"),
                    Value = value
                };
                trigger.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = backgroundColor });
                return trigger;
            }

            /// <summary>
            /// The element is registered in the cell's scope. StyleId is filled from the name only
            /// when empty, so an existing StyleId is kept.
            /// </summary>
            private static void RegisterName(INameScope nameScope, string name, Element element)
            {
                nameScope.RegisterName(name, element);
                if (element.StyleId == null)
                {
                    element.StyleId = name;
                }
            }

            /// <summary>
            /// Builds a new array and leaves both inputs unchanged, with the given elements first
            /// and this loader's parentValues after them. For example, the five elements passed for
            /// the combo templates plus three stored parents give an eight-element chain, and the
            /// template comes first.
            /// </summary>
            private object[] WithParents(params object[] chain)
            {
                var values = new object[chain.Length + parentValues.Length];
                chain.CopyTo(values, 0);
                parentValues.CopyTo(values, chain.Length);
                return values;
            }

            /// <summary>
            /// Lookup order: for each parent in chain order, first its Resources (only if already
            /// created), then the parent itself if it is a ResourceDictionary, and after all
            /// parents the application resources. The first match wins, so a key defined both on a
            /// near ancestor and on the application resolves to the ancestor's value.
            /// </summary>
            private object FindResource(string key)
            {
                object value;
                foreach (var parent in parentValues)
                {
                    // Checking IsResourcesCreated before reading Resources skips elements that
                    // have no dictionary yet.
                    if (parent is IResourcesProvider provider && provider.IsResourcesCreated && provider.Resources.TryGetValue(key, out value))
                    {
                        return value;
                    }
                    if (parent is ResourceDictionary dictionary && dictionary.TryGetValue(key, out value))
                    {
                        return value;
                    }
                }
                if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                {
                    return value;
                }
                throw new KeyNotFoundException(key);
            }
        }
    }
}
