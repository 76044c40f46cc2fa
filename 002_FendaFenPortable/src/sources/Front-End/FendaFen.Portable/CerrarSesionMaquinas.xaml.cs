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
      internal CerrarSesionMaquinas root;

      internal object LoadDataTemplate()
      {
        var parentView = new Grid() {
          Margin = new Thickness(15,0,15,0)
        };
        var parentView1 = new Frame() {
          HorizontalOptions = LayoutOptions.FillAndExpand,
          BackgroundColor = Color.FromRgb(37, 40, 51),
          CornerRadius = 5,
          Margin = new Thickness(15,0,15,0),
          HasShadow = false,
          Padding = new Thickness(5)
        };
        var parentView2 = new Grid() {
          RowDefinitions = {
            new RowDefinition() { Height = GridLength.Auto },
            new RowDefinition() { Height = GridLength.Auto }
          }
        };
        var parentView3 = new Label() {
          TextColor = Color.White,
          FontSize = 20,
          Margin = new Thickness(15)
        };
        Grid.SetRow(parentView3, 0);
        parentView3.SetBinding(Label.TextProperty, "nombreMaquina");
        parentView2.Children.Add(parentView3);

        var parentView4 = new Grid() {
          ColumnSpacing = 15,
          ColumnDefinitions = {
            new ColumnDefinition() { Width = new GridLength(2, GridUnitType.Star) },
            new ColumnDefinition() { Width = new GridLength(5, GridUnitType.Star) },
            new ColumnDefinition() { Width = new GridLength(4, GridUnitType.Star) },
            new ColumnDefinition() { Width = new GridLength(3, GridUnitType.Star) }
          }
        };
        Grid.SetRow(parentView4, 1);

        var parentView5 = new Image() {
          Aspect = Aspect.AspectFit,
          HeightRequest = 100
        };
        Grid.SetColumn(parentView5, 0);
        parentView5.SetBinding(Image.SourceProperty, new Binding("imgMaquina", converter: FindConverter("base64ToImageSourceConverter")));
        parentView4.Children.Add(parentView5);

        // Operacion
        var parentView6 = new Frame() {
          BackgroundColor = Color.FromRgb(59, 62, 74),
          CornerRadius = 10,
          Padding = new Thickness(0),
          Margin = new Thickness(5)
        };
        Grid.SetColumn(parentView6, 1);
        parentView6.SetBinding(VisualElement.IsEnabledProperty, "operacionAbierta");
        var tapOperacion = new TapGestureRecognizer() { NumberOfTapsRequired = 1 };
        tapOperacion.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
        tapOperacion.Tapped += root.ClickOperacion;
        parentView6.GestureRecognizers.Add(tapOperacion);

        var parentView7 = new Grid() {
          RowSpacing = 5,
          RowDefinitions = {
            new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) },
            new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) }
          }
        };
        var parentView8 = new Label() {
          Text = LangFile.Operacion,
          TextColor = Color.FromRgb(189, 189, 189),
          VerticalTextAlignment = TextAlignment.End,
          Margin = new Thickness(20,0,0,0),
          FontSize = 15
        };
        Grid.SetRow(parentView8, 0);
        parentView7.Children.Add(parentView8);
        var parentView9 = new Label() {
          TextColor = Color.White,
          VerticalTextAlignment = TextAlignment.Start,
          Margin = new Thickness(20,0,0,0),
          FontSize = 15
        };
        Grid.SetRow(parentView9, 1);
        parentView9.SetBinding(Label.TextProperty, "nombreCompletoOperacion");
        parentView7.Children.Add(parentView9);
        {
          var parentView10 = new Path() {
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
          Grid.SetRowSpan(parentView10, 2);
          parentView10.SetBinding(VisualElement.IsVisibleProperty, "operacionAbierta");
          parentView7.Children.Add(parentView10);
        }
        {
          var parentView11 = new Path() {
            Margin = new Thickness(0,0,35,0),
            Data = (Geometry)new PathGeometryConverter().ConvertFromInvariantString("M9.95238 4C11.5829 4 12.9048 5.32182 12.9048 6.95238V23.1905C12.9048 24.821 11.5829 26.1429 9.95238 26.1429V26.1429C8.32183 26.1429 7 24.821 7 23.1905V6.95238C7 5.32183 8.32183 4 9.95238 4V4Z"),
            HorizontalOptions = LayoutOptions.End,
            VerticalOptions = LayoutOptions.CenterAndExpand,
            Fill = new SolidColorBrush(Color.White)
          };
          Grid.SetRowSpan(parentView11, 2);
          parentView11.SetBinding(VisualElement.IsVisibleProperty, "operacionAbierta");
          parentView7.Children.Add(parentView11);
        }
        {
          var parentView12 = new Path() {
            Margin = new Thickness(0,0,25,0),
            Data = (Geometry)new PathGeometryConverter().ConvertFromInvariantString("M18.8096 6.95238C18.8096 5.32183 20.1314 4 21.762 4V4C23.3925 4 24.7143 5.32182 24.7143 6.95238V23.1905C24.7143 24.821 23.3925 26.1429 21.762 26.1429V26.1429C20.1314 26.1429 18.8096 24.821 18.8096 23.1905V6.95238Z"),
            HorizontalOptions = LayoutOptions.End,
            VerticalOptions = LayoutOptions.CenterAndExpand,
            Fill = new SolidColorBrush(Color.White)
          };
          Grid.SetRowSpan(parentView12, 2);
          parentView12.SetBinding(VisualElement.IsVisibleProperty, "operacionAbierta");
          parentView7.Children.Add(parentView12);
        }
        {
          var parentView13 = new Path() {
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
          Grid.SetRowSpan(parentView13, 2);
          parentView13.SetBinding(VisualElement.IsVisibleProperty, new Binding("operacionAbierta", converter: FindConverter("InverseBoolConverter")));
          parentView7.Children.Add(parentView13);
        }
        {
          var parentView14 = new StackLayout() {
            HorizontalOptions = LayoutOptions.EndAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand,
            WidthRequest = 80
          };
          Grid.SetRowSpan(parentView14, 2);
          parentView14.SetBinding(VisualElement.IsVisibleProperty, new Binding("operacionAbierta", converter: FindConverter("InverseBoolConverter")));
          var parentView15 = new Label() {
            Margin = new Thickness(0,0,25,0),
            FontFamily = "FontIcono",
            FontSize = 25,
            HorizontalOptions = LayoutOptions.EndAndExpand,
            Text = "\uE909",
            VerticalOptions = LayoutOptions.CenterAndExpand,
            VerticalTextAlignment = TextAlignment.Center
          };
          parentView14.Children.Add(parentView15);
          parentView7.Children.Add(parentView14);
        }
        parentView6.Content = parentView7;
        parentView4.Children.Add(parentView6);

        // Bonos
        var parentView21 = new Frame() {
          BackgroundColor = Color.FromRgb(59, 62, 74),
          CornerRadius = 10,
          Padding = new Thickness(0),
          Margin = new Thickness(5)
        };
        Grid.SetColumn(parentView21, 2);
        parentView21.SetBinding(VisualElement.IsEnabledProperty, "bonosSinJustificar");
        var tapBonos = new TapGestureRecognizer() { NumberOfTapsRequired = 1 };
        tapBonos.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
        tapBonos.Tapped += root.ClickBonos;
        parentView21.GestureRecognizers.Add(tapBonos);

        var parentView22 = new Grid() {
          RowSpacing = 5,
          RowDefinitions = {
            new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) },
            new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) }
          }
        };
        var parentView23 = new Label() {
          Text = LangFile.Bonos,
          TextColor = Color.FromRgb(189, 189, 189),
          VerticalTextAlignment = TextAlignment.End,
          Margin = new Thickness(20,0,0,0),
          FontSize = 15
        };
        Grid.SetRow(parentView23, 0);
        parentView22.Children.Add(parentView23);
        var parentView24 = new Label() {
          TextColor = Color.White,
          VerticalTextAlignment = TextAlignment.Start,
          Margin = new Thickness(20,0,0,0),
          FontSize = 15
        };
        Grid.SetRow(parentView24, 1);
        parentView24.SetBinding(Label.TextProperty, "tiempoSinJustificar");
        parentView22.Children.Add(parentView24);
        {
          var parentView25 = new Path() {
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
          Grid.SetRowSpan(parentView25, 2);
          parentView25.SetBinding(VisualElement.IsVisibleProperty, "bonosSinJustificar");
          parentView22.Children.Add(parentView25);
        }
        {
          var parentView28 = new Path() {
            Data = (Geometry)new PathGeometryConverter().ConvertFromInvariantString("M20.1614 22.9313H17.5687L18.4473 22.0527H20.1614V22.9313ZM10 19.737V18.8584H6.28516V19.737H10ZM10.9584 16.5416L11.8369 15.6631H6.28516V16.5416H10.9584ZM14.8705 12.6295L15.749 11.751H6.28516V12.6295H14.8705ZM18.1449 9.35513L19.0234 8.47656H6.28516V9.35513H18.1449ZM4.89787 6.87856H20.6214L21.5 6H4.48975C4.16325 6 4 6.15974 4 6.47922V24.9291C4 25.2485 4.24487 25.4083 4.48975 25.4083H21.9575C22.2023 25.4083 22.4472 25.2485 22.4472 25.0089V18.0528L21.4677 19.0323V24.5297H4.89787V6.87856ZM10 22.9313V22.0527H6.28516V22.9313H10ZM19.7256 9.38763L11 18.1007V23H15.914L24.6797 14.2341L24.673 14.2274L27.482 11.3739C27.6457 11.2213 27.7762 11.0368 27.8653 10.8317C27.9544 10.6267 28.0002 10.4056 28 10.1821C28.0033 9.72351 27.827 9.28171 27.5085 8.95067L25.0781 6.50097C24.7502 6.17991 24.3091 6 23.8496 6C23.3901 6 22.9488 6.17991 22.6211 6.50097L19.7256 9.38763ZM20.9642 10.6026L12.7266 18.7892V21.2653H15.1836L23.4413 13.0323L20.9642 10.6026Z"),
            HorizontalOptions = LayoutOptions.End,
            Margin = new Thickness(0,0,25,0),
            VerticalOptions = LayoutOptions.CenterAndExpand,
            Fill = new SolidColorBrush(Color.White)
          };
          Grid.SetRowSpan(parentView28, 2);
          parentView28.SetBinding(VisualElement.IsVisibleProperty, "bonosSinJustificar");
          parentView22.Children.Add(parentView28);
        }
        {
          var parentView30 = new Path() {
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
          Grid.SetRowSpan(parentView30, 2);
          parentView30.SetBinding(VisualElement.IsVisibleProperty, new Binding("bonosSinJustificar", converter: FindConverter("InverseBoolConverter")));
          parentView22.Children.Add(parentView30);
        }
        {
          var parentView32 = new StackLayout() {
            HorizontalOptions = LayoutOptions.EndAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand,
            WidthRequest = 80
          };
          Grid.SetRowSpan(parentView32, 2);
          parentView32.SetBinding(VisualElement.IsVisibleProperty, new Binding("bonosSinJustificar", converter: FindConverter("InverseBoolConverter")));
          var parentView33 = new Label() {
            Margin = new Thickness(0,0,25,0),
            FontFamily = "FontIcono",
            FontSize = 25,
            HorizontalOptions = LayoutOptions.EndAndExpand,
            Text = "\uE909",
            VerticalOptions = LayoutOptions.CenterAndExpand,
            VerticalTextAlignment = TextAlignment.Center
          };
          parentView32.Children.Add(parentView33);
          parentView22.Children.Add(parentView32);
        }
        parentView21.Content = parentView22;
        parentView4.Children.Add(parentView21);

        // Turno
        var parentView34 = new Frame() {
          BackgroundColor = Color.FromRgb(59, 62, 74),
          CornerRadius = 10,
          Padding = new Thickness(0),
          Margin = new Thickness(5)
        };
        Grid.SetColumn(parentView34, 3);
        parentView34.SetBinding(VisualElement.IsEnabledProperty, "turnoAbierto");
        var tapTurnos = new TapGestureRecognizer() { NumberOfTapsRequired = 1 };
        tapTurnos.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
        tapTurnos.Tapped += root.ClickTurnos;
        parentView34.GestureRecognizers.Add(tapTurnos);

        var parentView35 = new Grid() {
          RowSpacing = 5,
          RowDefinitions = {
            new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) },
            new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) }
          }
        };
        var parentView36 = new Label() {
          Text = LangFile.Turno,
          TextColor = Color.FromRgb(189, 189, 189),
          VerticalTextAlignment = TextAlignment.End,
          Margin = new Thickness(20,0,0,0),
          FontSize = 15
        };
        Grid.SetRow(parentView36, 0);
        parentView35.Children.Add(parentView36);
        var parentView37 = new Label() {
          TextColor = Color.White,
          VerticalTextAlignment = TextAlignment.Start,
          Margin = new Thickness(20,0,0,0),
          FontSize = 15
        };
        Grid.SetRow(parentView37, 1);
        parentView37.SetBinding(Label.TextProperty, "tiempoFichado");
        parentView35.Children.Add(parentView37);
        {
          var parentView38 = new Path() {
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
          Grid.SetRowSpan(parentView38, 2);
          parentView38.SetBinding(VisualElement.IsVisibleProperty, "turnoAbierto");
          parentView35.Children.Add(parentView38);
        }
        {
          var parentView41 = new Path() {
            Margin = new Thickness(0,0,35,0),
            Data = (Geometry)new PathGeometryConverter().ConvertFromInvariantString("M9.95238 4C11.5829 4 12.9048 5.32182 12.9048 6.95238V23.1905C12.9048 24.821 11.5829 26.1429 9.95238 26.1429V26.1429C8.32183 26.1429 7 24.821 7 23.1905V6.95238C7 5.32183 8.32183 4 9.95238 4V4Z"),
            HorizontalOptions = LayoutOptions.End,
            VerticalOptions = LayoutOptions.CenterAndExpand,
            Fill = new SolidColorBrush(Color.White)
          };
          Grid.SetRowSpan(parentView41, 2);
          parentView41.SetBinding(VisualElement.IsVisibleProperty, "turnoAbierto");
          parentView35.Children.Add(parentView41);
        }
        {
          var parentView42 = new Path() {
            Margin = new Thickness(0,0,25,0),
            Data = (Geometry)new PathGeometryConverter().ConvertFromInvariantString("M18.8096 6.95238C18.8096 5.32183 20.1314 4 21.762 4V4C23.3925 4 24.7143 5.32182 24.7143 6.95238V23.1905C24.7143 24.821 23.3925 26.1429 21.762 26.1429V26.1429C20.1314 26.1429 18.8096 24.821 18.8096 23.1905V6.95238Z"),
            HorizontalOptions = LayoutOptions.End,
            VerticalOptions = LayoutOptions.CenterAndExpand,
            Fill = new SolidColorBrush(Color.White)
          };
          Grid.SetRowSpan(parentView42, 2);
          parentView42.SetBinding(VisualElement.IsVisibleProperty, "turnoAbierto");
          parentView35.Children.Add(parentView42);
        }
        {
          var parentView43 = new Path() {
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
          Grid.SetRowSpan(parentView43, 2);
          parentView43.SetBinding(VisualElement.IsVisibleProperty, new Binding("turnoAbierto", converter: FindConverter("InverseBoolConverter")));
          parentView35.Children.Add(parentView43);
        }
        {
          var parentView45 = new StackLayout() {
            HorizontalOptions = LayoutOptions.EndAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand,
            WidthRequest = 80
          };
          Grid.SetRowSpan(parentView45, 2);
          parentView45.SetBinding(VisualElement.IsVisibleProperty, new Binding("turnoAbierto", converter: FindConverter("InverseBoolConverter")));
          var parentView46 = new Label() {
            Margin = new Thickness(0,0,25,0),
            FontFamily = "FontIcono",
            FontSize = 25,
            HorizontalOptions = LayoutOptions.EndAndExpand,
            Text = "\uE909",
            VerticalOptions = LayoutOptions.CenterAndExpand,
            VerticalTextAlignment = TextAlignment.Center
          };
          parentView45.Children.Add(parentView46);
          parentView35.Children.Add(parentView45);
        }
        parentView34.Content = parentView35;
        parentView4.Children.Add(parentView34);

        parentView2.Children.Add(parentView4);
        parentView1.Content = parentView2;
        parentView.Children.Add(parentView1);
        return parentView;
      }

      private IValueConverter FindConverter(string key)
      {
        object value;
        if (root.Resources != null && root.Resources.TryGetValue(key, out value))
          return value as IValueConverter;
        if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
          return value as IValueConverter;
        throw new KeyNotFoundException("StaticResource not found for key " + key);
      }
    }
  }
}
