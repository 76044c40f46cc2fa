/*
 * Builds cell layouts for two columns of a quality history page. Each template's LoadDataTemplate
 * returns a two-row Grid whose labels bind to properties of the row's data item. The operator cell
 * shows its bound text in row 0 and a blank row 1 with the same bottom margin used by the end-date
 * cell, which splits its text across two bound rows.
 */
using FendaFen.Portable;
using FendaFen.Portable.Models.Calidad;
using Telerik.XamarinForms.DataControls.TreeView;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FendaFen.Portable
{
    public partial class CalidadHistorico : ContentPage
    {
        private sealed partial class OperarioTemplate
        {
            /// <summary>
            /// Each call creates a new Grid and labels, so no view instance is shared between
            /// cells.
            /// </summary>
            internal object LoadDataTemplate()
            {
                Grid grid = new Grid();

                Label operarioLabel = new Label
                {
                    Margin = new Thickness(0, 15, 0, 0),
                    HorizontalOptions = LayoutOptions.Start,
                    FontSize = 20
                };
                Grid.SetRow(operarioLabel, 0);
                // The path is resolved against the cell's BindingContext, and a missing property
                // leaves the label empty instead of throwing.
                operarioLabel.SetBinding(Label.TextProperty, "operario");
                grid.Children.Add(operarioLabel);

                // This label has no binding. It occupies row 1 with the 15-unit bottom margin,
                // mirroring the second row of FechaFinTemplate.
                Label emptyLabel = new Label
                {
                    Margin = new Thickness(0, 0, 0, 15),
                    HorizontalOptions = LayoutOptions.Start,
                    Text = "",
                    FontSize = 20
                };
                Grid.SetRow(emptyLabel, 1);
                grid.Children.Add(emptyLabel);

                return grid;
            }
        }

        private sealed class FechaFinTemplate
        {
            internal object[] parentValues;
            internal CalidadHistorico root;

            internal object LoadDataTemplate()
            {
                Grid grid = new Grid();

                // The top margin here and the bottom margin on the second label frame the two-line
                // date with 15 units above and below.
                Label primeraParteLabel = new Label
                {
                    Margin = new Thickness(0, 15, 0, 0),
                    HorizontalOptions = LayoutOptions.Start,
                    FontSize = 20
                };
                Grid.SetRow(primeraParteLabel, 0);
                primeraParteLabel.SetBinding(Label.TextProperty, "fechaFinAuxPrimeraParte");
                grid.Children.Add(primeraParteLabel);

                Label segundaParteLabel = new Label
                {
                    Margin = new Thickness(0, 0, 0, 15),
                    HorizontalOptions = LayoutOptions.Start,
                    FontSize = 20
                };
                Grid.SetRow(segundaParteLabel, 1);
                // The date arrives already split into two properties on the data item, so this
                // template does no formatting of its own.
                segundaParteLabel.SetBinding(Label.TextProperty, "fechaFinAuxSegundaParte");
                grid.Children.Add(segundaParteLabel);

                return grid;
            }
        }
    }
}
