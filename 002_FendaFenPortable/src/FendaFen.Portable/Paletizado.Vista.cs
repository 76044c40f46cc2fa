/*
 * Builds the pallet screen in code: a navbar with a logo bound to BackCommand and the operator
 * name, a multi-select row grid bound to GridPaletizado, a footer of command buttons, and a
 * loading overlay. Everything binds to the page's BindingContext, where IsBusy both disables the
 * main grid and shows the overlay.
 */
using FendaFen.Portable.Auxiliares;
using FendaFen.Portable.Idiomas;
using Telerik.XamarinForms.DataGrid;
using Telerik.XamarinForms.Input;
using System.Collections.Generic;
using System.Reflection;
using Xamarin.Forms;
using Xamarin.Forms.StyleSheets;
using Xamarin.Forms.Xaml;

namespace FendaFen.Portable {
	public partial class Paletizado : ContentPage {
		private Grid main;
		private Label NombreOperario;
		private RadDataGrid gridPaletizado;
		private DataGridTemplateColumn columna_posicion;
		private DataGridTemplateColumn columnaRefOF_2lineas;
		private DataGridTemplateColumn columna_nSerie;
		private DataGridTemplateColumn columna_maquina;
		private DataGridTemplateColumn columna_prioridad;
		private DataGridTemplateColumn columna_estado;
		private DataGridTemplateColumn columna_porcentaje;
		private DataGridTemplateColumn columna_accion;
		private StackLayout PopUpCargaStack;

		/// <summary>
		/// Casts the application-level resource stored under the key to T, so a resource of another
		/// type throws.
		/// </summary>
		private static T Recurso<T>(string clave) => (T)Application.Current.Resources[clave];

