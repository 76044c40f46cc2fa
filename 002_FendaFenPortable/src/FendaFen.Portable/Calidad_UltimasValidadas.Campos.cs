/*
 * Keeps references to the page's named views and turns the value-row template helper into content,
 * passing it the page and its value list.
 */
using Telerik.XamarinForms.DataControls;
using Telerik.XamarinForms.Input;
using Telerik.XamarinForms.Primitives;
using Xamarin.Forms;

namespace FendaFen.Portable
{
    // Vistas con nombre que crea InitializeComponent, y la plantilla de las filas de valores (la de PlantillaValoresPieza1)
    public partial class Calidad_UltimasValidadas : ContentPage
    {
        private RadSideDrawer Drawer;
        private RadButton back_button;
        private StackLayout Operario;
        private Label NombreOperario;
        private StackLayout contenedorDatos;
        private RadListView RadList_ValoresPieza1;
        private DataTemplate DataTemplate_ValoresPieza1;
        private RadButton Btn_Cancelar1;
        private RadButton Btn_Aceptar1;
        private StackLayout PopUpCargaStack;
        private RadPopup PopUpCarga;
        private StackLayout PopUpFotoStack;
        private RadPopup PopUpFoto;
        private Image Imagen_De_PopUp;
        private RadButton Btn_reemplazar_foto;
        private RadButton Btn_eliminar_foto;

        /// <summary>
        /// Makes a new helper on each call. RadList_ValoresPieza1 is read at call time, so if it
        /// has not been assigned yet, the array carries null in its place.
        /// </summary>
        private object CrearPlantillaValoresPieza1()
        {
            return new PlantillaValoresPieza1 { root = this, parentValues = new object[] { RadList_ValoresPieza1, this } }.LoadDataTemplate();
        }

        private sealed partial class PlantillaValoresPieza1
        {
            /// <summary>
            /// Order matters: index 0 is the list view and index 1 is the page.
            /// </summary>
            internal object[] parentValues;
            internal Calidad_UltimasValidadas root;
        }
    }
}
