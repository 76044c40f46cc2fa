/*
 * Builds the Telerik list-view cell template that draws one maintenance row on the Mantenimientos
 * page. A six-column grid holds a status colour frame, the description, the next date, the
 * remaining hours, a PDF icon and an on/off switch. Each binding resolves against the item shown
 * in that row. A tap on the icon goes to the page's AbrirPDF handler with the item as parameter,
 * and flipping the switch goes to modificarMantenimiento.
 */
using System.Collections.Generic;
using Telerik.XamarinForms.DataControls.ListView;
using Xamarin.Forms;

namespace FendaFen.Portable
{
        public partial class Mantenimientos : ContentPage
        {
            //--------------------------------
            private ListViewTemplateCell crearPlantillaMantenimiento()
            {
                var item_template_cell = new ListViewTemplateCell();

                // Star widths are proportional: 1+64+20+6+4+10 = 105 shares, so the description
                // column gets 64/105 (about 61%) of the row width and the status frame about 1%.
                var main_grid = new Grid
                {
                    StyleClass = new List<string> { "linea-mantenimiento" },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(64, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(20, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(6, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) },
                    }
                };

                //PROXIMO MANTENIMIENTO O DESCRIPCION
                var texto = new Label() { VerticalOptions = LayoutOptions.Center, LineBreakMode = LineBreakMode.WordWrap } ;
                Grid.SetColumn(texto, 1);
                texto.SetBinding(Label.TextProperty, new Binding("textoMantenimiento"));
                // A dynamic resource, unlike a static lookup, picks up a new "textolistado_key"
                // style if the resource dictionary entry is replaced at runtime.
                texto.SetDynamicResource( VisualElement.StyleProperty,"textolistado_key");
                main_grid.Children.Add(texto);

                //FECHA PROXIMO MANTENIMIENTO
                var fechaTexto = new Label() { VerticalOptions = LayoutOptions.Center };
                Grid.SetColumn(fechaTexto, 2);
                fechaTexto.SetBinding(Label.TextProperty, new Binding("fechaProximo"));
                fechaTexto.SetDynamicResource(VisualElement.StyleProperty, "textolistado_key");
                main_grid.Children.Add(fechaTexto);

                //TIEMPO RESTANTE
                var tiempoRestanteTexto = new Label() { VerticalOptions = LayoutOptions.Center };
                Grid.SetColumn(tiempoRestanteTexto, 3);
                // F0 prints no decimals, so a tiempoRestante of 12.6 shows as "13 h".
                tiempoRestanteTexto.SetBinding(Label.TextProperty, new Binding("tiempoRestante", stringFormat: "{0:F0} h"));
                tiempoRestanteTexto.SetDynamicResource(VisualElement.StyleProperty, "textolistado_key");
                main_grid.Children.Add(tiempoRestanteTexto);

                //PDF
                var pdf = new Image { Source = ImageSource.FromFile("descargarpdf.png") };
                Grid.SetColumn(pdf, 4);
                // The icon is visible only when the row's tienePDF is true.
                pdf.SetBinding(Image.IsVisibleProperty, new Binding("tienePDF"));
                pdf.HorizontalOptions = LayoutOptions.EndAndExpand;
                pdf.WidthRequest = 35;

                //le sumamos un evento al clickear un pdf
                var tgrPDF = new TapGestureRecognizer();
                tgrPDF.Tapped += AbrirPDF;
                // Binding "." passes the whole row item as CommandParameter, which lets AbrirPDF
                // tell which maintenance was tapped.
                tgrPDF.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                pdf.GestureRecognizers.Add(tgrPDF);
                main_grid.Children.Add(pdf);


                //COLOR QUE REPRESENTA EL ESTADO
                var color_grid = new Frame { CornerRadius = 10 };
                Grid.SetColumn(color_grid, 0);
                color_grid.SetBinding(Frame.BackgroundColorProperty, new Binding("colorEstado"));
                main_grid.Children.Add(color_grid);

                //ACTIVAR O DESACTIVAR UN MANTENIMIENTO
                var toggle = new Switch { VerticalOptions = LayoutOptions.Center};
                // Row 0 of the inner grid, the same cell as the separator, so the switch is drawn
                // over it.
                Grid.SetRow(toggle, 0);
                toggle.StyleId = "ToggleSwitch";

                // The handler receives the Switch as sender; this switch sets no binding or
                // BindingContext of its own, so it inherits the row's item through the grid.
                toggle.Toggled += modificarMantenimiento; 

                //AMBOS VAN A ESTAR EN UN GRID
                var interiorPuesto = new Grid { HorizontalOptions  = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
                Grid.SetColumn(interiorPuesto, 5);
                // A single Auto row sizes to the taller of the separator and the switch.
                interiorPuesto.RowDefinitions.Add(new RowDefinition {Height = new GridLength(1, GridUnitType.Auto) });

                // A thin 1-unit bar with 3/7 margins behind the switch; it is white on UWP and
                // transparent on Android and iOS.
                var grid_separador = new Frame { CornerRadius = 10, HeightRequest = 1, Padding = new Thickness(0), Margin = new Thickness(3, 7), HasShadow = false, BackgroundColor = new Xamarin.Forms.OnPlatform<Color>    {
                    Platforms =
                    {
                        new On { Platform = new List<string> { "UWP" }, Value = Color.White },
                        new On { Platform = new List<string> { "Android", "iOS" }, Value = Color.Transparent }
                    }
                } };
                Grid.SetRow(grid_separador, 0);

                // Children added later draw on top, so the separator goes first and the switch
                // stays above it.
                interiorPuesto.Children.Add(grid_separador);
                interiorPuesto.Children.Add(toggle);

                main_grid.Children.Add(interiorPuesto);


                item_template_cell.View = main_grid;

                return item_template_cell;
            }
        }
}