		private void InitializeComponent() {
			var inverseBoolConverter = new InverseBoolConverter();
			var selectorEstilos = new MyCellDecorationStyleSelectorPaletizado {
				Style1 = new DataGridBorderStyle {
					BackgroundColor = Color.Transparent,
					BorderColor = Color.Transparent,
					BorderThickness = new Thickness(0)
				},
				Style2 = new DataGridBorderStyle {
					BackgroundColor = Color.FromRgba(49, 49, 57, 153),
					BorderColor = Color.Transparent,
					BorderThickness = new Thickness(0)
				}
			};
			Resources.Add(StyleSheet.FromResource("Styles/estilos.css", typeof(Paletizado).GetTypeInfo().Assembly));
			Resources.Add("base64ToImageSourceConverter", new base64ToImageSourceConverter());
			Resources.Add("InverseBoolConverter", inverseBoolConverter);
			Resources.Add("MyStyleSelector", selectorEstilos);

			main = new Grid { RowSpacing = 0 };
			main.SetBinding(VisualElement.IsEnabledProperty, new Binding("IsBusy", converter: inverseBoolConverter));
			main.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
			main.RowDefinitions.Add(new RowDefinition { Height = new GridLength(8, GridUnitType.Star) });
			main.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

			// Barra superior
			var barra = new Grid { RowSpacing = 0, StyleClass = new List<string> { "navbar" } };
			barra.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
			barra.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
			barra.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

			var logo = new Image {
				Margin = new Thickness(20, 0, 0, 0),
				HeightRequest = 40,
				HorizontalOptions = LayoutOptions.Start,
				Source = "logo.png",
				StyleClass = new List<string> { "logo" }
			};
			var tocarLogo = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
			tocarLogo.SetBinding(TapGestureRecognizer.CommandProperty, "BackCommand");
			logo.GestureRecognizers.Add(tocarLogo);
			barra.Children.Add(logo, 0, 0);

			var titulo = new Label {
				Margin = new Thickness(20, 0, 0, 0),
				FontSize = 20,
				HeightRequest = 40,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				HorizontalTextAlignment = TextAlignment.Start,
				Text = LangFile.Paletizado,
				VerticalOptions = LayoutOptions.FillAndExpand,
				VerticalTextAlignment = TextAlignment.Center
			};
			barra.Children.Add(titulo, 1, 0);

			var operario = new StackLayout {
				Margin = new Thickness(10, 0),
				BackgroundColor = Color.Transparent,
				HeightRequest = 56,
				HorizontalOptions = LayoutOptions.End,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				Orientation = StackOrientation.Horizontal
			};
			operario.Children.Add(new Label {
				FontFamily = "FontIcono",
				Style = Recurso<Style>("titulo_key"),
				HorizontalOptions = LayoutOptions.Center,
				Text = "\uE982",
				TextColor = Color.White,
				VerticalOptions = LayoutOptions.Center
			});
			NombreOperario = new Label {
				FontFamily = "FontIcono",
				HorizontalOptions = LayoutOptions.Center,
				Style = Recurso<Style>("titulo_key"),
				TextColor = Color.White,
				VerticalOptions = LayoutOptions.Center
			};
			operario.Children.Add(NombreOperario);
			barra.Children.Add(operario, 2, 0);
			main.Children.Add(barra, 0, 0);

			// Tabla de paletizado
			var bloque = new Grid { StyleClass = new List<string> { "bloque" }, Margin = new Thickness(5) };
			gridPaletizado = new RadDataGrid {
				AutoGenerateColumns = false,
				SelectionMode = DataGridSelectionMode.Multiple,
				SelectionUnit = DataGridSelectionUnit.Row,
				UserEditMode = DataGridUserEditMode.None,
				UserFilterMode = DataGridUserFilterMode.Disabled,
				WidthRequest = 700
			};
			gridPaletizado.SetBinding(RadDataGrid.ItemsSourceProperty, "GridPaletizado");

			var cabeceraCentrada = Recurso<DataGridColumnHeaderStyle>("Cabecera-datagrid-center");

			var columnaInicial = new DataGridTemplateColumn {
				Width = 50,
				HeaderStyle = cabeceraCentrada,
				CellDecorationStyleSelector = selectorEstilos,
				SizeMode = DataGridColumnSizeMode.Auto,
				HeaderContentTemplate = PlantillaCheckBoxPedido(),
				CellContentTemplate = PlantillaSeleccionPaletizado()
			};
			gridPaletizado.Columns.Add(columnaInicial);

			columna_posicion = new DataGridTemplateColumn {
				HeaderStyle = cabeceraCentrada,
				CellDecorationStyleSelector = selectorEstilos,
				HeaderText = LangFile.Posicion,
				Width = 100,
				CellContentTemplate = PlantillaPosicion()
			};
			gridPaletizado.Columns.Add(columna_posicion);

			columnaRefOF_2lineas = new DataGridTemplateColumn {
				HeaderStyle = cabeceraCentrada,
				CellDecorationStyleSelector = selectorEstilos,
				HeaderText = LangFile.referencia,
				Width = 500,
				CellContentTemplate = CreateOrderReferenceTemplate()
			};
			gridPaletizado.Columns.Add(columnaRefOF_2lineas);

			columna_nSerie = new DataGridTemplateColumn {
				HeaderStyle = cabeceraCentrada,
				CellDecorationStyleSelector = selectorEstilos,
				HeaderText = LangFile.Nserie,
				Width = 100,
				CellContentTemplate = CreateSerialNumberTemplate()
			};
			gridPaletizado.Columns.Add(columna_nSerie);

			columna_maquina = new DataGridTemplateColumn {
				HeaderStyle = cabeceraCentrada,
				CellDecorationStyleSelector = selectorEstilos,
				HeaderText = LangFile.Maquina,
				Width = 200,
				CellContentTemplate = CreateMachineTemplate()
			};
			columna_maquina.SetBinding(DataGridColumn.IsVisibleProperty, new Binding("BindingContext.MaquinaVisible", source: main));
			gridPaletizado.Columns.Add(columna_maquina);

			columna_prioridad = new DataGridTemplateColumn {
				HeaderStyle = cabeceraCentrada,
				CellDecorationStyleSelector = selectorEstilos,
				HeaderText = LangFile.Prioridad,
				Width = 50,
				CellContentTemplate = CrearPlantillaOrden()
			};
			gridPaletizado.Columns.Add(columna_prioridad);

			columna_estado = new DataGridTemplateColumn {
				HeaderStyle = cabeceraCentrada,
				CellDecorationStyleSelector = selectorEstilos,
				HeaderText = LangFile.Estado,
				Width = 50,
				CellContentTemplate = new DataTemplate(LoadEstadoTemplate)
			};
			gridPaletizado.Columns.Add(columna_estado);

			columna_porcentaje = new DataGridTemplateColumn {
				HeaderStyle = Recurso<DataGridColumnHeaderStyle>("Cabecera-datagrid"),
				CellDecorationStyleSelector = selectorEstilos,
				HeaderText = "%",
				CellContentTemplate = new DataTemplate(() => new PlantillaPorcentaje { parentValues = new object[] { this }, root = this }.LoadDataTemplate())
			};
			gridPaletizado.Columns.Add(columna_porcentaje);

			columna_accion = new DataGridTemplateColumn {
				HeaderStyle = cabeceraCentrada,
				CellDecorationStyleSelector = selectorEstilos,
				HeaderText = LangFile.Accion,
				Width = 50,
				CellContentTemplate = new DataTemplate(() => new PlantillaAccion { parentValues = new object[] { this }, root = this }.LoadDataTemplate())
			};
			gridPaletizado.Columns.Add(columna_accion);

			bloque.Children.Add(gridPaletizado);
			main.Children.Add(bloque, 0, 1);

			// Botonera inferior
			var pie = new Grid { Padding = new Thickness(10) };
			var botones = new Grid();
			botones.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
			botones.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			botones.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			botones.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });

