/*
 * Builds data templates that each show one image bound to a property of the item, inside a stack
 * layout.
 */
namespace FendaFen.Portable {
    
    
    public partial class CotasCalidad2 {
        
        private readonly global::Xamarin.Forms.DataTemplate plantillaEstadoOperaciones = CrearPlantillaImagen("estadoIcono");
        
        private readonly global::Xamarin.Forms.DataTemplate plantillaFotoOperaciones = CrearPlantillaImagen("foto");
        
        /// <summary>
        /// Uses the same binding path as plantillaEstadoOperaciones but is a separate template
        /// instance.
        /// </summary>
        private readonly global::Xamarin.Forms.DataTemplate plantillaEstadoAtornillado = CrearPlantillaImagen("estadoIcono");
        
        private static global::Xamarin.Forms.DataTemplate CrearPlantillaImagen(string ruta) {
            // The lambda runs each time the template is inflated, so each item gets its own Image
            // and StackLayout, with ruta resolved against that item's BindingContext.
            return new global::Xamarin.Forms.DataTemplate(() => {
                global::Xamarin.Forms.Image imagen = new global::Xamarin.Forms.Image();
                imagen.SetBinding(global::Xamarin.Forms.Image.SourceProperty, new global::Xamarin.Forms.Binding(ruta));
                imagen.VerticalOptions = global::Xamarin.Forms.LayoutOptions.Center;
                global::Xamarin.Forms.StackLayout contenedor = new global::Xamarin.Forms.StackLayout();
                contenedor.Children.Add(imagen);
                return contenedor;
            });
        }
    }
}
