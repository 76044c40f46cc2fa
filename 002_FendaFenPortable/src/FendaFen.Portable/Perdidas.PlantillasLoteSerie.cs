/*
 * Builds the cell views for the data grid columns of the Perdidas page. Each template's
 * LoadDataTemplate creates a new two-row Grid of 20-point labels and returns it as object. The lot
 * and serial templates bind the top label to "lote" or "nSerie" and put a one-space label below
 * it, so their cells take two text lines like the program-name cell. The program-name template
 * binds both rows, to the first and second lines of the name.
 */
#pragma warning disable CS0105
using Telerik.XamarinForms.DataGrid;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Telerik.XamarinForms.Input;
using FendaFen.Portable;
using System.Runtime.CompilerServices;
using ZXing.Net.Mobile.Forms;
using ZXing;
using Telerik.XamarinForms.DataVisualization;
using Plugin.Connectivity;
using Telerik.XamarinForms.Primitives;
using FendaFen.Portable.Idiomas;
using Telerik.XamarinForms.DataControls;
namespace FendaFen.Portable
{
    public partial class Perdidas : global::Xamarin.Forms.ContentPage
    {
        
        private sealed partial class PlantillaLote
        {
            
            /// <summary>
            /// A new Grid and new labels are made on every call, so each grid row gets its own
            /// views, bound to its item through the "lote" path.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var grid = new Grid();
                var loteLabel = new Label
                {
                    Margin = new Thickness(0, 15, 5, 0),
                    FontSize = 20,
                    HorizontalOptions = LayoutOptions.Start
                };
                // Row 0 holds the bound value. The top margin of 15 here and the bottom margin of
                // 15 on the row-1 label pad the pair as one block.
                Grid.SetRow(loteLabel, 0);
                loteLabel.SetBinding(Label.TextProperty, "lote");
                grid.Children.Add(loteLabel);
                // This label holds a single space, not empty text, so it still lays out a line of
                // text in row 1.
                var blankLabel = new Label
                {
                    Margin = new Thickness(0, 0, 5, 15),
                    FontSize = 20,
                    HorizontalOptions = LayoutOptions.Start,
                    Text = " "
                };
                Grid.SetRow(blankLabel, 1);
                grid.Children.Add(blankLabel);
                return grid;
            }
        }

        private sealed class PlantillaNSerie
        {
            
            internal object[] parentValues;
            
            internal global::FendaFen.Portable.Perdidas root;
            
            public PlantillaNSerie()
            {
            }
            
            /// <summary>
            /// Same layout and margins as PlantillaLote, with the top label bound to "nSerie"
            /// instead of "lote".
            /// </summary>
            internal object LoadDataTemplate()
            {
                var grid = new Grid();
                var serieLabel = new Label
                {
                    Margin = new Thickness(0, 15, 5, 0),
                    FontSize = 20,
                    HorizontalOptions = LayoutOptions.Start
                };
                Grid.SetRow(serieLabel, 0);
                serieLabel.SetBinding(Label.TextProperty, "nSerie");
                grid.Children.Add(serieLabel);
                var blankLabel = new Label
                {
                    Margin = new Thickness(0, 0, 5, 15),
                    FontSize = 20,
                    HorizontalOptions = LayoutOptions.Start,
                    Text = " "
                };
                Grid.SetRow(blankLabel, 1);
                grid.Children.Add(blankLabel);
                return grid;
            }
        }
        
        private sealed class PlantillaNombrePrograma
        {
            
            internal object[] parentValues;
            
            internal global::FendaFen.Portable.Perdidas root;
            
            public PlantillaNombrePrograma()
            {
            }
            
            /// <summary>
            /// Both rows are bound here, so a program name stored as two properties shows on two
            /// lines. No HorizontalOptions is set, so these labels keep the default Fill layout
            /// rather than Start.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var grid = new Grid();
                var firstLineLabel = new Label
                {
                    Margin = new Thickness(0, 15, 5, 0),
                    FontSize = 20
                };
                Grid.SetRow(firstLineLabel, 0);
                firstLineLabel.SetBinding(Label.TextProperty, "nombreProgramaPrimeraLinea");
                grid.Children.Add(firstLineLabel);
                var secondLineLabel = new Label
                {
                    Margin = new Thickness(0, 0, 5, 15),
                    FontSize = 20
                };
                Grid.SetRow(secondLineLabel, 1);
                secondLineLabel.SetBinding(Label.TextProperty, "nombreProgramaSegundaLinea");
                grid.Children.Add(secondLineLabel);
                return grid;
            }
        }

        private sealed partial class ql
        {
            
            internal object[] parentValues;
            
            internal global::FendaFen.Portable.Perdidas root;
            
            public ql()
            {
            }
        }
    }
}
