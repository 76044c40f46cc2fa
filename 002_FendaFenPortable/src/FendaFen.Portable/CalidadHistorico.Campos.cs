using Telerik.XamarinForms.DataGrid;
using Telerik.XamarinForms.Primitives;
using Xamarin.Forms;

namespace FendaFen.Portable
{
    // Vistas con nombre que crea InitializeComponent, y el enlace de la plantilla del operario con la página
    public partial class CalidadHistorico : ContentPage
    {
        /// <summary>
        /// Assigned by InitializeComponent; null until it has run
        /// </summary>
        private Label lbl_tituloVentana;
        private StackLayout Operario;
        private Label NombreOperario;
        private RadDataGrid gridPadre;
        private StackLayout PopUpCargaStack;
        private RadPopup PopUpCarga;

        private sealed partial class OperarioTemplate
        {
            /// <summary>
            /// Enclosing objects for the Operario column template, innermost first
            /// </summary>
            internal object[] parentValues;
            internal CalidadHistorico root;
        }
    }
}
