/*
 * Holds the home machine page's controls as fields. It also holds a loader that builds each list
 * item as a PlantillaMaquina card wired to the page's AbrirMaquina, so tapping a card hands that
 * machine to the page.
 */
using Telerik.XamarinForms.Input;
using Telerik.XamarinForms.Primitives;
using Xamarin.Forms;

namespace FendaFen.Portable
{
    public partial class MaquinasHome : ContentPage
    {
        private Grid container;
        private RadSideDrawer Drawer;
        private Grid ImageHolder;
        private CollectionView MaquinaslistView;
        private Label lbl_empresa_menu;
        private Label lbl_operario_menu;
        private RadButton Historico_calidad_Menu_button;
        private RadButton Turnos_Menu_button;
        private RadButton Maquinas_Menu_button;
        private RadButton LecturaEscritura_Menu_button;
        private RadButton Ajustes_Menu_button;
        private RadButton Cambiar_Servidor_button;
        private RadButton CerrarSesion_Menu_button;
        private Label lbl_version_menu;
        private StackLayout PopUpCargaStack;

        // Plantilla de la lista de maquinas.
        private sealed class ItemTemplateLoader
        {
            internal object[] parentValues;
            internal MaquinasHome root;

            /// <summary>
            /// root must be set before the list requests an item, because the tap handler is read
            /// from it. Every call returns a fresh card.
            /// </summary>
            internal object LoadDataTemplate()
            {
                return PlantillaMaquina.Crear(root.AbrirMaquina);
            }
        }
    }
}
