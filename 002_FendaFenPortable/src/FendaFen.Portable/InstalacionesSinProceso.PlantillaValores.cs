/*
 * Builds the item templates for value labels on the installations page. Both factories get a Label
 * from one shared helper, bind its Text to the item's "valor" property and give it the same
 * end-aligned, vertically centred layout and shared text colour. The height-bound variant uses
 * font size 10 and also takes its HeightRequest from the item's "heightLabelValor"; the plain one
 * uses size 9.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace FendaFen.Portable
{
    public partial class InstalacionesSinProceso : ContentPage
    {
        /// <summary>
        /// Components run from 0 to 1 and alpha 1 makes the colour opaque.
        /// </summary>
        private static readonly Color childLabelTextColor = new Color(0.48627451062202454, 0.5215686559677124, 0.5764706134796143, 1d);

        private static DataTemplate CreateHeightBoundValueTemplate()
        {
            // The lambda runs once per templated item, so each item gets its own Label.
            return new DataTemplate(() =>
            {
                Label label = CreateChildLayoutLabel(10);
                label.SetBinding(VisualElement.HeightRequestProperty, "heightLabelValor");
                label.HorizontalOptions = LayoutOptions.EndAndExpand;
                label.HorizontalTextAlignment = TextAlignment.Start;
                label.SetBinding(Label.TextProperty, "valor");
                label.TextColor = childLabelTextColor;
                label.VerticalOptions = LayoutOptions.FillAndExpand;
                label.VerticalTextAlignment = TextAlignment.Center;
                return label;
            });
        }

        private static DataTemplate CreateValueTemplate()
        {
            return new DataTemplate(() =>
            {
                Label label = CreateChildLayoutLabel(9);
                label.HorizontalOptions = LayoutOptions.EndAndExpand;
                label.HorizontalTextAlignment = TextAlignment.Start;
                label.SetBinding(Label.TextProperty, "valor");
                label.TextColor = childLabelTextColor;
                label.VerticalOptions = LayoutOptions.FillAndExpand;
                label.VerticalTextAlignment = TextAlignment.Center;
                return label;
            });
        }

        private static Label CreateChildLayoutLabel(double fontSize)
        {
            Label label = new Label();
            // A fresh scope per label lets every label register the same name without clashing.
            NameScope nameScope = new NameScope();
            NameScope.SetNameScope(label, nameScope);
            ((INameScope)nameScope).RegisterName("childLayoutLabel", label);
            // An existing StyleId is kept; only an unset one gets the registered name.
            if (label.StyleId == null)
            {
                label.StyleId = "childLayoutLabel";
            }
            label.FontSize = fontSize;
            return label;
        }
    }
}
