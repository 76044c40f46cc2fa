/*
 * Builds the row template for an item list: each row has two tappable icon frames side by side,
 * edit in column 0 and delete in column 1. Both taps run commands from the view model behind the
 * page element named "main" and pass the row's own item as the parameter. The delete frame is
 * disabled and dimmed while the item's "orden" equals "0".
 */
using Xamarin.Forms;

namespace FendaFen.Portable
{
    public partial class DistribucionPreparacion : ContentPage
    {
        DataTemplate pCrearPlantillaAcciones()
        {
            return new DataTemplate(() =>
            {
                // Looked up each time a row is built; the commands live on this element's
                // BindingContext, not on the row item, so the bindings use it as their source.
                Element mPrincipal = this.FindByName<Element>("main");

                Grid mGrid = new Grid
                {
                    Margin = new Thickness(15),
                    ColumnSpacing = 15
                };

                Frame mFrameEditar = new Frame
                {
                    BackgroundColor = Color.FromHex("#99313139"),
                    Padding = new Thickness(0),
                    CornerRadius = 5f
                };
                Grid.SetColumn(mFrameEditar, 0);

                TapGestureRecognizer mComandoEditar = new TapGestureRecognizer();
                mComandoEditar.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.CEditar", source: mPrincipal));
                // The "." path binds to the whole row item, so the command learns which item was
                // tapped.
                mComandoEditar.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                mComandoEditar.NumberOfTapsRequired = 1;
                mFrameEditar.GestureRecognizers.Add(mComandoEditar);

                mFrameEditar.Content = new Label
                {
                    FontFamily = "FontIcono",
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    Text = "\uE9A8",
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    VerticalTextAlignment = TextAlignment.Center
                };

                mGrid.Children.Add(mFrameEditar);

                Frame mFrameEliminar = new Frame
                {
                    BackgroundColor = Color.FromHex("#99313139"),
                    Padding = new Thickness(0),
                    CornerRadius = 5f
                };
                Grid.SetColumn(mFrameEliminar, 1);

                TapGestureRecognizer mComandoEliminar = new TapGestureRecognizer();
                mComandoEliminar.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.CEliminar", source: mPrincipal));
                mComandoEliminar.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                mComandoEliminar.NumberOfTapsRequired = 1;
                mFrameEliminar.GestureRecognizers.Add(mComandoEliminar);

                // While the bound "orden" matches "0", the setters apply; when the value changes,
                // the frame returns to enabled and full opacity.
                DataTrigger mDisparadorOrden = new DataTrigger(typeof(Frame))
                {
                    Binding = new Binding("orden"),
                    Value = "0"
                };
                // Disabling the frame keeps its tap gesture from running the delete command.
                mDisparadorOrden.Setters.Add(new Setter { Property = VisualElement.IsEnabledProperty, Value = false });
                mDisparadorOrden.Setters.Add(new Setter { Property = VisualElement.OpacityProperty, Value = 0.6 });
                mFrameEliminar.Triggers.Add(mDisparadorOrden);

                mFrameEliminar.Content = new Label
                {
                    FontFamily = "FontIcono",
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    Text = "\uE91C",
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    VerticalTextAlignment = TextAlignment.Center
                };

                mGrid.Children.Add(mFrameEliminar);

                // The grid is the row's root view, and the row item becomes its BindingContext,
                // which both relative bindings rely on.
                return mGrid;
            });
        }
    }
}
