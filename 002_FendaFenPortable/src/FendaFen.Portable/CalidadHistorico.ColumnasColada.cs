/*
 * Builds two row views that differ only in the property they show. Each one stacks two 20-point
 * labels in grid rows 0 and 1. The top label binds to a property of the inherited binding context
 * ("Lote" or "Colada"). The bottom label holds fixed empty text.
 */
using FendaFen.Portable.Models.Calidad;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FendaFen.Portable {
	public partial class CalidadHistorico : ContentPage {
        View LoadDataTemplate()
        {
            var c1 = new Label
            {
                Margin = new Thickness(0, 15, 0, 0),
                HorizontalOptions = LayoutOptions.Start,
                FontSize = 20
            };
            Grid.SetRow(c1, 0);
            // The path resolves against whatever binding context the grid receives, so the same
            // view shows each item's Lote value.
            c1.SetBinding(Label.TextProperty, "Lote");


            var c2 = new Label
            {
                Margin = new Thickness(0, 0, 0, 15),
                HorizontalOptions = LayoutOptions.Start,
                Text = "",
                FontSize = 20
            };
            // With no text of its own, this label mainly adds its 15-unit bottom margin below the
            // bound label.
            Grid.SetRow(c2, 1);

            return new Grid
            {
                Children = {
                 c1,
                 c2,
                            }
            };


        }

        View LoadColadaDataTemplate()
        {
            var c1 = new Label
            {
                Margin = new Thickness(0, 15, 0, 0),
                HorizontalOptions = LayoutOptions.Start,
                FontSize = 20
            };
            Grid.SetRow(c1, 0);
            // Same layout as LoadDataTemplate, except that the binding path is "Colada".
            c1.SetBinding(Label.TextProperty, "Colada");


            var c2 = new Label
            {
                Margin = new Thickness(0, 0, 0, 15),
                HorizontalOptions = LayoutOptions.Start,
                Text = "",
                FontSize = 20
            };
            Grid.SetRow(c2, 1);

            return new Grid
            {
                Children = {
                 c1,
                 c2,
                            }
            };


        }
    }
}
