/*
 * Builds the template that shows each fabrication order as a tappable observations icon, passing
 * the tapped order to abrirObservacion.
 */
using Xamarin.Forms;

namespace FendaFen.Portable
{
    public partial class AsignarOF : ContentPage
    {
        #region Plantillas
        /// <summary>
        /// Plantilla del icono de observaciones de cada orden de fabricación
        /// </summary>
        private DataTemplate CrearPlantillaObservacion()
        {
            // The factory runs once per rendered item, so each row gets its own image and
            // recognizer.
            return new DataTemplate(() =>
            {
                var imagen = new Image
                {
                    Aspect = Aspect.AspectFit,
                    Source = "ObservacionesMantenimiento.png"
                };

                object estilo;
                // The page's own resources are checked first, then the application's; if neither
                // has the key, the style is null.
                if (!Resources.TryGetValue("img-botones-maquina_key", out estilo) && Application.Current != null)
                    Application.Current.Resources.TryGetValue("img-botones-maquina_key", out estilo);
                imagen.Style = estilo as Style;

                var tap = new TapGestureRecognizer();
                // "." binds the whole row item, so the handler can tell which order was tapped.
                tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                tap.Tapped += abrirObservacion;
                imagen.GestureRecognizers.Add(tap);

                return imagen;
            });
        }
        #endregion
    }
}
