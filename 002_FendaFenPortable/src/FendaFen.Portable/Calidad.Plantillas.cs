/*
 * Links the list and combo templates to the page's two serial-number templates: PlantillaSerie for
 * items and PlantillaSerieSeleccionada for the chosen one. Every factory calls CreateContent, so
 * each combo item gets a fresh view tree. The nested helpers reach the page through root, which
 * must be set before LoadDataTemplate runs or the call throws NullReferenceException.
 */
using Xamarin.Forms;

namespace FendaFen.Portable
{
    // Enlaces de las plantillas de las listas de valores con la página, y plantillas de los números de serie de los
    // utillajes en los combos de cada fila: las de PlantillaSerie / PlantillaSerieSeleccionada
    public partial class Calidad : ContentPage
    {
        /// <summary>
        /// Passed to DataTemplate as the ItemTemplate factory of each row's combo in
        /// CrearCeldaValoresPieza1.
        /// </summary>
        private object CrearPlantillaSerieUtillaje()
        {
            return PlantillaSerie.CreateContent();
        }

        /// <summary>
        /// Factory for the SelectedItemTemplate of that same combo.
        /// </summary>
        private object CrearPlantillaSerieUtillajeSeleccionada()
        {
            return PlantillaSerieSeleccionada.CreateContent();
        }

        private sealed partial class PlantillaValoresPieza3
        {
            /// <summary>
            /// Holds the page that the template belongs to.
            /// </summary>
            internal Calidad root;
        }

        private sealed partial class ValorCellTemplate
        {
            internal Calidad root;
        }

        private sealed partial class PlantillaValoresPieza4
        {
            internal object[] parentValues;
            internal Calidad root;
        }

        private sealed class PlantillaUtillaje
        {
            internal Calidad root;

            /// <summary>
            /// Same layout as CrearPlantillaSerieUtillaje, reached through the stored page.
            /// </summary>
            internal object LoadDataTemplate() => root.PlantillaSerie.CreateContent();
        }

        private sealed class PlantillaUtillajeSeleccionado
        {
            internal Calidad root;

            internal object LoadDataTemplate() => root.PlantillaSerieSeleccionada.CreateContent();
        }

        private sealed class ComboItemTemplate
        {
            internal Calidad root;

            internal object LoadDataTemplate() => root.PlantillaSerie.CreateContent();
        }

        private sealed class ComboSelectedItemTemplate
        {
            internal Calidad root;

            internal object LoadDataTemplate() => root.PlantillaSerieSeleccionada.CreateContent();
        }

        private sealed class PlantillaSerieValoresPieza4
        {
            internal object[] parentValues;
            internal Calidad root;

            internal object LoadDataTemplate() => root.PlantillaSerie.CreateContent();
        }

        private sealed class PlantillaSerieSeleccionadaValoresPieza4
        {
            internal object[] parentValues;
            internal Calidad root;

            internal object LoadDataTemplate() => root.PlantillaSerieSeleccionada.CreateContent();
        }
    }
}
