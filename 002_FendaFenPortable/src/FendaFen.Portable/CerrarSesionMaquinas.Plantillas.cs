/*
 * Builds the visual tree for one machine row of the session-closing page: the machine name on top,
 * then a four-column strip with the machine image and three tappable tiles labelled with the
 * localized Operacion, Bonos and Turno texts. Each tile reads a single boolean from the bound item
 * (operacionAbierta, bonosSinJustificar, turnoAbierto). That flag sets the tile's IsEnabled, and
 * through InverseBoolConverter it picks which of two overlay sets is visible: a gold strip with
 * bars or an icon, or a cyan strip with a font glyph. Taps go to the owning page's ClickOperacion,
 * ClickBonos or ClickTurnos handlers, with the row's bound item as the parameter. The root field
 * must be set before LoadDataTemplate runs, because both the handlers and FindConverter's resource
 * lookup go through it.
 */
using System.Collections.Generic;
using FendaFen.Portable.Idiomas;
using Xamarin.Forms;
using Xamarin.Forms.Shapes;
using Xamarin.Forms.Xaml;

namespace FendaFen.Portable
{
  public partial class CerrarSesionMaquinas : ContentPage
  {
    private sealed partial class PlantillaMaquinaCerrarSesion
    {
      /// <summary>
      /// Owning page that supplies the tap handlers and the first resource dictionary searched by
      /// FindConverter. If it is null when LoadDataTemplate runs, the first FindConverter call
      /// fails on root.Resources before any handler is attached.
      /// </summary>
      internal CerrarSesionMaquinas root;

      /// <summary>
      /// Creates a new, independent control tree on every call, so rows never share controls. All
      /// bindings use relative property paths and resolve against whatever BindingContext the
      /// returned Grid gets. Converters are looked up again on each call.
      /// </summary>
      internal object LoadDataTemplate()
      {
        var contenedor = new Grid() {
          Margin = new Thickness(15,0,15,0)
        };
        // The horizontal inset adds up: 15 from the outer Grid's margin plus 15 from this Frame's
        // margin gives 30 units from each side of the row, and the 5-unit padding sits inside
        // that.
        var marco = new Frame() {
          HorizontalOptions = LayoutOptions.FillAndExpand,
          BackgroundColor = Color.FromRgb(37, 40, 51),
          CornerRadius = 5,
          Margin = new Thickness(15,0,15,0),
          HasShadow = false,
          Padding = new Thickness(5)
        };
        // Two auto-height rows: row 0 holds the name label and row 1 holds the column strip, so
        // the row's height follows its content.
        var filas = new Grid() {
          RowDefinitions = {
            new RowDefinition() { Height = GridLength.Auto },
            new RowDefinition() { Height = GridLength.Auto }
          }
        };
        var etiquetaNombre = new Label() {
          TextColor = Color.White,
          FontSize = 20,
          Margin = new Thickness(15)
        };
        Grid.SetRow(etiquetaNombre, 0);
        // Text follows the item's nombreMaquina property.
        etiquetaNombre.SetBinding(Label.TextProperty, "nombreMaquina");
        filas.Children.Add(etiquetaNombre);

        // Star widths split the space left after the three 15-unit gaps in the ratio 2:5:4:3, out
        // of 14 parts. For example, 745 units of width leave 700 after 45 of spacing, giving
        // columns of 100, 250, 200 and 150 for the image, Operacion, Bonos and Turno.
        var columnas = new Grid() {
          ColumnSpacing = 15,
          ColumnDefinitions = {
            new ColumnDefinition() { Width = new GridLength(2, GridUnitType.Star) },
            new ColumnDefinition() { Width = new GridLength(5, GridUnitType.Star) },
            new ColumnDefinition() { Width = new GridLength(4, GridUnitType.Star) },
            new ColumnDefinition() { Width = new GridLength(3, GridUnitType.Star) }
          }
        };
        Grid.SetRow(columnas, 1);

