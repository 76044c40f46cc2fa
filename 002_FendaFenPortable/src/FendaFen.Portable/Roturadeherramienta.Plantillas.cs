/*
 * Builds this page's UI objects in code. __InitComponentRuntime loads the page's XAML, then finds
 * each named element by its string name and stores it in the field of the same name, so the rest
 * of the partial class can use it. Names can only be found after LoadFromXaml has built the
 * element tree. Two factories build templates. A static ControlTemplate draws tab headers whose
 * underline and text change colour through triggers on the tab's IsSelected and IsEnabled. A
 * DataTemplate gives each warehouse row a CheckBox, two-way bound to "seleccionado" and wired to
 * the page's checked-changed handler.
 */
using Plugin.LocalNotifications;
using Telerik.XamarinForms.DataControls.ListView;
using static FendaFen.Portable.Roturadeherramienta;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing;
using Xamarin.Essentials;
using Application = Xamarin.Forms.Application;
using Newtonsoft.Json;
using Telerik.XamarinForms.DataGrid;

namespace FendaFen.Portable
{
    public partial class Roturadeherramienta : ContentPage
    {
        private void __InitComponentRuntime()
        {
            // This call has to run before the lookups below, because FindByName searches the name
            // scope that loading the XAML creates.
            Extensions.LoadFromXaml(this, typeof(Roturadeherramienta));
            EstilosTabs = NameScopeExtensions.FindByName<ControlTemplate>(this, "EstilosTabs");
            test_Menu_button = NameScopeExtensions.FindByName<global::Telerik.XamarinForms.Input.RadButton>(this, "test_Menu_button");
            lbl_tituloVentana = NameScopeExtensions.FindByName<Label>(this, "lbl_tituloVentana");
            Operario = NameScopeExtensions.FindByName<StackLayout>(this, "Operario");
            NombreOperario = NameScopeExtensions.FindByName<Label>(this, "NombreOperario");
            tabView = NameScopeExtensions.FindByName<global::Telerik.XamarinForms.Primitives.RadTabView>(this, "tabView");
            // One popup holds two blocks, a warehouse list (gridAlmacenes) and a positions list
            // (gridPosiciones), and each block has its own accept and cancel buttons.
            PopUpSeleccionarAlmacen = NameScopeExtensions.FindByName<global::Telerik.XamarinForms.Primitives.RadPopup>(this, "PopUpSeleccionarAlmacen");
            bloqueAlmacenElegir = NameScopeExtensions.FindByName<Grid>(this, "bloqueAlmacenElegir");
            gridAlmacenes = NameScopeExtensions.FindByName<global::Telerik.XamarinForms.DataGrid.RadDataGrid>(this, "gridAlmacenes");
            Btn_Aceptar_Modal = NameScopeExtensions.FindByName<global::Telerik.XamarinForms.Input.RadButton>(this, "Btn_Aceptar_Modal");
            Btn_Cancelar_Modal = NameScopeExtensions.FindByName<global::Telerik.XamarinForms.Input.RadButton>(this, "Btn_Cancelar_Modal");
            bloqueAlmacenPosiciones = NameScopeExtensions.FindByName<Grid>(this, "bloqueAlmacenPosiciones");
            AlmacenLabel = NameScopeExtensions.FindByName<Label>(this, "AlmacenLabel");
            gridPosiciones = NameScopeExtensions.FindByName<global::Telerik.XamarinForms.DataGrid.RadDataGrid>(this, "gridPosiciones");
            Btn_Aceptar_Modal2 = NameScopeExtensions.FindByName<global::Telerik.XamarinForms.Input.RadButton>(this, "Btn_Aceptar_Modal2");
            Btn_Cancelar_Modal2 = NameScopeExtensions.FindByName<global::Telerik.XamarinForms.Input.RadButton>(this, "Btn_Cancelar_Modal2");
            PopUpCargaStack = NameScopeExtensions.FindByName<StackLayout>(this, "PopUpCargaStack");
            PopUpCarga = NameScopeExtensions.FindByName<global::Telerik.XamarinForms.Primitives.RadPopup>(this, "PopUpCarga");
        }

