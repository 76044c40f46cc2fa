/*
 * Builds in code the list cell used for one parameter row on the induction furnace page. The row
 * shows a localized date caption, a date picker, the parameter's name, an editable value and a
 * validate button, with a thin separator line underneath. Every control binds to the row's item
 * through its properties (fecha, fechaMinimo, nombre, valorAntiguo, valor, guardarActivado). Text
 * edits are reported to root.activarGuardar, and the button runs a command taken from the list's
 * own binding context. Styles come from BuscarRecurso, which looks in the page's resources before
 * the application's.
 */
namespace FendaFen.Portable
{
    using System;
    using System.Runtime.CompilerServices;
    using FendaFen.Portable.Idiomas;
    using Telerik.XamarinForms.DataControls.ListView;
    using Telerik.XamarinForms.Input;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    
    
    public partial class HornosInduccion : global::Xamarin.Forms.ContentPage
    {
        
        private sealed partial class PlantillaParametro {
            internal object LoadDataTemplate() {
                ListViewTemplateCell celda = new ListViewTemplateCell();

                // Outer grid with two rows. The first takes all remaining height for the content,
                // and the second is exactly one unit tall so the separator draws as a hairline.
                Grid contenedor = new Grid();
                contenedor.HorizontalOptions = LayoutOptions.FillAndExpand;
                contenedor.VerticalOptions = LayoutOptions.FillAndExpand;
                contenedor.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                contenedor.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });

                Grid fila = new Grid();
                Grid.SetRow(fila, 0);
                // A margin of 30 on every side sits between the cell edge and the controls, so the
                // content is 60 narrower and 60 shorter than the cell.
                fila.Margin = new Thickness(30);
                fila.HorizontalOptions = LayoutOptions.FillAndExpand;
                fila.VerticalOptions = LayoutOptions.FillAndExpand;
                // Star widths 1, 2, 1, 2 and 1 add up to 7. If 700 units are left after the
                // margins, the columns get 100, 200, 100, 200 and 100: the caption, picker, name,
                // value and button.
                fila.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                fila.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
                fila.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                fila.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
                fila.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                Label etiquetaFecha = new Label();
                Grid.SetColumn(etiquetaFecha, 0);
                etiquetaFecha.FontSize = 15;
                etiquetaFecha.HorizontalOptions = LayoutOptions.FillAndExpand;
                etiquetaFecha.HorizontalTextAlignment = TextAlignment.Start;
                etiquetaFecha.Text = LangFile.Fecha;
                etiquetaFecha.TextColor = Color.White;
                etiquetaFecha.VerticalOptions = LayoutOptions.FillAndExpand;
                etiquetaFecha.VerticalTextAlignment = TextAlignment.Center;
                fila.Children.Add(etiquetaFecha);

                RadDateTimePicker selectorFecha = new RadDateTimePicker();
                Grid.SetColumn(selectorFecha, 1);
                // The border color is set through the attached PickerContentView property because
                // it is not a direct member of the picker.
                selectorFecha.SetValue(PickerContentView.BorderColorProperty, new Color(0.05882352963089943, 0.07058823853731155, 0.10196078568696976, 1));
                selectorFecha.SetBinding(RadDateTimePicker.DateProperty, new Binding("fecha"));
                selectorFecha.DisplayLabelStyle = (Style)BuscarRecurso("labelDatePicker");
                selectorFecha.HorizontalOptions = LayoutOptions.StartAndExpand;
                // The maximum is bound to fecha, the same path as the selected date, and the
                // minimum to fechaMinimo. The item's own date is therefore the upper limit of what
                // can be picked.
                selectorFecha.SetBinding(RadDateTimePicker.MaximumDateProperty, new Binding("fecha"));
                selectorFecha.SetBinding(RadDateTimePicker.MinimumDateProperty, new Binding("fechaMinimo"));
                selectorFecha.SetBinding(RadPickerBase.PlaceholderProperty, new Binding("fecha"));
                selectorFecha.PlaceholderLabelStyle = (Style)BuscarRecurso("labelDatePicker");
                // "g" is the .NET general date/time pattern (short date plus short time), so the
                // spinners offer both date and time parts.
                selectorFecha.SetValue(RadMultiSpinnerPickerBase.SpinnerFormatProperty, "g");
                selectorFecha.VerticalOptions = LayoutOptions.FillAndExpand;

                // The popup's accept and cancel buttons take their styles from resources. If a key
                // is not found, the style is null and the default look is kept.
                PickerPopupSelectorSettings ajustesSelector = new PickerPopupSelectorSettings();
                ajustesSelector.AcceptButtonStyle = (Style)BuscarRecurso("combo-aceptar_key");
                ajustesSelector.CancelButtonStyle = (Style)BuscarRecurso("combo-cancelar_key");
                selectorFecha.SetValue(RadPickerBase.SelectorSettingsProperty, ajustesSelector);
                fila.Children.Add(selectorFecha);

