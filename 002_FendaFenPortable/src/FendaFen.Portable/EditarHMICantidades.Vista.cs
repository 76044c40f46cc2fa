/*
 * Page for editing quantity records in a data grid, with its whole layout built in code. The
 * constructor keeps the data source, builds the header, grid and button bar, and sets decimal
 * precision on the grid. It then rebuilds the grid's columns from the shared
 * GridHelper.HMICantidadesColumns list according to the data source's MOS* parameters. Two helpers
 * wrap alert dialogs and return the answer as text.
 */
using FendaFen.Portable.V2Erp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.StyleSheets;
using Xamarin.Forms.Xaml;
using Telerik.XamarinForms.DataGrid.Commands;
using Telerik.XamarinForms.DataGrid;
using Telerik.XamarinForms.Input;
using FendaFen.Portable.V2Erp.Models;
using FendaFen.Portable.Idiomas;
using FendaFen.Portable.Auxiliares;

namespace FendaFen.Portable
{
    public partial class EditarHMICantidades : ContentPage
    {
        /// <summary>
        /// Read by inicializaGrid for its Parametros, so it must be set before that call; a null
        /// source fails there.
        /// </summary>
        EditarHMICantidadesDeGridSource dataSource;

        private RadButton test_Menu_button;
        private Label lbl_tituloVentana;
        private RadDataGrid gridHMICantidades;
        private DataGridTemplateColumn HMICantidades_fecha;
        private DataGridTemplateColumn HMICantidades_maquina;
        private DataGridTemplateColumn HMICantidades_operario;
        private DataGridTemplateColumn HMICantidades_terminadas;
        private DataGridTemplateColumn HMICantidades_achatarradas;
        private DataGridTemplateColumn HMICantidades_apartadas;
        private RadButton Annadir_HMICantidades;
        private RadButton Eliminar_HMICantidades;
        private RadButton Guardar_HMICantidades;
        private RadButton Cancelar_HMICantidades;

        /// <summary>
        /// Order matters: the controls exist only after InitializeComponent, and inicializaGrid
        /// then replaces the columns that it built.
        /// </summary>
        public EditarHMICantidades(EditarHMICantidadesDeGridSource dataSource)
        {
            this.dataSource = dataSource;
            this.InitializeComponent();

			GridHelper.setParameterDecimaPrecision(Enumerados.EnumParametrosGenerales.DECIUNID, gridHMICantidades);

            inicializaGrid();
        }

