using Telerik.XamarinForms.DataGrid;
using Xamarin.Forms;
using Xamarin.Forms.Shapes;
using Xamarin.Forms.Xaml;
namespace FendaFen.Portable
{
	public partial class VisorDescargarPrograma : ContentPage
	{
		private sealed class DownloadIconTemplate
		{
			private const string DownloadIconData = "M17.25 0C20.9779 0 24 3.02063 24 6.74676C24 6.88378 23.9959 7.01985 23.9879 7.15485L24 7.15465L23.9985 8.9955C27.2133 8.99568 29.8366 11.5204 29.9927 14.6935L30 14.9928C30 18.2045 27.474 20.8266 24.2995 20.9826L24 20.9899H23.9985L24 21H6C2.68548 20.9891 0 18.3044 0 14.9928C0 12.0923 2.0601 9.67272 4.79759 9.11613C4.60517 8.61706 4.5 8.07405 4.5 7.50649C4.5 5.0224 6.51472 3.00865 9 3.00865C9.82697 3.00865 10.6018 3.23161 11.2677 3.62067C12.394 1.46886 14.6504 0 17.25 0ZM17.1815 6H14.1815L14.181 13.3825L10.5 13.3805L15.6815 19.4935L20.8764 13.3847L17.181 13.384L17.1815 6Z";

			private const string CheckIconData = "M18.9929 10.3636C18.9987 10.216 19.0618 10.0752 19.1719 9.97667L19.4209 9.7538C19.6463 9.55211 20.0001 9.69755 20.0001 10C20.0001 15.5228 15.5229 20 10 20C4.47717 20 0 15.5228 0 10C0 4.47715 4.47717 0 10 0C12.4007 0 14.6038 0.845923 16.3274 2.25595C16.5563 2.44314 16.5554 2.78789 16.3369 2.98704C16.1464 3.16074 15.8562 3.16078 15.6557 2.99863C14.1102 1.74865 12.1426 1 10 1C5.47176 1 1.72458 4.34423 1.09355 8.69762C1.02859 8.97456 1 9.24615 1 9.49908C1 9.56119 1.00173 9.62442 1.00529 9.68858C1.00178 9.79195 1 9.89577 1 10C1 14.9706 5.02946 19 10 19C14.8488 19 18.8021 15.1656 18.9929 10.3636ZM9.27552 14.4864C9.31586 14.5 9.36077 14.5 9.44003 14.5C9.5193 14.5 9.56421 14.5 9.60454 14.4864C9.65725 14.4687 9.70216 14.4277 9.80575 14.3333L19.8629 5.33333C19.9916 5.21603 20.0297 5.01617 19.9773 4.84996C19.9337 4.71187 19.7262 4.60246 19.5877 4.56004C19.2561 4.45845 18.9894 4.62951 18.7331 4.86315L9.44003 13.3333L4.86859 9.16667C4.68573 9 4.32002 9 4.13716 9.16667C3.9543 9.33333 3.9543 9.66667 4.13716 9.83333L9.07432 14.3333C9.17791 14.4277 9.22281 14.4687 9.27552 14.4864Z";

			/// <summary>
			/// Each call builds a new grid, path and triggers, so separate cells never share a view
			/// instance.
			/// </summary>
			internal object LoadDataTemplate()
			{
				var grid = new Grid
				{
					HorizontalOptions = LayoutOptions.Center,
					Padding = new Thickness(0),
					Margin = new Thickness(5)
				};

				// Aspect Fill at 30 by 21 matches the download path's extent, from 0,0 to 30,21,
				// so that icon fills the box at its own proportions.
				var icon = new Xamarin.Forms.Shapes.Path
				{
					Aspect = Stretch.Fill,
					Data = (Geometry)new PathGeometryConverter().ConvertFromInvariantString(DownloadIconData),
					HorizontalOptions = LayoutOptions.CenterAndExpand,
					VerticalOptions = LayoutOptions.CenterAndExpand,
					WidthRequest = 30,
					HeightRequest = 21,
					Fill = (Brush)new BrushTypeConverter().ConvertFromInvariantString("White")
				};

				// When seleccionado is True, this swaps the download icon for the check mark and
				// fills it with #22C4C4.
				var selectedTrigger = new DataTrigger(typeof(Xamarin.Forms.Shapes.Path))
				{
					Binding = new Binding("seleccionado"),
					Value = "True"
				};
				selectedTrigger.Setters.Add(new Setter
				{
					Property = Xamarin.Forms.Shapes.Path.DataProperty,
					Value = new PathGeometryConverter().ConvertFromInvariantString(CheckIconData)
				});
				selectedTrigger.Setters.Add(new Setter
				{
					Property = Shape.FillProperty,
					Value = new BrushTypeConverter().ConvertFromInvariantString("#22C4C4")
				});
				icon.Triggers.Add(selectedTrigger);

				// This puts the download icon and its white fill back when seleccionado turns
				// False, undoing the selected trigger's setters.
				var unselectedTrigger = new DataTrigger(typeof(Xamarin.Forms.Shapes.Path))
				{
					Binding = new Binding("seleccionado"),
					Value = "False"
				};
				unselectedTrigger.Setters.Add(new Setter
				{
					Property = Xamarin.Forms.Shapes.Path.DataProperty,
					Value = new PathGeometryConverter().ConvertFromInvariantString(DownloadIconData)
				});
				unselectedTrigger.Setters.Add(new Setter
				{
					Property = Shape.FillProperty,
					Value = new BrushTypeConverter().ConvertFromInvariantString("white")
				});
				icon.Triggers.Add(unselectedTrigger);

				grid.Children.Add(icon);
				return grid;
			}
		}
	}

	/// <summary>
	/// Picks a border style for each data grid cell from its row's index.
	/// </summary>
	public class MyCellDecorationStyleSelectorVisor : DataGridStyleSelector
	{
		public DataGridBorderStyle Style1 { get; set; }
		public DataGridBorderStyle Style2 { get; set; }

		public override DataGridStyle SelectStyle(object item, BindableObject container)
		{
			var cell = item as DataGridCellInfo;

			if (cell != null)
			{
				var task = cell.Item as Models.VisorProgramas.RepositorioProgramaModel;

				if (task != null)
				{
					// Rows alternate by index parity. For example, index 0, 2 and 4 get Style1,
					// while 1 and 3 get Style2.
					if (task.index % 2 == 0)
						return this.Style1;
					else
						return this.Style2;

				}
				else
				{
                    // A cell whose item is not a RepositorioProgramaModel gets the even-row style.
                    return this.Style1;
                }
			}
			else
			{
                // Anything that is not a DataGridCellInfo also falls back to Style1.
                return this.Style1;
            }
		}
	}
}