        var imagenMaquina = new Image() {
          Aspect = Aspect.AspectFit,
          HeightRequest = 100
        };
        Grid.SetColumn(imagenMaquina, 0);
        // imgMaquina goes through the base64ToImageSourceConverter resource. If that key exists in
        // neither dictionary, FindConverter throws and building this row stops.
        imagenMaquina.SetBinding(Image.SourceProperty, new Binding("imgMaquina", converter: FindConverter("base64ToImageSourceConverter")));
        columnas.Children.Add(imagenMaquina);

        // Operacion
        var marcoOperacion = new Frame() {
          BackgroundColor = Color.FromRgb(59, 62, 74),
          CornerRadius = 10,
          Padding = new Thickness(0),
          Margin = new Thickness(5)
        };
        Grid.SetColumn(marcoOperacion, 1);
        // The tile is enabled only while operacionAbierta is true, and the overlays below switch
        // on the same flag, so the enabled state and the visuals stay in step.
        marcoOperacion.SetBinding(VisualElement.IsEnabledProperty, "operacionAbierta");
        var tapOperacion = new TapGestureRecognizer() { NumberOfTapsRequired = 1 };
        // The "." path binds the parameter to the whole BindingContext, the row's item. The Tapped
        // handler receives it as TappedEventArgs.Parameter and so knows which machine was tapped.
        tapOperacion.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
        // Each row subscribes the same page handler to its own recognizer. The handler tells rows
        // apart only by the bound parameter.
        tapOperacion.Tapped += root.ClickOperacion;
        marcoOperacion.GestureRecognizers.Add(tapOperacion);