        /// <summary>
        /// Resources are added first because the column factories look up MyStyleSelector and the
        /// header styles while creating columns. The layout splits 10/90 stars between title bar
        /// and body, and the body splits 92/8 between grid and buttons. Eliminar starts disabled.
        /// </summary>
        private void InitializeComponent()
        {
            Resources.Add(StyleSheet.FromResource("Styles/estilos.css", typeof(EditarHMICantidades).GetTypeInfo().Assembly));
            Resources.Add("InverseBoolConverter", new InverseBoolConverter());

            var selectorEstilos = new MyCellDecorationStyleSelector
            {
                NormalStyle = CrearEstiloCelda("#90808D96"),
                SeleccionableStyle1 = CrearEstiloCelda("#90ADEBDA"),
                SeleccionableStyle2 = CrearEstiloCelda("#90F2BC37"),
                SeleccionableStyle3 = CrearEstiloCelda("#90006840"),
                SeleccionableStyle4 = CrearEstiloCelda("#9090B1C8"),
                SeleccionableStyle5 = CrearEstiloCelda("#9036A884"),
                SeleccionableStyle6 = CrearEstiloCelda("#90F43434"),
                SeleccionableStyle7 = CrearEstiloCelda("#90F43434"),
                SeleccionableStyle8 = CrearEstiloCelda("#90000000"),
                SeleccionableStyle9 = CrearEstiloCelda("#9036A884")
            };
            Resources.Add("MyStyleSelector", selectorEstilos);

            #region cabecera

            test_Menu_button = new RadButton
            {
                FontFamily = (string)BuscarRecurso("IconsFont"),
                FontSize = 20,
                IsVisible = true,
                Rotation = 180,
                Style = (Style)BuscarRecurso("boton-atras_key"),
                Text = "\uE820",
                WidthRequest = 40
            };
            test_Menu_button.Clicked += Back;

            var logo = new Image
            {
                Margin = new Thickness(20, 0, 0, 0),
                HeightRequest = 40,
                HorizontalOptions = LayoutOptions.Start,
                Source = "logo.png",
                StyleClass = new List<string> { "logo" }
            };

            lbl_tituloVentana = new Label
            {
                Style = (Style)BuscarRecurso("titulo_key"),
                Text = LangFile.editarCantidades,
                VerticalTextAlignment = TextAlignment.Center
            };

            var barraTitulo = new StackLayout { Orientation = StackOrientation.Horizontal };
            barraTitulo.Children.Add(test_Menu_button);
            barraTitulo.Children.Add(logo);
            barraTitulo.Children.Add(lbl_tituloVentana);

            var gridBarra = new Grid();
            Grid.SetColumn(gridBarra, 0);
            gridBarra.Children.Add(barraTitulo);

            var navbar = new Grid
            {
                RowSpacing = 0,
                StyleClass = new List<string> { "navbar" }
            };
            navbar.Children.Add(gridBarra);

            #endregion

            #region grid

            gridHMICantidades = new RadDataGrid
            {
                AutoGenerateColumns = false,
                SelectionMode = DataGridSelectionMode.Multiple,
                SelectionUnit = DataGridSelectionUnit.Row,
                UserEditMode = DataGridUserEditMode.None,
                UserFilterMode = DataGridUserFilterMode.Disabled,
                WidthRequest = 700
            };

            var columnaIndicador = new DataGridTemplateColumn
            {
                Width = 50,
                CellDecorationStyleSelector = (DataGridStyleSelector)BuscarRecurso("MyStyleSelector"),
                HeaderStyle = (DataGridColumnHeaderStyle)BuscarRecurso("Cabecera-datagrid-SinFiltro"),
                SizeMode = DataGridColumnSizeMode.Fixed
            };
            gridHMICantidades.Columns.Add(columnaIndicador);

            HMICantidades_fecha = CrearColumna(LangFile.Fecha);
            gridHMICantidades.Columns.Add(HMICantidades_fecha);

            HMICantidades_maquina = CrearColumna(LangFile.Maquina);
            gridHMICantidades.Columns.Add(HMICantidades_maquina);

            HMICantidades_operario = CrearColumna(LangFile.Operario);
            gridHMICantidades.Columns.Add(HMICantidades_operario);

            HMICantidades_terminadas = CrearColumna(LangFile.Terminadas);
            gridHMICantidades.Columns.Add(HMICantidades_terminadas);

            HMICantidades_achatarradas = CrearColumna(LangFile.Achatarradas);
            gridHMICantidades.Columns.Add(HMICantidades_achatarradas);

            HMICantidades_apartadas = CrearColumna(LangFile.Apartadas);
            gridHMICantidades.Columns.Add(HMICantidades_apartadas);

            var gridDatos = new Grid { RowSpacing = 0 };
            Grid.SetRow(gridDatos, 0);
            gridDatos.Children.Add(gridHMICantidades);

            #endregion

            #region botones

            Annadir_HMICantidades = new RadButton
            {
                BackgroundColor = Color.FromHex("#4287CC"),
                Text = LangFile.Añadir,
                TextColor = Color.White
            };
            Grid.SetColumn(Annadir_HMICantidades, 0);
            Annadir_HMICantidades.Clicked += AnnadirHMICantidades;

            Eliminar_HMICantidades = new RadButton
            {
                BackgroundColor = Color.FromHex("#F16A72"),
                IsEnabled = false,
                Text = LangFile.Eliminar,
                TextColor = Color.White
            };
            Grid.SetColumn(Eliminar_HMICantidades, 1);
            Eliminar_HMICantidades.Clicked += EliminarHMICantidades;

            Guardar_HMICantidades = new RadButton
            {
                BackgroundColor = Color.FromHex("#4287CC"),
                Text = LangFile.Guardar,
                TextColor = Color.White
            };
            Grid.SetColumn(Guardar_HMICantidades, 6);
            Guardar_HMICantidades.Clicked += GuardarHMICantidades;

            Cancelar_HMICantidades = new RadButton
            {
                BackgroundColor = Color.FromHex("#F16A72"),
                Text = LangFile.Cancelar,
                TextColor = Color.White
            };
            Grid.SetColumn(Cancelar_HMICantidades, 7);
            Cancelar_HMICantidades.Clicked += Back;

            var gridBotones = new Grid();
            Grid.SetColumnSpan(gridBotones, 6);
            gridBotones.Children.Add(Annadir_HMICantidades);
            gridBotones.Children.Add(Eliminar_HMICantidades);
            gridBotones.Children.Add(Guardar_HMICantidades);
            gridBotones.Children.Add(Cancelar_HMICantidades);

            var filaBotones = new Grid();
            Grid.SetRow(filaBotones, 1);
            filaBotones.Children.Add(gridBotones);

            #endregion

            var gridCuerpo = new Grid { RowSpacing = 0 };
            gridCuerpo.RowDefinitions.Add(new RowDefinition { Height = new GridLength(92, GridUnitType.Star) });
            gridCuerpo.RowDefinitions.Add(new RowDefinition { Height = new GridLength(8, GridUnitType.Star) });
            gridCuerpo.Children.Add(gridDatos);
            gridCuerpo.Children.Add(filaBotones);

            var contenedor = new Grid
            {
                Padding = new Thickness(2),
                BackgroundColor = Color.Transparent,
                StyleClass = new List<string> { "contenedor" }
            };
            Grid.SetRow(contenedor, 1);
            contenedor.Children.Add(gridCuerpo);

            var gridPrincipal = new Grid { RowSpacing = 0 };
            gridPrincipal.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10, GridUnitType.Star) });
            gridPrincipal.RowDefinitions.Add(new RowDefinition { Height = new GridLength(90, GridUnitType.Star) });
            gridPrincipal.Children.Add(navbar);
            gridPrincipal.Children.Add(contenedor);

            Content = gridPrincipal;
        }

        /// <summary>
        /// Border style with a solid background and no visible border. Colours are #AARRGGBB, so
        /// the 0x90 alpha gives every row colour about 56% opacity.
        /// </summary>
        private DataGridBorderStyle CrearEstiloCelda(string color)
        {
            return new DataGridBorderStyle
            {
                BackgroundColor = Color.FromHex(color),
                BorderColor = Color.Transparent,
                BorderThickness = new Thickness(0)
            };
        }

        /// <summary>
        /// Template column with the shared cell selector and header style; inicializaGrid clears
        /// these columns from the grid again.
        /// </summary>
        private DataGridTemplateColumn CrearColumna(string cabecera)
        {
            return new DataGridTemplateColumn
            {
                CellDecorationStyleSelector = (DataGridStyleSelector)BuscarRecurso("MyStyleSelector"),
                HeaderStyle = (DataGridColumnHeaderStyle)BuscarRecurso("Cabecera-datagrid"),
                HeaderText = cabecera
            };
        }

        /// <summary>
        /// Rebuilds the grid columns. It empties the grid, resets the shared column list, adds
        /// INDICADOR plus one column for each MOS* parameter equal to "S", and then gives each
        /// column a binding and an editor template.
        /// </summary>
        private void inicializaGrid()
        {
			test_Menu_button.Text = IconFont.MenuHamburguesa;

            gridHMICantidades.AutoGenerateColumns = false;
            // This also removes the seven template columns made in InitializeComponent; the fields
            // still reference them, but they are no longer shown.
            gridHMICantidades.Columns.Clear();

            #region columnas

            // Clearing first means each duplicate check below finds nothing, so every enabled
            // column is added exactly once, and reopening the page starts from an empty list.
            GridHelper.HMICantidadesColumns.Clear();
            if (GridHelper.HMICantidadesColumns!=null && GridHelper.HMICantidadesColumns.FirstOrDefault(e => e.PropertyName == "INDICADOR")==null)
            {
                GridHelper.HMICantidadesColumns.Add(new DataGridColumn
                {   
                    PropertyName = "INDICADOR",
                    Width=50

                });

            }

            // Each column appears only when its parameter equals "S". With MOSFECHA set to "S" and
            // the rest to "N", the grid ends up with only INDICADOR and FECHA.
            if (dataSource.Parametros["MOSFECHA"].Equals("S"))
            {
                if (GridHelper.HMICantidadesColumns!=null && GridHelper.HMICantidadesColumns.FirstOrDefault(e => e.PropertyName == "FECHA")==null)
                {
                    GridHelper.HMICantidadesColumns.Add(new DataGridColumn
                    {
                        PropertyName = "FECHA",
                        Header = LangFile.Fecha
                    });
                }
            }

            if (dataSource.Parametros["MOSMAQUINA"].Equals("S"))
            {
                if (GridHelper.HMICantidadesColumns!=null && GridHelper.HMICantidadesColumns.FirstOrDefault(e => e.PropertyName == "MAQDESC")==null)
                {
                    GridHelper.HMICantidadesColumns.Add(new DataGridColumn
                    {
                        PropertyName = "MAQDESC",
                        Header = LangFile.Maquina
                    });
                }
            }

            if (dataSource.Parametros["MOSOPERARIO"].Equals("S"))
            {
                if (GridHelper.HMICantidadesColumns!=null && GridHelper.HMICantidadesColumns.FirstOrDefault(e => e.PropertyName == "OPEDESC")==null)
                {
                    GridHelper.HMICantidadesColumns.Add(new DataGridColumn
                    {
                        PropertyName = "OPEDESC",
                        Header = LangFile.Operario
                    });
                }
            }

            if (dataSource.Parametros["MOSTERMINADAS"].Equals("S"))
            {
                if (GridHelper.HMICantidadesColumns!=null && GridHelper.HMICantidadesColumns.FirstOrDefault(e => e.PropertyName == "TERMINADAS")==null)
                {
                    GridHelper.HMICantidadesColumns.Add(new DataGridColumn
                    {
                        PropertyName = "TERMINADAS",
                        Header = LangFile.Terminadas
                    });
                }
            }

            if (dataSource.Parametros["MOSACHATARRADAS"].Equals("S"))
            {
                if (GridHelper.HMICantidadesColumns!=null && GridHelper.HMICantidadesColumns.FirstOrDefault(e => e.PropertyName == "ACHATARRADAS")==null)
                {
                    GridHelper.HMICantidadesColumns.Add(new DataGridColumn
                    {
                        PropertyName = "ACHATARRADAS",
                        Header = LangFile.Achatarradas
                    });
                }
            }

            // The Apartadas header is backed by the A_CONSOLIDAR field.
            if (dataSource.Parametros["MOSAPARTADAS"].Equals("S"))
            {
                if (GridHelper.HMICantidadesColumns!=null && GridHelper.HMICantidadesColumns.FirstOrDefault(e => e.PropertyName == "A_CONSOLIDAR")==null)
                {
                    GridHelper.HMICantidadesColumns.Add(new DataGridColumn
                    {
                        PropertyName = "A_CONSOLIDAR",
                        Header = LangFile.Apartadas
                    });
                }
            }

            #endregion
			foreach (var column in GridHelper.HMICantidadesColumns) 
			{
                // INDICADOR binds straight to the row's INDICADOR. Data columns bind through ROW,
                // so TERMINADAS becomes "ROW.TERMINADAS", and they also take the header style
                // without a filter.
                if (column.PropertyName == "INDICADOR")
                {
                    column.BindingExpression = "INDICADOR";
                    column.CellDecorationStyleSelector = (DataGridStyleSelector)this.Resources["MyStyleSelector"];
                   
                }
                else
                {
                    column.BindingExpression = "ROW." + column.PropertyName;
                    column.CellDecorationStyleSelector = (DataGridStyleSelector)this.Resources["MyStyleSelector"];
                    column.HeaderStyle = (DataGridColumnHeaderStyle)BuscarRecurso("Cabecera-datagrid-SinFiltro");
                }

                // FECHA gets a date picker; every other column, INDICADOR included, gets a numeric
                // entry.
                if (column.PropertyName != "FECHA")
				{
					EntryControl input = new EntryControl();
					input.SetBinding(EntryControl.TextProperty, column.PropertyName);
					input.Keyboard = Keyboard.Numeric;
					// The template makes a new entry for each cell, bound to this column's
					// BindingExpression; input only supplies the keyboard. The foreach variable is
					// fresh on each iteration, so each lambda keeps its own column.
					DataTemplate template10 = new DataTemplate(() => { var entrada = new EntryControl { Keyboard = input.Keyboard }; entrada.SetBinding(EntryControl.TextProperty, column.BindingExpression); return entrada; });
					column.CellContentTemplate = template10;
				}
				else
				{
					DatePickerControl input = new DatePickerControl();
					input.SetBinding(DatePickerControl.DateProperty, "FECHA");

					// Dates follow the same pattern: a new DatePickerControl for each cell, bound
					// to the column's BindingExpression.
					DataTemplate template10 = new DataTemplate(() => { var fecha = new DatePickerControl(); fecha.SetBinding(DatePickerControl.DateProperty, column.BindingExpression); return fecha; });
					column.CellContentTemplate = template10;
				}
                // Columns are added in list order, so grid columns follow the order in which the
                // parameters were checked.
                gridHMICantidades.Columns.Add(column);
            }

        }
        string indicador;

        /// <summary>
        /// Returns "SI" when the user picks Si, and "NO" for any other way the alert is closed.
        /// </summary>
        public async Task<string> dialogoConfirmacion(string titulo, string mensaje)
        {
            if (await this.DisplayAlert(titulo, mensaje, LangFile.Si, LangFile.No))
            {
                return "SI";
            }
            return "NO";
        }


        /// <summary>
        /// Waits until the alert is closed, then always returns "OK".
        /// </summary>
        public async Task<string> dialogoAviso(string titulo, string mensaje)
        {
            string res = "";
            await this.DisplayAlert(titulo, mensaje, "Ok");
            res = "OK";
            return res;
        }
    }
}
