/*
 * Nested template classes build axis value views from shared templates, and the page caps its date
 * picker each time it appears.
 */
using System;
using Xamarin.Forms;

namespace FendaFen.Portable
{
    public partial class InstalacionesSinProceso : ContentPage
    {
        private sealed partial class PlantillaModulo
        {
            internal object[] parentValues;
            internal InstalacionesSinProceso root;
        }

        // Valores del eje del termómetro: la plantilla de altura ligada.
        private sealed class PlantillaValorEjeTermometro
        {
            internal object[] parentValues;
            internal InstalacionesSinProceso root;

            /// <summary>
            /// Each call creates a new view from the height-bound value template.
            /// </summary>
            internal object LoadDataTemplate()
            {
                return CreateHeightBoundValueTemplate().CreateContent();
            }
        }

        // Valores del eje de la barra.
        private sealed class PlantillaValorEjeBarra
        {
            internal object[] parentValues;
            internal InstalacionesSinProceso root;

            internal object LoadDataTemplate()
            {
                return CreateValueTemplate().CreateContent();
            }
        }

        void InstalacionesSinProceso_Appearing(object sender, EventArgs e)
        {
            // Runs on every appearance, so the latest selectable moment is the time the page last
            // appeared.
            Fecha.MaximumDate = DateTime.Now;
        }
    }

    /// <summary>
    /// Its one field is static, so every part of the app reads and writes the same value.
    /// </summary>
    public class InstalacionesSinProcesoViewModel
    {
        // Fecha mínima de los parámetros de la instalación.
        public static DateTime fechaPrueba;
    }
}
