/*
 * Builds the planned-consumables page in code: a navbar with a back button and title, a read-only
 * consumables grid styled by MyStyleSelector, and a modal loading popup.
 */
using System.Collections.Generic;
using System.Reflection;
using Telerik.XamarinForms.DataGrid;
using Telerik.XamarinForms.Input;
using Telerik.XamarinForms.Primitives;
using Xamarin.Forms;
using Xamarin.Forms.StyleSheets;

namespace FendaFen.Portable
{
    public partial class Planificado_consumibles : ContentPage
    {
        private RadButton test_Menu_button;
        private Label lbl_tituloVentana;
        private RadDataGrid gridConsumibles;
        private StackLayout PopUpCargaStack;
        private RadPopup PopUpCarga;

        private void InitializeComponent()
        {
            Resources.Add(StyleSheet.FromResource("Styles/estilos.css", typeof(Planificado_consumibles).GetTypeInfo().Assembly));
            var __hidden_columns = new DataGridBorderStyle()
            {
                BackgroundColor = global::Xamarin.Forms.Color.Transparent,
                BorderThickness = new global::Xamarin.Forms.Thickness(0)
            };
            var __visible_columns = new DataGridBorderStyle()
            {
                BackgroundColor = new global::Xamarin.Forms.Color(0.956862747669220, 0.203921571373940, 0.203921571373940, 0.564705908298492),
                BorderThickness = new global::Xamarin.Forms.Thickness(0)
            };
            var MyStyleSelector = new FendaFen.Portable.Models.Consumibles.MyCellDecorationStyleSelectorConsumiblePlanificado()
            {
                NormalStyle = __hidden_columns,
                SeleccionableStyle1 = __visible_columns
            };
            this.Resources.Add("MyStyleSelector", MyStyleSelector);
            RadButton test_Menu_button;
            Label lbl_tituloVentana;
            RadDataGrid gridConsumibles;
            StackLayout PopUpCargaStack;
            Telerik.XamarinForms.Primitives.RadPopup PopUpCarga;
            var __root = new Grid();
            {
                var __top_grid = new Grid { RowSpacing = 0 };
                __top_grid.RowDefinitions.Add(new RowDefinition() { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("10*") });
                __top_grid.RowDefinitions.Add(new RowDefinition() { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("90*") });
                {
                    var __gridWithNavBar_nested_1 = new Grid { RowSpacing = 0, StyleClass = new List<string> { "navbar" } };
                    {
                        var __navbar_column = new Grid();
                        Grid.SetColumn(__navbar_column, 0);
                        {
                            var __header = new StackLayout { Orientation = StackOrientation.Horizontal };
                            {
                                test_Menu_button = new RadButton { StyleId = "test_Menu_button" };
                                test_Menu_button.Clicked += Back;
                                test_Menu_button.FontFamily = (string)Application.Current.Resources["IconsFont"];
                                test_Menu_button.FontSize = 20d;
                                test_Menu_button.IsVisible = true;
                                test_Menu_button.Rotation = 180d;
                                test_Menu_button.Style = (Style)Application.Current.Resources["boton-atras_key"];
                                test_Menu_button.Text = "\uE820";
                                test_Menu_button.WidthRequest = 40d;
                                __header.Children.Add(test_Menu_button);
                            }
                            {
                                var __logo = new Image
                                {
                                    HeightRequest = 40,
                                    HorizontalOptions = LayoutOptions.Start,
                                    Margin = new Xamarin.Forms.Thickness(20, 0, 0, 0),
                                    Source = ImageSource.FromFile("logo.png"),
                                    StyleClass = new List<string>
                                    {
                                        "logo"
                                    }
                                };
                                __header.Children.Add(__logo);
                            }
                            {
                                lbl_tituloVentana = new Label
                                {
                                    StyleId = "lbl_tituloVentana",
                                    Text = FendaFen.Portable.Idiomas.LangFile.Planificado,
                                    VerticalTextAlignment = TextAlignment.Center
                                };
                                lbl_tituloVentana.Style = (Style)Application.Current.Resources["titulo_key"];
                                __header.Children.Add(lbl_tituloVentana);
                            }
                            __navbar_column.Children.Add(__header);
                        }
                        __gridWithNavBar_nested_1.Children.Add(__navbar_column);
                    }
                    __top_grid.Children.Add(__gridWithNavBar_nested_1);
                }
                {
                    var __content = new StackLayout();
                    Grid.SetRow(__content, 1);
                    {
                        gridConsumibles = new RadDataGrid
                        {
                            StyleId = "gridConsumibles",
                            AlternateRowBackgroundStyle = (DataGridBorderStyle)Application.Current.Resources["LineaAlt-datagrid"],
                            AutoGenerateColumns = false,
                            RowBackgroundStyle = (DataGridBorderStyle)Application.Current.Resources["Linea-datagrid"],
                            UserEditMode = DataGridUserEditMode.None,
                            SelectionMode = DataGridSelectionMode.None,
                            UserFilterMode = DataGridUserFilterMode.Disabled,
                            WidthRequest = 700d
                        };
                        {
                            var __gridConsumible_referencia_column = new DataGridTextColumn
                            {
                                CellContentStyle = (DataGridStyle)Application.Current.Resources["Contenido-datagrid"],
                                CellDecorationStyleSelector = MyStyleSelector,
                                HeaderStyle = (DataGridColumnHeaderStyle)Application.Current.Resources["Cabecera-datagrid-SinFiltro"],
                                HeaderText = FendaFen.Portable.Idiomas.LangFile.referencia,
                                PropertyName = "referencia"
                            };
                            gridConsumibles.Columns.Add(__gridConsumible_referencia_column);
                        }
                        {
                            var __gridConsumible_nombre_column = new DataGridTextColumn
                            {
                                CellContentStyle = (DataGridStyle)Application.Current.Resources["Contenido-datagrid"],
                                CellDecorationStyleSelector = MyStyleSelector,
                                HeaderStyle = (DataGridColumnHeaderStyle)Application.Current.Resources["Cabecera-datagrid-SinFiltro"],
                                HeaderText = FendaFen.Portable.Idiomas.LangFile.Consumible,
                                PropertyName = "consumible"
                            };
                            gridConsumibles.Columns.Add(__gridConsumible_nombre_column);
                        }
                        {
                            var __gridConsumible_tipo_column = new DataGridTextColumn
                            {
                                CellContentStyle = (DataGridStyle)Application.Current.Resources["Contenido-datagrid"],
                                CellDecorationStyleSelector = MyStyleSelector,
                                HeaderStyle = (DataGridColumnHeaderStyle)Application.Current.Resources["Cabecera-datagrid-SinFiltro"],
                                HeaderText = FendaFen.Portable.Idiomas.LangFile.Tipo,
                                PropertyName = "tipo"
                            };
                            gridConsumibles.Columns.Add(__gridConsumible_tipo_column);
                        }
                        {
                            var __gridConsumible_ubicacion_column = new DataGridTextColumn
                            {
                                CellContentStyle = (DataGridStyle)Application.Current.Resources["Contenido-datagrid"],
                                CellDecorationStyleSelector = MyStyleSelector,
                                HeaderStyle = (DataGridColumnHeaderStyle)Application.Current.Resources["Cabecera-datagrid-SinFiltro"],
                                HeaderText = FendaFen.Portable.Idiomas.LangFile.Ubicacion,
                                PropertyName = "ubicacion"
                            };
                            gridConsumibles.Columns.Add(__gridConsumible_ubicacion_column);
                        }
                        {
                            var __gridConsumible_cantidadAlmacen_column = new DataGridTextColumn
                            {
                                CellContentStyle = (DataGridStyle)Application.Current.Resources["Contenido-datagrid"],
                                CellDecorationStyleSelector = MyStyleSelector,
                                HeaderStyle = (DataGridColumnHeaderStyle)Application.Current.Resources["Cabecera-datagrid-SinFiltro"],
                                HeaderText = FendaFen.Portable.Idiomas.LangFile.Cantidad,
                                PropertyName = "cantidadAlmacen"
                            };
                            gridConsumibles.Columns.Add(__gridConsumible_cantidadAlmacen_column);
                        }
                        {
                            var __gridConsumible_asignado_column = new DataGridTextColumn
                            {
                                CellContentStyle = (DataGridStyle)Application.Current.Resources["Contenido-datagrid"],
                                CellDecorationStyleSelector = MyStyleSelector,
                                HeaderStyle = (DataGridColumnHeaderStyle)Application.Current.Resources["Cabecera-datagrid-SinFiltro"],
                                HeaderText = FendaFen.Portable.Idiomas.LangFile.Asignado,
                                PropertyName = "asignado"
                            };
                            gridConsumibles.Columns.Add(__gridConsumible_asignado_column);
                        }
                        {
                            var __gridConsumible_tiempoUso_column = new DataGridTextColumn
                            {
                                CellContentStyle = (DataGridStyle)Application.Current.Resources["Contenido-datagrid"],
                                CellDecorationStyleSelector = MyStyleSelector,
                                HeaderStyle = (DataGridColumnHeaderStyle)Application.Current.Resources["Cabecera-datagrid-SinFiltro"],
                                HeaderText = FendaFen.Portable.Idiomas.LangFile.TiempoUso,
                                PropertyName = "tiempoUso"
                            };
                            gridConsumibles.Columns.Add(__gridConsumible_tiempoUso_column);
                        }
                        {
                            var __gridConsumible_tEstimadoConsumible_column = new DataGridTemplateColumn
                            {
                                CellDecorationStyleSelector = MyStyleSelector,
                                HeaderStyle = (DataGridColumnHeaderStyle)Application.Current.Resources["Cabecera-datagrid-SinFiltro"],
                                HeaderText = FendaFen.Portable.Idiomas.LangFile.TEstimadoConsumible,
                                CellContentTemplate = CrearPlantillaTiempoEstimado()
                            };
                            gridConsumibles.Columns.Add(__gridConsumible_tEstimadoConsumible_column);
                        }
                        {
                            var __gridConsumible_Nserie_column = new DataGridTextColumn
                            {
                                CellContentStyle = (DataGridStyle)Application.Current.Resources["Contenido-datagrid"],
                                CellDecorationStyleSelector = MyStyleSelector,
                                HeaderStyle = (DataGridColumnHeaderStyle)Application.Current.Resources["Cabecera-datagrid-SinFiltro"],
                                HeaderText = FendaFen.Portable.Idiomas.LangFile.Nserie,
                                PropertyName = "nSerieAuxi"
                            };
                            gridConsumibles.Columns.Add(__gridConsumible_Nserie_column);
                        }
                        {
                            var __gridConsumible_tEstimadoConsumible_TEST_column = new DataGridTemplateColumn
                            {
                                CellDecorationStyleSelector = MyStyleSelector,
                                HeaderStyle = (DataGridColumnHeaderStyle)Application.Current.Resources["Cabecera-datagrid-SinFiltro"],
                                HeaderText = FendaFen.Portable.Idiomas.LangFile.TEstimadoConsumible,
                                CellContentTemplate = CrearPlantillaLupa()
                            };
                            gridConsumibles.Columns.Add(__gridConsumible_tEstimadoConsumible_TEST_column);
                        }
                        __content.Children.Add(gridConsumibles);
                    }
                    __top_grid.Children.Add(__content);
                }
                __root.Children.Add(__top_grid);
            }
            {
                PopUpCargaStack = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    IsVisible = true,
                    Orientation = StackOrientation.Horizontal,
                    StyleId = "PopUpCargaStack",
                    VerticalOptions = LayoutOptions.Center
                };
                {
                    var __loading_indicator = new ActivityIndicator
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        IsRunning = true,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        Color = Color.FromHex("#36A884")
                    };
                    var __loading_block = new Grid
                    {
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        StyleClass = new List<string> { "bloque" }
                    };
                    __loading_block.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Star });
                    __loading_block.Children.Add(__loading_indicator);
                    var __loading_grid = new Grid { Padding = new Thickness(0) };
                    __loading_grid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Star });
                    __loading_grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Star });
                    __loading_grid.Children.Add(__loading_block);
                    var __loading_border = new Telerik.XamarinForms.Primitives.RadBorder
                    {
                        Margin = new Thickness(0),
                        Padding = new Thickness(0),
                        CornerRadius = new Thickness(8),
                        StyleClass = new List<string> { "popup" },
                        Content = __loading_grid
                    };
                    var __popup_layout = new AbsoluteLayout();
                    __popup_layout.Children.Add(__loading_border);
                    PopUpCarga = new Telerik.XamarinForms.Primitives.RadPopup
                    {
                        IsModal = true,
                        IsOpen = false,
                        OutsideBackgroundColor = Color.FromHex("#951B2531"),
                        Placement = PlacementMode.Center,
                        VerticalOffset = 0d,
                        Content = __popup_layout
                    };
                    PopUpCargaStack.SetValue(Telerik.XamarinForms.Primitives.RadPopup.PopupProperty, PopUpCarga);
                }
                __root.Children.Add(PopUpCargaStack);
            }
            this.Content = __root;
            this.test_Menu_button = test_Menu_button;
            this.lbl_tituloVentana = lbl_tituloVentana;
            this.gridConsumibles = gridConsumibles;
            this.PopUpCargaStack = PopUpCargaStack;
            this.PopUpCarga = PopUpCarga;
        }
    }
}