			var colorAceptar = Color.FromRgb(0, 122, 128);
			botones.Children.Add(CrearMarcoBoton(LangFile.Cancelar, "BackCommand", Color.FromRgb(205, 93, 92), null), 1, 0);
			botones.Children.Add(CrearMarcoBoton(LangFile.Guardar, "CAceptar", colorAceptar, "VerGuardar"), 2, 0);
			botones.Children.Add(CrearMarcoBoton(LangFile.IniciarPreparacion, "CIniciarPreparacion", colorAceptar, "IniciarPreparacion"), 2, 0);
			botones.Children.Add(CrearMarcoBoton(LangFile.Iniciar, "CIniciarPaletizado", colorAceptar, "EmpezarOperacion"), 2, 0);

			pie.Children.Add(botones);
			main.Children.Add(pie, 0, 2);

			// Capa de carga
			PopUpCargaStack = new StackLayout {
				BackgroundColor = Color.FromRgba(27, 37, 49, 149),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Orientation = StackOrientation.Vertical,
				VerticalOptions = LayoutOptions.FillAndExpand
			};
			PopUpCargaStack.SetBinding(VisualElement.IsVisibleProperty, "IsBusy");
			var indicador = new ActivityIndicator {
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				IsRunning = true,
				Scale = 1,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				Color = Color.FromRgb(54, 168, 132)
			};
			indicador.SetBinding(VisualElement.IsVisibleProperty, "IsBusy");
			PopUpCargaStack.Children.Add(indicador);
			Grid.SetRowSpan(PopUpCargaStack, 2);
			main.Children.Add(PopUpCargaStack, 0, 0);

			Content = main;
			Xamarin.Forms.Internals.NameScope.SetNameScope(this, new Xamarin.Forms.Internals.NameScope());
			Xamarin.Forms.Internals.NameScope.GetNameScope(this).RegisterName("main", main);
		}

		/// <summary>
		/// Wraps a RadButton bound to the named command in a rounded Frame; three footer frames
		/// share column 2, so their visibility bindings decide which one shows.
		/// </summary>
		private static Frame CrearMarcoBoton(string texto, string comando, Color colorTexto, string visibilidad) {
			var fondo = Color.FromRgb(59, 62, 74);
			var boton = new RadButton {
				BorderThickness = new Thickness(0),
				IsVisible = true,
				Style = Recurso<Style>("boton-menu_key"),
				StyleClass = new List<string> { "boton-menu" },
				Text = texto,
				VerticalOptions = LayoutOptions.End,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				HorizontalContentAlignment = TextAlignment.Center,
				TextColor = colorTexto,
				BackgroundColor = fondo
			};
			boton.SetBinding(Button.CommandProperty, comando);
			var marco = new Frame {
				Padding = new Thickness(0),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				CornerRadius = 5,
				BackgroundColor = fondo,
				Content = boton
			};
			// A null name, as for Cancelar, leaves the frame always visible.
			if (visibilidad != null)
				marco.SetBinding(VisualElement.IsVisibleProperty, visibilidad);
			return marco;
		}
	}
}