        /// <summary>
        /// The method is static because the template uses no page state. The lambda runs once for
        /// each tab header it is applied to, so each header gets its own grid, indicator and label.
        /// </summary>
        private static ControlTemplate CrearPlantillaEstilosTabs()
        {
            return new ControlTemplate(() =>
            {
                var grid = new Grid { BackgroundColor = Color.Transparent };

                var indicador = new BoxView
                {
                    HeightRequest = 3d,
                    VerticalOptions = LayoutOptions.End
                };

                // Three MultiTriggers set the 3-unit underline's colour: selected and enabled
                // gives green, unselected and disabled gives transparent, and unselected and
                // enabled gives white. A tab that is selected but disabled matches none of them,
                // so the underline keeps its untriggered colour.
                var seleccionadoActivo = new MultiTrigger(typeof(BoxView));
                seleccionadoActivo.Conditions.Add(new BindingCondition { Binding = new TemplateBinding("IsSelected"), Value = true });
                seleccionadoActivo.Conditions.Add(new BindingCondition { Binding = new TemplateBinding("IsEnabled"), Value = true });
                seleccionadoActivo.Setters.Add(new Setter { Property = BoxView.ColorProperty, Value = Color.FromHex("#36A884") });
                indicador.Triggers.Add(seleccionadoActivo);

                var noSeleccionadoInactivo = new MultiTrigger(typeof(BoxView));
                noSeleccionadoInactivo.Conditions.Add(new BindingCondition { Binding = new TemplateBinding("IsSelected"), Value = false });
                noSeleccionadoInactivo.Conditions.Add(new BindingCondition { Binding = new TemplateBinding("IsEnabled"), Value = false });
                noSeleccionadoInactivo.Setters.Add(new Setter { Property = BoxView.ColorProperty, Value = Color.Transparent });
                indicador.Triggers.Add(noSeleccionadoInactivo);

                var noSeleccionadoActivo = new MultiTrigger(typeof(BoxView));
                noSeleccionadoActivo.Conditions.Add(new BindingCondition { Binding = new TemplateBinding("IsSelected"), Value = false });
                noSeleccionadoActivo.Conditions.Add(new BindingCondition { Binding = new TemplateBinding("IsEnabled"), Value = true });
                noSeleccionadoActivo.Setters.Add(new Setter { Property = BoxView.ColorProperty, Value = Color.White });
                indicador.Triggers.Add(noSeleccionadoActivo);

                grid.Children.Add(indicador);

                // The indicator and this stack are both added with no row or column, so they share
                // the grid's single cell. The 8-unit bottom margin keeps the text above the
                // underline drawn at the bottom edge.
                var contenedor = new StackLayout
                {
                    Margin = new Thickness(0d, 0d, 0d, 8d),
                    Orientation = StackOrientation.Horizontal
                };

                var texto = new Label
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.Center
                };
                // The style is looked up by resource key at runtime, so the label picks it up from
                // wherever the key is defined and follows later changes to that resource.
                texto.SetDynamicResource(VisualElement.StyleProperty, "label-header-tabs");
                texto.SetBinding(Label.TextProperty, new TemplateBinding("Text"));

                // Text colour depends only on IsSelected, unlike the underline. A selected tab
                // that is disabled still shows green text, and an unselected disabled tab shows
                // white text.
                var textoSeleccionado = new DataTrigger(typeof(Label)) { Binding = new TemplateBinding("IsSelected"), Value = true };
                textoSeleccionado.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Color.FromHex("#36A884") });
                texto.Triggers.Add(textoSeleccionado);

                var textoNoSeleccionado = new DataTrigger(typeof(Label)) { Binding = new TemplateBinding("IsSelected"), Value = false };
                textoNoSeleccionado.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Color.White });
                texto.Triggers.Add(textoNoSeleccionado);

                contenedor.Children.Add(texto);
                grid.Children.Add(contenedor);

                return grid;
            });
        }

        /// <summary>
        /// This is an instance method because the CheckBox event is wired to this page's handler.
        /// Each row gets a new CheckBox, so each one adds its own subscription.
        /// </summary>
        private DataTemplate CrearPlantillaSeleccionAlmacen()
        {
            return new DataTemplate(() =>
            {
                var casilla = new CheckBox
                {
                    HorizontalOptions = LayoutOptions.Center,
                    Color = Color.White
                };
                // The handler is attached before the binding, so it also fires when the binding
                // sets IsChecked from a row whose seleccionado is true, not only when the user
                // taps. TwoWay writes each tap back to the row's seleccionado.
                casilla.CheckedChanged += CheckBox_CheckedChangedModalAlmacen;
                casilla.SetBinding(CheckBox.IsCheckedProperty, new Binding("seleccionado", BindingMode.TwoWay));
                return casilla;
            });
        }
    }
}
