/*
 * Builds in code the view for one machine card: an outer grid, shown or hidden by the bound
 * visible value, holds a three-row grid with the machine image, its name and a shift button. The
 * button starts with the end-shift text and an orange colour, and two triggers change its colour
 * and text from the bound activo and activoOtro values. Styles and the converter are found through
 * BuscarRecurso, which searches the page first and then the application. The root field must be
 * set before LoadDataTemplate runs, because the resource lookup and the click handler both read
 * it.
 */
using System.Collections.Generic;
using FendaFen.Portable.Idiomas;
using Telerik.XamarinForms.Input;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace FendaFen.Portable {

    public partial class Turnos : ContentPage {
        private sealed partial class PlantillaTurnoMaquina {
            /// <summary>
            /// Owning page that supplies the Clicked handler and the first resource dictionary
            /// searched. If it is null, LoadDataTemplate throws at the first resource lookup.
            /// </summary>
            internal Turnos root;

            internal object LoadDataTemplate() {
                var gridContenedor = new Grid();
                // Each built card gets its own name scope, so the button name registered below
                // does not clash with the same name on other cards.
                var nameScope = new NameScope();
                NameScope.SetNameScope(gridContenedor, nameScope);

                gridContenedor.HeightRequest = 300.0;
                gridContenedor.SetBinding(VisualElement.IsVisibleProperty, new Binding("visible"));
                gridContenedor.VerticalOptions = LayoutOptions.Center;

                var gridTarjeta = new Grid();
                // Star heights split the card 70/10/20. With the 300 height, that gives the image
                // about 210 units, the name about 30 and the button about 60, before row spacing.
                gridTarjeta.RowDefinitions.Add(new RowDefinition { Height = new GridLength(70, GridUnitType.Star) });
                gridTarjeta.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10, GridUnitType.Star) });
                gridTarjeta.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20, GridUnitType.Star) });

                var imagen = new Image {
                    Aspect = Aspect.AspectFit,
                    BackgroundColor = Color.Transparent,
                    IsOpaque = false
                };
                Grid.SetRow(imagen, 0);
                // The converter is resolved once, when the template is built. If neither
                // dictionary holds the key, the application indexer throws.
                imagen.SetBinding(Image.SourceProperty, new Binding("imagenModelo", converter: (IValueConverter)BuscarRecurso("base64ToImageSourceConverter")));
                gridTarjeta.Children.Add(imagen);

                var etiquetaNombre = new Label {
                    HorizontalTextAlignment = TextAlignment.Center
                };
                Grid.SetRow(etiquetaNombre, 1);
                etiquetaNombre.Style = (Style)BuscarRecurso("nombre-maquina_key");
                etiquetaNombre.SetBinding(Label.TextProperty, new Binding("nombre"));
                gridTarjeta.Children.Add(etiquetaNombre);

                var botonTurno = new RadButton();
                ((INameScope)nameScope).RegisterName("RadButtonIniciarTerminarTurno", botonTurno);
                // An existing StyleId is kept; only a missing one takes the registered name.
                if (botonTurno.StyleId == null) {
                    botonTurno.StyleId = "RadButtonIniciarTerminarTurno";
                }
                Grid.SetRow(botonTurno, 2);
                botonTurno.SetValue(RadButton.HorizontalContentAlignmentProperty, TextAlignment.Center);
                botonTurno.BackgroundColor = Color.DarkOrange;
                // Every card attaches the same page handler.
                botonTurno.Clicked += root.IniciarTerminarTurno_Clicked;
                botonTurno.FontSize = 20.0;
                botonTurno.IsVisible = true;
                botonTurno.Style = (Style)BuscarRecurso("btn-aceptar_key");
                botonTurno.StyleClass = new List<string> { "boton" };
                // This default text and the orange colour stay when neither trigger matches, for
                // example when activo is true and activoOtro is false.
                botonTurno.Text = LangFile.TerminarTurno;
                botonTurno.VerticalOptions = LayoutOptions.End;

                // Matches when the bound activoOtro equals the string true. The button then turns
                // red and its text is bound to turnoOcupadoPor.
                var triggerOcupado = new DataTrigger(typeof(RadButton)) {
                    Binding = new Binding("activoOtro"),
                    Value = "true"
                };
                triggerOcupado.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.FromHex("#F35049") });
                triggerOcupado.Setters.Add(new Setter { Property = Button.TextProperty, Value = new Binding("turnoOcupadoPor") });
                triggerOcupado.Setters.Add(new Setter { Property = RadButton.HorizontalContentAlignmentProperty, Value = TextAlignment.Center });
                botonTurno.Triggers.Add(triggerOcupado);

                // Both activo and activoOtro must equal false for the teal colour and the
                // start-shift text. This trigger cannot match together with the one above, because
                // it needs activoOtro to be false.
                var triggerLibre = new MultiTrigger(typeof(RadButton));
                triggerLibre.Conditions.Add(new BindingCondition { Binding = new Binding("activo"), Value = "false" });
                triggerLibre.Conditions.Add(new BindingCondition { Binding = new Binding("activoOtro"), Value = "false" });
                triggerLibre.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.FromHex("#00c0d5") });
                triggerLibre.Setters.Add(new Setter { Property = RadButton.HorizontalContentAlignmentProperty, Value = TextAlignment.Center });
                triggerLibre.Setters.Add(new Setter { Property = Button.TextProperty, Value = LangFile.ComenzarTurno });
                botonTurno.Triggers.Add(triggerLibre);

                gridTarjeta.Children.Add(botonTurno);
                gridContenedor.Children.Add(gridTarjeta);
                return gridContenedor;
            }

            private object BuscarRecurso(string clave) {
                // A page resource wins over an application resource with the same key.
                if (root.Resources.TryGetValue(clave, out var valor)) {
                    return valor;
                }
                return Application.Current.Resources[clave];
            }
        }
    }
}