        // Two equal star rows. The title is bottom-aligned in the top row and the value is
        // top-aligned in the bottom row, so the two texts meet at the tile's vertical middle, 5
        // units apart.
        var gridOperacion = new Grid() {
          RowSpacing = 5,
          RowDefinitions = {
            new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) },
            new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) }
          }
        };
        var tituloOperacion = new Label() {
          Text = LangFile.Operacion,
          TextColor = Color.FromRgb(189, 189, 189),
          VerticalTextAlignment = TextAlignment.End,
          Margin = new Thickness(20,0,0,0),
          FontSize = 15
        };
        Grid.SetRow(tituloOperacion, 0);
        gridOperacion.Children.Add(tituloOperacion);
        var valorOperacion = new Label() {
          TextColor = Color.White,
          VerticalTextAlignment = TextAlignment.Start,
          Margin = new Thickness(20,0,0,0),
          FontSize = 15
        };
        Grid.SetRow(valorOperacion, 1);
        // Shows the item's nombreCompletoOperacion under the title.
        valorOperacion.SetBinding(Label.TextProperty, "nombreCompletoOperacion");
        gridOperacion.Children.Add(valorOperacion);
        {
          // The strip is pinned to the tile's right edge at a requested width of 100. Stretch.Fill
          // scales the path to the space it gets, so the numbers inside the path string don't set
          // its on-screen size.
          var franjaOperacionAbierta = new Path() {
            Aspect = Stretch.Fill,
            Data = (Geometry)new PathGeometryConverter().ConvertFromInvariantString("M853.851,623H773.566l29.787-50h50.5a5.32,5.32,0,0,1,5.319,5.319v39.362A5.32,5.32,0,0,1,853.851,623Z"),
            HorizontalOptions = LayoutOptions.End,
            VerticalOptions = LayoutOptions.CenterAndExpand,
            WidthRequest = 100,
            Fill = new LinearGradientBrush() {
              EndPoint = new Point(0, 1),
              GradientStops = {
                new GradientStop() { Offset = 0.1F, Color = Color.FromRgb(255, 188, 27) },
                new GradientStop() { Offset = 1F, Color = Color.FromRgb(128, 94, 14) }
              }
            }
          };
          // Spanning both rows lets the right-edge overlays cover the tile's full height instead
          // of a single row.
          Grid.SetRowSpan(franjaOperacionAbierta, 2);
          // Visible only while operacionAbierta is true. Its counterpart below uses the inverted
          // flag, so exactly one strip shows when both converters resolve.
          franjaOperacionAbierta.SetBinding(VisualElement.IsVisibleProperty, "operacionAbierta");
          gridOperacion.Children.Add(franjaOperacionAbierta);
        }
        {
          // The first of two bar shapes, held 35 units from the right edge. The second uses 25,
          // which places the pair side by side. Both are added after the strip, and later Grid
          // children draw on top, so the bars appear over the gold strip.
          var pausaIzquierdaOperacion = new Path() {
            Margin = new Thickness(0,0,35,0),
            Data = (Geometry)new PathGeometryConverter().ConvertFromInvariantString("M9.95238 4C11.5829 4 12.9048 5.32182 12.9048 6.95238V23.1905C12.9048 24.821 11.5829 26.1429 9.95238 26.1429V26.1429C8.32183 26.1429 7 24.821 7 23.1905V6.95238C7 5.32183 8.32183 4 9.95238 4V4Z"),
            HorizontalOptions = LayoutOptions.End,
            VerticalOptions = LayoutOptions.CenterAndExpand,
            Fill = new SolidColorBrush(Color.White)
          };
          Grid.SetRowSpan(pausaIzquierdaOperacion, 2);
          pausaIzquierdaOperacion.SetBinding(VisualElement.IsVisibleProperty, "operacionAbierta");
          gridOperacion.Children.Add(pausaIzquierdaOperacion);
        }
        {
          // Same role as the left bar, 10 units further right. It is also shown only for the true
          // state.
          var pausaDerechaOperacion = new Path() {
            Margin = new Thickness(0,0,25,0),
            Data = (Geometry)new PathGeometryConverter().ConvertFromInvariantString("M18.8096 6.95238C18.8096 5.32183 20.1314 4 21.762 4V4C23.3925 4 24.7143 5.32182 24.7143 6.95238V23.1905C24.7143 24.821 23.3925 26.1429 21.762 26.1429V26.1429C20.1314 26.1429 18.8096 24.821 18.8096 23.1905V6.95238Z"),
            HorizontalOptions = LayoutOptions.End,
            VerticalOptions = LayoutOptions.CenterAndExpand,
            Fill = new SolidColorBrush(Color.White)
          };
          Grid.SetRowSpan(pausaDerechaOperacion, 2);
          pausaDerechaOperacion.SetBinding(VisualElement.IsVisibleProperty, "operacionAbierta");
          gridOperacion.Children.Add(pausaDerechaOperacion);
        }
        {
          // Same geometry as the open strip but with a cyan-to-dark-cyan gradient, shown for the
          // false state.
          var franjaOperacionCerrada = new Path() {
            Aspect = Stretch.Fill,
            Data = (Geometry)new PathGeometryConverter().ConvertFromInvariantString("M853.851,623H773.566l29.787-50h50.5a5.32,5.32,0,0,1,5.319,5.319v39.362A5.32,5.32,0,0,1,853.851,623Z"),
            HorizontalOptions = LayoutOptions.End,
            VerticalOptions = LayoutOptions.CenterAndExpand,
            WidthRequest = 100,
            Fill = new LinearGradientBrush() {
              EndPoint = new Point(0, 1),
              GradientStops = {
                new GradientStop() { Offset = 0.1F, Color = Color.FromRgb(0, 243, 255) },
                new GradientStop() { Offset = 1F, Color = Color.FromRgb(0, 122, 128) }
              }
            }
          };
          Grid.SetRowSpan(franjaOperacionCerrada, 2);
          // InverseBoolConverter flips the flag. If the resource exists but is not an
          // IValueConverter, FindConverter returns null, no conversion happens, and this strip
          // would follow the flag directly.
          franjaOperacionCerrada.SetBinding(VisualElement.IsVisibleProperty, new Binding("operacionAbierta", converter: FindConverter("InverseBoolConverter")));
          gridOperacion.Children.Add(franjaOperacionCerrada);
        }
        {
          // An 80-wide StackLayout anchored right holds the glyph label. The whole block appears
          // or hides as one unit, again for the false state.
          var bloqueIconoOperacion = new StackLayout() {
            HorizontalOptions = LayoutOptions.EndAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand,
            WidthRequest = 80
          };
          Grid.SetRowSpan(bloqueIconoOperacion, 2);
          bloqueIconoOperacion.SetBinding(VisualElement.IsVisibleProperty, new Binding("operacionAbierta", converter: FindConverter("InverseBoolConverter")));
          // Draws one character from the FontIcono font family. The same glyph and layout appear
          // in all three tiles.
          var iconoOperacion = new Label() {
            Margin = new Thickness(0,0,25,0),
            FontFamily = "FontIcono",
            FontSize = 25,
            HorizontalOptions = LayoutOptions.EndAndExpand,
            Text = "\uE909",
            VerticalOptions = LayoutOptions.CenterAndExpand,
            VerticalTextAlignment = TextAlignment.Center
          };
          bloqueIconoOperacion.Children.Add(iconoOperacion);
          gridOperacion.Children.Add(bloqueIconoOperacion);
        }
        // The tile's grid becomes the Frame's content only after every overlay is added. Child
        // order decides the drawing order.
        marcoOperacion.Content = gridOperacion;
        columnas.Children.Add(marcoOperacion);

        // Bonos
        var marcoBonos = new Frame() {
          BackgroundColor = Color.FromRgb(59, 62, 74),
          CornerRadius = 10,
          Padding = new Thickness(0),
          Margin = new Thickness(5)
        };
        Grid.SetColumn(marcoBonos, 2);
        // The Bonos tile is enabled and shows its gold overlays only while bonosSinJustificar is
        // true.
        marcoBonos.SetBinding(VisualElement.IsEnabledProperty, "bonosSinJustificar");
        var tapBonos = new TapGestureRecognizer() { NumberOfTapsRequired = 1 };
        tapBonos.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
        // Same pattern as Operacion: the item goes in as the tap parameter, and ClickBonos on the
        // page handles it.
        tapBonos.Tapped += root.ClickBonos;
        marcoBonos.GestureRecognizers.Add(tapBonos);

        var gridBonos = new Grid() {
          RowSpacing = 5,
          RowDefinitions = {
            new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) },
            new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) }
          }
        };
        var tituloBonos = new Label() {
          Text = LangFile.Bonos,
          TextColor = Color.FromRgb(189, 189, 189),
          VerticalTextAlignment = TextAlignment.End,
          Margin = new Thickness(20,0,0,0),
          FontSize = 15
        };
        Grid.SetRow(tituloBonos, 0);
        gridBonos.Children.Add(tituloBonos);
        var valorBonos = new Label() {
          TextColor = Color.White,
          VerticalTextAlignment = TextAlignment.Start,
          Margin = new Thickness(20,0,0,0),
          FontSize = 15
        };
        Grid.SetRow(valorBonos, 1);
        // The value line shows tiempoSinJustificar, not a name as in the Operacion tile.
        valorBonos.SetBinding(Label.TextProperty, "tiempoSinJustificar");
        gridBonos.Children.Add(valorBonos);
        {
          var franjaBonosSinJustificar = new Path() {
            Aspect = Stretch.Fill,
            Data = (Geometry)new PathGeometryConverter().ConvertFromInvariantString("M853.851,623H773.566l29.787-50h50.5a5.32,5.32,0,0,1,5.319,5.319v39.362A5.32,5.32,0,0,1,853.851,623Z"),
            HorizontalOptions = LayoutOptions.End,
            VerticalOptions = LayoutOptions.CenterAndExpand,
            WidthRequest = 100,
            Fill = new LinearGradientBrush() {
              EndPoint = new Point(0, 1),
              GradientStops = {
                new GradientStop() { Offset = 0.1F, Color = Color.FromRgb(255, 188, 27) },
                new GradientStop() { Offset = 1F, Color = Color.FromRgb(128, 94, 14) }
              }
            }
          };
          Grid.SetRowSpan(franjaBonosSinJustificar, 2);
          franjaBonosSinJustificar.SetBinding(VisualElement.IsVisibleProperty, "bonosSinJustificar");
          gridBonos.Children.Add(franjaBonosSinJustificar);
        }
        {
          // In the true state this tile shows a single path icon in place of the pair of bars used
          // by the other two tiles. It keeps the same 25-unit right margin and is added after the
          // gold strip, so it draws over it.
          var iconoJustificarBonos = new Path() {
            Data = (Geometry)new PathGeometryConverter().ConvertFromInvariantString("M20.1614 22.9313H17.5687L18.4473 22.0527H20.1614V22.9313ZM10 19.737V18.8584H6.28516V19.737H10ZM10.9584 16.5416L11.8369 15.6631H6.28516V16.5416H10.9584ZM14.8705 12.6295L15.749 11.751H6.28516V12.6295H14.8705ZM18.1449 9.35513L19.0234 8.47656H6.28516V9.35513H18.1449ZM4.89787 6.87856H20.6214L21.5 6H4.48975C4.16325 6 4 6.15974 4 6.47922V24.9291C4 25.2485 4.24487 25.4083 4.48975 25.4083H21.9575C22.2023 25.4083 22.4472 25.2485 22.4472 25.0089V18.0528L21.4677 19.0323V24.5297H4.89787V6.87856ZM10 22.9313V22.0527H6.28516V22.9313H10ZM19.7256 9.38763L11 18.1007V23H15.914L24.6797 14.2341L24.673 14.2274L27.482 11.3739C27.6457 11.2213 27.7762 11.0368 27.8653 10.8317C27.9544 10.6267 28.0002 10.4056 28 10.1821C28.0033 9.72351 27.827 9.28171 27.5085 8.95067L25.0781 6.50097C24.7502 6.17991 24.3091 6 23.8496 6C23.3901 6 22.9488 6.17991 22.6211 6.50097L19.7256 9.38763ZM20.9642 10.6026L12.7266 18.7892V21.2653H15.1836L23.4413 13.0323L20.9642 10.6026Z"),
            HorizontalOptions = LayoutOptions.End,
            Margin = new Thickness(0,0,25,0),
            VerticalOptions = LayoutOptions.CenterAndExpand,
            Fill = new SolidColorBrush(Color.White)
          };
          Grid.SetRowSpan(iconoJustificarBonos, 2);
          iconoJustificarBonos.SetBinding(VisualElement.IsVisibleProperty, "bonosSinJustificar");
          gridBonos.Children.Add(iconoJustificarBonos);
        }
        {
          var franjaBonosJustificados = new Path() {
            Aspect = Stretch.Fill,
            Data = (Geometry)new PathGeometryConverter().ConvertFromInvariantString("M853.851,623H773.566l29.787-50h50.5a5.32,5.32,0,0,1,5.319,5.319v39.362A5.32,5.32,0,0,1,853.851,623Z"),
            HorizontalOptions = LayoutOptions.End,
            VerticalOptions = LayoutOptions.CenterAndExpand,
            WidthRequest = 100,
            Fill = new LinearGradientBrush() {
              EndPoint = new Point(0, 1),
              GradientStops = {
                new GradientStop() { Offset = 0.1F, Color = Color.FromRgb(0, 243, 255) },
                new GradientStop() { Offset = 1F, Color = Color.FromRgb(0, 122, 128) }
              }
            }
          };
          Grid.SetRowSpan(franjaBonosJustificados, 2);
          // The cyan strip and the glyph block for Bonos appear only when bonosSinJustificar is
          // false.
          franjaBonosJustificados.SetBinding(VisualElement.IsVisibleProperty, new Binding("bonosSinJustificar", converter: FindConverter("InverseBoolConverter")));
          gridBonos.Children.Add(franjaBonosJustificados);
        }
        {
          var bloqueIconoBonos = new StackLayout() {
            HorizontalOptions = LayoutOptions.EndAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand,
            WidthRequest = 80
          };
          Grid.SetRowSpan(bloqueIconoBonos, 2);
          bloqueIconoBonos.SetBinding(VisualElement.IsVisibleProperty, new Binding("bonosSinJustificar", converter: FindConverter("InverseBoolConverter")));
          var iconoBonos = new Label() {
            Margin = new Thickness(0,0,25,0),
            FontFamily = "FontIcono",
            FontSize = 25,
            HorizontalOptions = LayoutOptions.EndAndExpand,
            Text = "\uE909",
            VerticalOptions = LayoutOptions.CenterAndExpand,
            VerticalTextAlignment = TextAlignment.Center
          };
          bloqueIconoBonos.Children.Add(iconoBonos);
          gridBonos.Children.Add(bloqueIconoBonos);
        }
        marcoBonos.Content = gridBonos;
        columnas.Children.Add(marcoBonos);

        // Turno
        var marcoTurno = new Frame() {
          BackgroundColor = Color.FromRgb(59, 62, 74),
          CornerRadius = 10,
          Padding = new Thickness(0),
          Margin = new Thickness(5)
        };
        Grid.SetColumn(marcoTurno, 3);
        // The Turno tile keys everything off turnoAbierto. Its structure matches the Operacion
        // tile, down to the bar margins.
        marcoTurno.SetBinding(VisualElement.IsEnabledProperty, "turnoAbierto");
        var tapTurnos = new TapGestureRecognizer() { NumberOfTapsRequired = 1 };
        tapTurnos.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
        // Taps go to ClickTurnos with the row's item as the parameter.
        tapTurnos.Tapped += root.ClickTurnos;
        marcoTurno.GestureRecognizers.Add(tapTurnos);

        var gridTurno = new Grid() {
          RowSpacing = 5,
          RowDefinitions = {
            new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) },
            new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) }
          }
        };
        var tituloTurno = new Label() {
          Text = LangFile.Turno,
          TextColor = Color.FromRgb(189, 189, 189),
          VerticalTextAlignment = TextAlignment.End,
          Margin = new Thickness(20,0,0,0),
          FontSize = 15
        };
        Grid.SetRow(tituloTurno, 0);
        gridTurno.Children.Add(tituloTurno);
        var valorTurno = new Label() {
          TextColor = Color.White,
          VerticalTextAlignment = TextAlignment.Start,
          Margin = new Thickness(20,0,0,0),
          FontSize = 15
        };
        Grid.SetRow(valorTurno, 1);
        // The value line shows tiempoFichado.
        valorTurno.SetBinding(Label.TextProperty, "tiempoFichado");
        gridTurno.Children.Add(valorTurno);
        {
          var franjaTurnoAbierto = new Path() {
            Aspect = Stretch.Fill,
            Data = (Geometry)new PathGeometryConverter().ConvertFromInvariantString("M853.851,623H773.566l29.787-50h50.5a5.32,5.32,0,0,1,5.319,5.319v39.362A5.32,5.32,0,0,1,853.851,623Z"),
            HorizontalOptions = LayoutOptions.End,
            VerticalOptions = LayoutOptions.CenterAndExpand,
            WidthRequest = 100,
            Fill = new LinearGradientBrush() {
              EndPoint = new Point(0, 1),
              GradientStops = {
                new GradientStop() { Offset = 0.1F, Color = Color.FromRgb(255, 188, 27) },
                new GradientStop() { Offset = 1F, Color = Color.FromRgb(128, 94, 14) }
              }
            }
          };
          Grid.SetRowSpan(franjaTurnoAbierto, 2);
          franjaTurnoAbierto.SetBinding(VisualElement.IsVisibleProperty, "turnoAbierto");
          gridTurno.Children.Add(franjaTurnoAbierto);
        }
        {
          // Left bar at a 35-unit right margin, paired with the right bar at 25. Both show only
          // while turnoAbierto is true.
          var pausaIzquierdaTurno = new Path() {
            Margin = new Thickness(0,0,35,0),
            Data = (Geometry)new PathGeometryConverter().ConvertFromInvariantString("M9.95238 4C11.5829 4 12.9048 5.32182 12.9048 6.95238V23.1905C12.9048 24.821 11.5829 26.1429 9.95238 26.1429V26.1429C8.32183 26.1429 7 24.821 7 23.1905V6.95238C7 5.32183 8.32183 4 9.95238 4V4Z"),
            HorizontalOptions = LayoutOptions.End,
            VerticalOptions = LayoutOptions.CenterAndExpand,
            Fill = new SolidColorBrush(Color.White)
          };
          Grid.SetRowSpan(pausaIzquierdaTurno, 2);
          pausaIzquierdaTurno.SetBinding(VisualElement.IsVisibleProperty, "turnoAbierto");
          gridTurno.Children.Add(pausaIzquierdaTurno);
        }
        {
          var pausaDerechaTurno = new Path() {
            Margin = new Thickness(0,0,25,0),
            Data = (Geometry)new PathGeometryConverter().ConvertFromInvariantString("M18.8096 6.95238C18.8096 5.32183 20.1314 4 21.762 4V4C23.3925 4 24.7143 5.32182 24.7143 6.95238V23.1905C24.7143 24.821 23.3925 26.1429 21.762 26.1429V26.1429C20.1314 26.1429 18.8096 24.821 18.8096 23.1905V6.95238Z"),
            HorizontalOptions = LayoutOptions.End,
            VerticalOptions = LayoutOptions.CenterAndExpand,
            Fill = new SolidColorBrush(Color.White)
          };
          Grid.SetRowSpan(pausaDerechaTurno, 2);
          pausaDerechaTurno.SetBinding(VisualElement.IsVisibleProperty, "turnoAbierto");
          gridTurno.Children.Add(pausaDerechaTurno);
        }
        {
          var franjaTurnoCerrado = new Path() {
            Aspect = Stretch.Fill,
            Data = (Geometry)new PathGeometryConverter().ConvertFromInvariantString("M853.851,623H773.566l29.787-50h50.5a5.32,5.32,0,0,1,5.319,5.319v39.362A5.32,5.32,0,0,1,853.851,623Z"),
            HorizontalOptions = LayoutOptions.End,
            VerticalOptions = LayoutOptions.CenterAndExpand,
            WidthRequest = 100,
            Fill = new LinearGradientBrush() {
              EndPoint = new Point(0, 1),
              GradientStops = {
                new GradientStop() { Offset = 0.1F, Color = Color.FromRgb(0, 243, 255) },
                new GradientStop() { Offset = 1F, Color = Color.FromRgb(0, 122, 128) }
              }
            }
          };
          Grid.SetRowSpan(franjaTurnoCerrado, 2);
          // When turnoAbierto is false, the cyan strip and the glyph block below replace the gold
          // strip and bars.
          franjaTurnoCerrado.SetBinding(VisualElement.IsVisibleProperty, new Binding("turnoAbierto", converter: FindConverter("InverseBoolConverter")));
          gridTurno.Children.Add(franjaTurnoCerrado);
        }
        {
          var bloqueIconoTurno = new StackLayout() {
            HorizontalOptions = LayoutOptions.EndAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand,
            WidthRequest = 80
          };
          Grid.SetRowSpan(bloqueIconoTurno, 2);
          bloqueIconoTurno.SetBinding(VisualElement.IsVisibleProperty, new Binding("turnoAbierto", converter: FindConverter("InverseBoolConverter")));
          var iconoTurno = new Label() {
            Margin = new Thickness(0,0,25,0),
            FontFamily = "FontIcono",
            FontSize = 25,
            HorizontalOptions = LayoutOptions.EndAndExpand,
            Text = "\uE909",
            VerticalOptions = LayoutOptions.CenterAndExpand,
            VerticalTextAlignment = TextAlignment.Center
          };
          bloqueIconoTurno.Children.Add(iconoTurno);
          gridTurno.Children.Add(bloqueIconoTurno);
        }
        marcoTurno.Content = gridTurno;
        columnas.Children.Add(marcoTurno);

        // The column strip was given row 1 earlier, so adding it last still places it under the
        // name label.
        filas.Children.Add(columnas);
        marco.Content = filas;
        contenedor.Children.Add(marco);
        // The returned outer Grid is the root of the row. Bindings in the tree resolve once it
        // receives its BindingContext.
        return contenedor;
      }

      /// <summary>
      /// Resolves a converter by resource key. The page's own Resources are searched first, so a
      /// page entry overrides an application entry with the same key. A value of another type comes
      /// back as null instead of raising an error.
      /// </summary>
      private IValueConverter FindConverter(string key)
      {
        object value;
        // The null check covers a page that has no resource dictionary at all. TryGetValue then
        // only reports whether the key exists.
        if (root.Resources != null && root.Resources.TryGetValue(key, out value))
          return value as IValueConverter;
        // Application-wide resources are the fallback when the page lacks the key or has no
        // dictionary.
        if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
          return value as IValueConverter;
        // Neither dictionary has the key, so template creation fails here with the key in the
        // message. Nothing falls back to a binding without a converter.
        throw new KeyNotFoundException("StaticResource not found for key " + key);
      }
    }
  }
}
