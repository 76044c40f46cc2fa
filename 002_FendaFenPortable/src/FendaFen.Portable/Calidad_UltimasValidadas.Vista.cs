/*
 * Builds the page's view in code: a bottom side drawer around a bound header and list, plus
 * loading and photo popups opened through binding properties.
 */
using FendaFen.Portable.Idiomas;
using System.Collections.Generic;
using System.Reflection;
using Telerik.XamarinForms.Common;
using Telerik.XamarinForms.DataControls;
using Telerik.XamarinForms.DataControls.ListView;
using Telerik.XamarinForms.Input;
using Telerik.XamarinForms.Primitives;
using Telerik.XamarinForms.Primitives.SideDrawer;
using Xamarin.Forms;
using Xamarin.Forms.StyleSheets;
using Xamarin.Forms.Xaml;


namespace FendaFen.Portable
{
	public partial class Calidad_UltimasValidadas : ContentPage
	{
		

		public Calidad_UltimasValidadas()
		{
			
			InitializeComponent ();
		}

		/// <summary>
		/// Reads the stylesheet and application resources first, since the controls below use their
		/// fonts, styles and CSS classes.
		/// </summary>
		private void InitializeComponent()
		{
			Resources.Add(StyleSheet.FromResource("Styles/estilos.css", typeof(Calidad_UltimasValidadas).GetTypeInfo().Assembly));

			var fuenteIconos = (string)Application.Current.Resources["IconsFont"];
			var estiloBotonAtras = (Style)Application.Current.Resources["boton-atras_key"];
			var estiloTitulo = (Style)Application.Current.Resources["titulo_key"];
			var estiloListado = (Style)Application.Current.Resources["label-listado_key"];

			var raiz = new Grid { RowSpacing = 0 };
			raiz.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
			raiz.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

			Drawer = new RadSideDrawer
			{
				DrawerLength = 200,
				DrawerLocation = SideDrawerLocation.Bottom
			};

			var contenidoPrincipal = new Grid { RowSpacing = 0 };
			contenidoPrincipal.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10, GridUnitType.Star) });
			contenidoPrincipal.RowDefinitions.Add(new RowDefinition { Height = new GridLength(5, GridUnitType.Star) });
			contenidoPrincipal.RowDefinitions.Add(new RowDefinition { Height = new GridLength(75, GridUnitType.Star) });

			// Barra de navegación
			var barraNavegacion = new Grid
			{
				RowSpacing = 0,
				StyleClass = new List<string> { "navbar" }
			};

			var barra = new Grid();
			Grid.SetColumn(barra, 0);
			barra.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
			barra.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
			barra.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
			barra.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

			back_button = new RadButton
			{
				FontFamily = fuenteIconos,
				Text = "\uE820",
				IsVisible = true,
				Style = estiloBotonAtras,
				WidthRequest = 40,
				Rotation = 180,
				FontSize = 20
			};
			back_button.Clicked += Back;
			barra.Children.Add(back_button);

			var logo = new Image
			{
				StyleClass = new List<string> { "logo" },
				Source = "logo.png",
				HeightRequest = 40,
				HorizontalOptions = LayoutOptions.Start,
				Margin = new Thickness(20, 0, 0, 0)
			};
			Grid.SetColumn(logo, 1);
			barra.Children.Add(logo);

			var titulo = new Label
			{
				VerticalTextAlignment = TextAlignment.Center,
				Style = estiloTitulo,
				Text = LangFile.Calidad
			};
			Grid.SetColumn(titulo, 2);
			barra.Children.Add(titulo);

			Operario = new StackLayout
			{
				Margin = new Thickness(10, 0),
				BackgroundColor = Color.Transparent,
				HeightRequest = 56,
				HorizontalOptions = LayoutOptions.End,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				Orientation = StackOrientation.Horizontal
			};
			Grid.SetColumn(Operario, 3);

			Operario.Children.Add(new Label
			{
				FontFamily = "FontIcono",
				Style = estiloTitulo,
				HorizontalOptions = LayoutOptions.Center,
				Text = "\uE982",
				TextColor = Color.White,
				VerticalOptions = LayoutOptions.Center
			});

			NombreOperario = new Label
			{
				FontFamily = "FontIcono",
				HorizontalOptions = LayoutOptions.Center,
				Style = estiloTitulo,
				TextColor = Color.White,
				VerticalOptions = LayoutOptions.Center
			};
			Operario.Children.Add(NombreOperario);
			barra.Children.Add(Operario);

			barraNavegacion.Children.Add(barra);
			contenidoPrincipal.Children.Add(barraNavegacion);

			var subtitulo = new Label { Style = estiloTitulo };
			subtitulo.SetBinding(Label.TextProperty, "PrimerTabTitulo");
			Grid.SetRow(subtitulo, 1);
			contenidoPrincipal.Children.Add(subtitulo);

			// Datos
			contenedorDatos = new StackLayout();
			Grid.SetRow(contenedorDatos, 2);
			contenedorDatos.SetBinding(VisualElement.IsVisibleProperty, "ContenedorDatosVisible");

			var datos = new Grid { VerticalOptions = LayoutOptions.FillAndExpand };
			datos.RowDefinitions.Add(new RowDefinition { Height = new GridLength(12, GridUnitType.Star) });
			datos.RowDefinitions.Add(new RowDefinition { Height = new GridLength(78, GridUnitType.Star) });
			datos.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20, GridUnitType.Star) });

			var bordeCabecera = new RadBorder
			{
				BackgroundColor = Color.FromRgb(26, 33, 46),
				BorderThickness = new Thickness(0),
				Margin = new Thickness(5, 5, 5, 0),
				CornerRadius = new Thickness(10),
				VerticalOptions = LayoutOptions.FillAndExpand
			};
			Grid.SetRow(bordeCabecera, 0);

			var cabecera = new Grid
			{
				VerticalOptions = LayoutOptions.Center,
				StyleClass = new List<string> { "label-listado-cont" }
			};
			foreach (var ancho in new[] { 5, 10, 5, 7, 7, 7, 15, 15, 10, 7, 5 })
			{
				cabecera.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(ancho, GridUnitType.Star) });
			}

			var titulosColumnas = new[]
			{
				LangFile.critico,
				LangFile.Valor,
				LangFile.Tipo,
				LangFile.valorNominal,
				LangFile.menosTolerancia,
				LangFile.masTolerancia,
				LangFile.utillaje,
				LangFile.nSerieUtillaje,
				LangFile.medicion,
				LangFile.documento,
				LangFile.Foto
			};
			for (int columna = 0; columna < titulosColumnas.Length; columna++)
			{
				var etiqueta = new Label
				{
					Text = titulosColumnas[columna],
					HorizontalOptions = LayoutOptions.Center,
					StyleClass = new List<string> { "label-listado" },
					Style = estiloListado
				};
				Grid.SetColumn(etiqueta, columna);
				cabecera.Children.Add(etiqueta);
			}

			bordeCabecera.Content = cabecera;
			datos.Children.Add(bordeCabecera);

			RadList_ValoresPieza1 = new RadListView
			{
				VerticalOptions = LayoutOptions.FillAndExpand,
				StyleClass = new List<string> { "linealist" },
				IsLoadOnDemandEnabled = true,
				LoadOnDemandMode = LoadOnDemandMode.Automatic,
				ItemStyle = new ListViewItemStyle
				{
					BackgroundColor = Color.Transparent,
					BorderWidth = 5
				},
				SelectedItemStyle = new ListViewItemStyle
				{
					BackgroundColor = Color.FromRgb(6, 18, 41),
					BorderColor = Color.FromRgba(255, 245, 186, 136)
				}
			};
			Grid.SetRow(RadList_ValoresPieza1, 1);
			RadList_ValoresPieza1.SetBinding(RadListView.ItemsSourceProperty, "ListaVistaUltimasValidadas");
			DataTemplate_ValoresPieza1 = new DataTemplate(CrearPlantillaValoresPieza1);
			RadList_ValoresPieza1.ItemTemplate = DataTemplate_ValoresPieza1;
			datos.Children.Add(RadList_ValoresPieza1);

			var botones = new Grid { HorizontalOptions = LayoutOptions.Center };
			Grid.SetRow(botones, 2);
			botones.SetBinding(VisualElement.IsVisibleProperty, "datosInicialesCargados");
			botones.RowDefinitions.Add(new RowDefinition { Height = new GridLength(58) });

			Btn_Cancelar1 = new RadButton
			{
				Margin = new Thickness(5),
				Text = LangFile.Cancelar,
				BackgroundColor = Color.FromRgb(241, 106, 114)
			};
			Grid.SetRow(Btn_Cancelar1, 0);
			Grid.SetColumn(Btn_Cancelar1, 1);
			Btn_Cancelar1.SetBinding(VisualElement.IsEnabledProperty, "BotonesEnable");
			Btn_Cancelar1.Clicked += Btn_Cancelar_Clicked;
			botones.Children.Add(Btn_Cancelar1);

			Btn_Aceptar1 = new RadButton
			{
				Margin = new Thickness(5),
				Text = LangFile.Guardar,
				BackgroundColor = Color.FromRgb(0, 192, 213)
			};
			Grid.SetRow(Btn_Aceptar1, 0);
			Grid.SetColumn(Btn_Aceptar1, 2);
			Btn_Aceptar1.SetBinding(VisualElement.IsEnabledProperty, "BotonesEnable");
			Btn_Aceptar1.Clicked += aceptar_Clicked;
			botones.Children.Add(Btn_Aceptar1);

			datos.Children.Add(botones);
			contenedorDatos.Children.Add(datos);
			contenidoPrincipal.Children.Add(contenedorDatos);

			Drawer.MainContent = contenidoPrincipal;
			raiz.Children.Add(Drawer);

			// PopUp de carga
			PopUpCargaStack = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				IsVisible = true
			};
			Grid.SetRow(PopUpCargaStack, 0);
			Grid.SetColumn(PopUpCargaStack, 0);

			PopUpCarga = new RadPopup
			{
				IsModal = true,
				OutsideBackgroundColor = Color.FromRgba(27, 37, 49, 149),
				VerticalOffset = 0,
				Placement = PlacementMode.Center
			};
			PopUpCarga.SetBinding(PopupBase.IsOpenProperty, "IsBusy");

			var bordeCarga = new RadBorder
			{
				CornerRadius = new Thickness(8),
				StyleClass = new List<string> { "popup" },
				Margin = new Thickness(0),
				Padding = new Thickness(0)
			};

			var gridCarga = new Grid { Padding = new Thickness(0) };
			gridCarga.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
			gridCarga.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

			var bloqueCarga = new Grid
			{
				StyleClass = new List<string> { "bloque" },
				HorizontalOptions = LayoutOptions.CenterAndExpand
			};
			bloqueCarga.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
			bloqueCarga.Children.Add(new ActivityIndicator
			{
				IsRunning = true,
				Color = Color.FromRgb(54, 168, 132),
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand
			});

			gridCarga.Children.Add(bloqueCarga);
			bordeCarga.Content = gridCarga;

			var capaCarga = new AbsoluteLayout();
			capaCarga.Children.Add(bordeCarga);
			PopUpCarga.Content = capaCarga;

			PopUpCargaStack.SetValue(RadPopup.PopupProperty, PopUpCarga);
			raiz.Children.Add(PopUpCargaStack);

			// PopUp de foto
			PopUpFotoStack = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				IsVisible = true
			};
			Grid.SetRow(PopUpFotoStack, 0);
			Grid.SetColumn(PopUpFotoStack, 0);

			PopUpFoto = new RadPopup
			{
				IsModal = true,
				OutsideBackgroundColor = Color.FromRgba(27, 37, 49, 149),
				VerticalOffset = 0,
				Placement = PlacementMode.Center
			};
			PopUpFoto.SetBinding(PopupBase.IsOpenProperty, "AbrirPopUpFoto");

			var marcoFoto = new Grid();
			marcoFoto.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
			marcoFoto.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

			var bordeFoto = new RadBorder
			{
				BackgroundColor = Color.FromRgb(26, 33, 46),
				CornerRadius = new Thickness(8),
				StyleClass = new List<string> { "popup" },
				Padding = new Thickness(0)
			};

			var gridFoto = new Grid { Padding = new Thickness(0) };
			gridFoto.RowDefinitions.Add(new RowDefinition { Height = new GridLength(85, GridUnitType.Star) });
			gridFoto.RowDefinitions.Add(new RowDefinition { Height = new GridLength(15, GridUnitType.Star) });

			Imagen_De_PopUp = new Image { Margin = new Thickness(10) };
			Grid.SetRow(Imagen_De_PopUp, 0);
			Imagen_De_PopUp.SetBinding(Image.SourceProperty, "ImagenPopUp");
			gridFoto.Children.Add(Imagen_De_PopUp);

			var botonesFoto = new Grid { HorizontalOptions = LayoutOptions.Center };
			Grid.SetRow(botonesFoto, 1);
			botonesFoto.SetBinding(VisualElement.IsVisibleProperty, "datosInicialesCargados");
			botonesFoto.RowDefinitions.Add(new RowDefinition { Height = new GridLength(58) });

			Btn_reemplazar_foto = new RadButton
			{
				Margin = new Thickness(5),
				Padding = new Thickness(5),
				Text = LangFile.reemplazarFoto,
				TextColor = Color.White,
				BackgroundColor = Color.FromRgb(54, 168, 132)
			};
			Grid.SetRow(Btn_reemplazar_foto, 0);
			Grid.SetColumn(Btn_reemplazar_foto, 0);
			Btn_reemplazar_foto.SetBinding(Button.CommandProperty, "CImage_Reemplazar");
			botonesFoto.Children.Add(Btn_reemplazar_foto);

			Btn_eliminar_foto = new RadButton
			{
				Margin = new Thickness(5),
				Text = LangFile.Eliminar,
				TextColor = Color.White,
				BackgroundColor = Color.FromRgb(241, 106, 114)
			};
			Grid.SetRow(Btn_eliminar_foto, 0);
			Grid.SetColumn(Btn_eliminar_foto, 1);
			Btn_eliminar_foto.SetBinding(Button.CommandProperty, "CImage_Eliminar");
			botonesFoto.Children.Add(Btn_eliminar_foto);

			gridFoto.Children.Add(botonesFoto);
			bordeFoto.Content = gridFoto;
			marcoFoto.Children.Add(bordeFoto);

			var capaFoto = new AbsoluteLayout();
			capaFoto.Children.Add(marcoFoto);

			var cerrarFoto = new Image { Source = "nook.png" };
			AbsoluteLayout.SetLayoutBounds(cerrarFoto, new Rectangle(1, 0, 40, 40));
			AbsoluteLayout.SetLayoutFlags(cerrarFoto, AbsoluteLayoutFlags.PositionProportional);
			var tocarCerrar = new TapGestureRecognizer();
			tocarCerrar.SetBinding(TapGestureRecognizer.CommandProperty, "CImage_Close");
			cerrarFoto.GestureRecognizers.Add(tocarCerrar);
			capaFoto.Children.Add(cerrarFoto);

			PopUpFoto.Content = capaFoto;

			PopUpFotoStack.SetValue(RadPopup.PopupProperty, PopUpFoto);
			raiz.Children.Add(PopUpFotoStack);

			Content = raiz;
		}

		
	}


}
