/*
 * Builds two Xamarin.Forms data templates that each create a small grey label showing an item's
 * "valor" property. The standard template also takes its height from the item's "heightLabelValor"
 * property. The compact one uses a smaller font and no height binding. Both share one text colour
 * so they look alike.
 */
using System;
using Nito.AsyncEx;
using Telerik.XamarinForms.Chart;
using Telerik.XamarinForms.Input;
using Telerik.XamarinForms.Primitives;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FendaFen.Portable.Auxiliares;
using Action = System.Action;
using Binding = Xamarin.Forms.Binding;
using Color = Xamarin.Forms.Color;
using ZXing;
using Telerik.XamarinForms.DataControls;
using Plugin.LocalNotifications;
using Telerik.XamarinForms.DataGrid;
using static FendaFen.Portable.App;
using Switch = Xamarin.Forms.Switch;
using static Xamarin.Forms.VisualStateManager;
using static Xamarin.Forms.ColumnDefinition;
using static Xamarin.Forms.Application;
using static Plugin.LocalNotifications.CrossLocalNotifications;
using Telerik.XamarinForms.DataControls.ListView;

namespace FendaFen.Portable
{
    public partial class Instalaciones : ContentPage
    {
        /// <summary>
        /// Shared by both templates so the two label variants keep the same grey text.
        /// </summary>
        private static readonly Color ColorTextoValor = Color.FromRgb(124, 133, 147);

        private DataTemplate CrearPlantillaValor()
        {
            // The factory lambda runs once for each item the template is applied to, so every item
            // gets its own label instance.
            return new DataTemplate(() =>
            {
                var label = new Label
                {
                    StyleId = "childLayoutLabel",
                    FontSize = 10,
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    HorizontalTextAlignment = TextAlignment.Start,
                    TextColor = ColorTextoValor,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    VerticalTextAlignment = TextAlignment.Center
                };
                // The item supplies the label height, so rows can be sized from data rather than
                // from the text length.
                label.SetBinding(VisualElement.HeightRequestProperty, "heightLabelValor");
                label.SetBinding(Label.TextProperty, "valor");
                return label;
            });
        }

        /// <summary>
        /// Compact variant with font size 9 and no height binding, so its height comes from the
        /// FillAndExpand layout alone.
        /// </summary>
        private DataTemplate CrearPlantillaValorCompacta()
        {
            return new DataTemplate(() =>
            {
                var label = new Label
                {
                    StyleId = "childLayoutLabel",
                    FontSize = 9,
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    HorizontalTextAlignment = TextAlignment.Start,
                    TextColor = ColorTextoValor,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    VerticalTextAlignment = TextAlignment.Center
                };
                label.SetBinding(Label.TextProperty, "valor");
                return label;
            });
        }
    }
}