                Label etiquetaNombre = new Label();
                Grid.SetColumn(etiquetaNombre, 2);
                etiquetaNombre.FontSize = 15;
                etiquetaNombre.HorizontalOptions = LayoutOptions.FillAndExpand;
                etiquetaNombre.HorizontalTextAlignment = TextAlignment.Start;
                etiquetaNombre.SetBinding(Label.TextProperty, new Binding("nombre"));
                etiquetaNombre.TextColor = Color.White;
                etiquetaNombre.VerticalOptions = LayoutOptions.FillAndExpand;
                etiquetaNombre.VerticalTextAlignment = TextAlignment.Center;
                fila.Children.Add(etiquetaNombre);

                Entry campoValor = new Entry();
                Grid.SetColumn(campoValor, 3);
                campoValor.FontSize = 15;
                campoValor.HorizontalOptions = LayoutOptions.FillAndExpand;
                campoValor.HorizontalTextAlignment = TextAlignment.Start;
                // The placeholder shows the previous value (valorAntiguo), so it is visible while
                // the new value (valor) is empty.
                campoValor.SetBinding(Entry.PlaceholderProperty, new Binding("valorAntiguo"));
                campoValor.PlaceholderColor = new Color(0.501960813999176, 0.5176470875740051, 0.545098066329956, 1);
                campoValor.SetBinding(Entry.ReturnCommandParameterProperty, new Binding("."));
                campoValor.SetBinding(Entry.TextProperty, new Binding("valor"));
                // Every text change, including one made by the binding when the cell loads, calls
                // root.activarGuardar on the page.
                campoValor.TextChanged += new System.EventHandler<Xamarin.Forms.TextChangedEventArgs>(root.activarGuardar);
                campoValor.TextColor = new Color(0.501960813999176, 0.5176470875740051, 0.545098066329956, 1);
                campoValor.VerticalOptions = LayoutOptions.FillAndExpand;
                campoValor.VerticalTextAlignment = TextAlignment.Center;
                fila.Children.Add(campoValor);

                RadButton botonValidar = new RadButton();
                Grid.SetColumn(botonValidar, 4);
                botonValidar.BackgroundColor = new Color(0.21176470816135406, 0.658823549747467, 0.5176470875740051, 1);
                botonValidar.SetValue(RadButton.BorderThicknessProperty, new Thickness(0));
                // The source is the element named listaParametros on the page, so the command is
                // read from the list's binding context and not from the row item. The command
                // parameter is the row item itself, bound with ".".
                botonValidar.SetBinding(Button.CommandProperty, new Binding("BindingContext.CommandValidarPolimero", source: root.FindByName<object>("listaParametros")));
                botonValidar.SetBinding(Button.CommandParameterProperty, new Binding("."));
                botonValidar.FontSize = 15;
                botonValidar.HeightRequest = 20;
                // The button's enabled state follows the item's guardarActivado flag. The trigger
                // below also adds a visual state for the flag.
                botonValidar.SetBinding(VisualElement.IsEnabledProperty, new Binding("guardarActivado"));
                botonValidar.Text = LangFile.Validar;
                botonValidar.TextColor = new Color(1, 1, 1, 1);

                // When guardarActivado matches the string condition "false", the button fades to
                // 0.6 opacity, shows the localized "validated" text and is disabled. When the
                // condition stops matching, the setters are undone and the bound values return.
                DataTrigger sinCambios = new DataTrigger(typeof(RadButton));
                sinCambios.Binding = new Binding("guardarActivado");
                sinCambios.Value = "false";
                sinCambios.Setters.Add(new Setter { Property = VisualElement.OpacityProperty, Value = 0.6 });
                sinCambios.Setters.Add(new Setter { Property = Button.TextProperty, Value = LangFile.Validado });
                sinCambios.Setters.Add(new Setter { Property = VisualElement.IsEnabledProperty, Value = false });
                botonValidar.Triggers.Add(sinCambios);
                fila.Children.Add(botonValidar);

                contenedor.Children.Add(fila);

                BoxView separador = new BoxView();
                Grid.SetRow(separador, 1);
                separador.HorizontalOptions = LayoutOptions.FillAndExpand;
                separador.VerticalOptions = LayoutOptions.End;
                separador.Color = new Color(0.23137255012989044, 0.26274511218070984, 0.27450981736183167, 1);
                contenedor.Children.Add(separador);

                // Only the outer grid is the cell's view. The content row and the separator are
                // its children in rows 0 and 1.
                celda.View = contenedor;
                return celda;
            }

            /// <summary>
            /// Resolves a resource key the way a XAML static lookup would: first in the page's
            /// (root's) resources, then in the application's resources. It returns null if neither
            /// has the key or either level is missing. Callers cast the result to Style, so a
            /// missing key gives a null style rather than an exception.
            /// </summary>
            private object BuscarRecurso(string clave) {
                object valor;
                if (root != null && root.Resources != null && root.Resources.TryGetValue(clave, out valor)) {
                    return valor;
                }
                if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(clave, out valor)) {
                    return valor;
                }
                return null;
            }
        }
    }
}
