/*
 * Builds data templates for grid cells that show stacked left-aligned labels with font size 20.
 * The two-line builder binds each label to a property path on the row item. The plan-number and
 * part templates only pass their paths to it. The colada template binds one label and adds a
 * second label with fixed text.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Telerik.XamarinForms.DataGrid;
using FendaFen.Portable.Idiomas;
using Plugin.Connectivity;

namespace FendaFen.Portable
{
    public partial class Perdidas : ContentPage
    {
        /// <summary>
        /// The margin is passed in so the first line gets top spacing and the second gets bottom
        /// spacing, which pads the pair as one block.
        /// </summary>
        private static Label CrearEtiquetaLinea(Thickness margen)
        {
            return new Label
            {
                Margin = margen,
                FontSize = 20,
                HorizontalOptions = LayoutOptions.Start
            };
        }

        private static DataTemplate CrearPlantillaDosLineas(string rutaPrimeraLinea, string rutaSegundaLinea)
        {
            // The factory runs for each created cell, so every cell gets its own grid and labels,
            // and the captured paths resolve against that cell's binding context.
            return new DataTemplate(() =>
            {
                var grid = new Grid();

                var primeraLinea = CrearEtiquetaLinea(new Thickness(0, 15, 5, 0));
                // Rows 0 and 1 stack the first line above the second.
                Grid.SetRow(primeraLinea, 0);
                primeraLinea.SetBinding(Label.TextProperty, rutaPrimeraLinea);
                grid.Children.Add(primeraLinea);

                var segundaLinea = CrearEtiquetaLinea(new Thickness(0, 0, 5, 15));
                Grid.SetRow(segundaLinea, 1);
                segundaLinea.SetBinding(Label.TextProperty, rutaSegundaLinea);
                grid.Children.Add(segundaLinea);

                return grid;
            });
        }

        private static DataTemplate CrearPlantillaNumeroPlano()
        {
            return CrearPlantillaDosLineas("numeroPlanoPrimeraLinea", "numeroPlanoSegundaLinea");
        }

        private static DataTemplate CrearPlantillaParte()
        {
            return CrearPlantillaDosLineas("partePrimeraLinea", "parteSegundaLinea");
        }

        private static DataTemplate CrearPlantillaColada()
        {
            return new DataTemplate(() =>
            {
                var grid = new Grid();

                var colada = CrearEtiquetaLinea(new Thickness(0, 15, 5, 0));
                colada.SetBinding(Label.TextProperty, "colada");
                grid.Children.Add(colada);

                var espacio = CrearEtiquetaLinea(new Thickness(0, 0, 5, 15));
                // This label has a single space as fixed text and no binding.
                espacio.Text = " ";
                grid.Children.Add(espacio);

                return grid;
            });
        }
    }
}
