/*
 * Loads the page's XAML markup at run time and then stores the named visual elements in fields, so
 * the rest of the page's code can reach them directly. The elements include the main grid, a side
 * drawer, a back button, an operator label area and a data container with a list, its item
 * template and action buttons. Three overlay groups are also stored: a loading indicator, a photo
 * popup with replace and delete buttons, and a popup holding a data grid with cancel and accept
 * buttons.
 */
using System.Drawing;
using System.Net.Http;
using Telerik.XamarinForms.Input;
using Telerik.XamarinForms.DataControls;
using Telerik.XamarinForms.DataVisualization;
namespace FendaFen.Portable {
    public partial class CalidadTiempo : global::Xamarin.Forms.ContentPage {
        
        /// <summary>
        /// Builds the page from the XAML linked to the CalidadTiempo type. It then resolves each
        /// named element once, so every later use of these fields depends on this method having
        /// run.
        /// </summary>
        private void __InitComponentRuntime() {
#pragma warning disable 0436
            // This must run before the lookups below, because loading the XAML is what registers
            // the x:Name entries in the page's name scope. Run in the other order, every lookup
            // would find nothing.
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(CalidadTiempo));
            // Each lookup casts the found object to the type written here. A name that is missing
            // from the markup leaves the field null, while an element of another type fails here
            // with a cast error.
            this.main = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Grid>(this, "main");
            this.Drawer = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Telerik.XamarinForms.Primitives.RadSideDrawer>(this, "Drawer");
            this.back_button = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Telerik.XamarinForms.Input.RadButton>(this, "back_button");
            this.Operario = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.StackLayout>(this, "Operario");
            this.NombreOperario = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "NombreOperario");
            this.contenedorDatos = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.StackLayout>(this, "contenedorDatos");
            // The list and the item template used for its rows are both fetched by name. A
            // template that carries an x:Name is therefore reachable through the same scope as the
            // controls.
            this.RadList_ValoresPieza1 = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Telerik.XamarinForms.DataControls.RadListView>(this, "RadList_ValoresPieza1");
            this.DataTemplate_ValoresPieza1 = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.DataTemplate>(this, "DataTemplate_ValoresPieza1");
            this.Btn_Cancelar1 = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Telerik.XamarinForms.Input.RadButton>(this, "Btn_Cancelar1");
            this.Btn_Aceptar1 = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Telerik.XamarinForms.Input.RadButton>(this, "Btn_Aceptar1");
            this.Btn_Validar1 = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Telerik.XamarinForms.Input.RadButton>(this, "Btn_Validar1");
            this.Btn_Ver_Ultimas_Validadas_Seriados = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Telerik.XamarinForms.Input.RadButton>(this, "Btn_Ver_Ultimas_Validadas_Seriados");
            this.Btn_ValidarAnteriores = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Telerik.XamarinForms.Input.RadButton>(this, "Btn_ValidarAnteriores");
            // The loading overlay has two entries: the stack that hosts it and the activity
            // indicator inside it.
            this.PopUpCargaStack = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.StackLayout>(this, "PopUpCargaStack");
            this.PopUpCarga = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.ActivityIndicator>(this, "PopUpCarga");
            this.PopUpFotoStack = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.StackLayout>(this, "PopUpFotoStack");
            // The photo popup, its image and its two buttons are resolved together so that the
            // page's code can show a photo and act on it.
            this.PopUpFoto = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Telerik.XamarinForms.Primitives.RadPopup>(this, "PopUpFoto");
            this.Imagen_De_PopUp = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Image>(this, "Imagen_De_PopUp");
            this.Btn_reemplazar_foto = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Telerik.XamarinForms.Input.RadButton>(this, "Btn_reemplazar_foto");
            this.Btn_eliminar_foto = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Telerik.XamarinForms.Input.RadButton>(this, "Btn_eliminar_foto");
            this.PopUpUltimasValidadasStack = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.StackLayout>(this, "PopUpUltimasValidadasStack");
            this.PopUpUltimasValidadas = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Telerik.XamarinForms.Primitives.RadPopup>(this, "PopUpUltimasValidadas");
            this.PopUpGrid_Grid = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Grid>(this, "PopUpGrid_Grid");
            // The data grid sits inside the popup stored just above, with the cancel and accept
            // buttons below it.
            this.gridUltimasValidadas = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Telerik.XamarinForms.DataGrid.RadDataGrid>(this, "gridUltimasValidadas");
            this.PopupGrid_Cancelar = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Telerik.XamarinForms.Input.RadButton>(this, "PopupGrid_Cancelar");
            this.PopupGrid_Aceptar = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Telerik.XamarinForms.Input.RadButton>(this, "PopupGrid_Aceptar");
#pragma warning restore 0436
        }
    }
}
