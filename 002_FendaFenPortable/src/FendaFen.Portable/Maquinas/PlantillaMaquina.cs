using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace FendaFen.Portable
{
    // Tarjeta de una maquina en las listas de maquinas: nombre, estado, OF, operacion y piezas.
    // Al pulsarla se llama a alPulsar con la maquina como parametro.
    internal static class PlantillaMaquina
    {
        internal static View Crear(EventHandler alPulsar)
        {
            var tarjeta = new StackLayout { Padding = new Thickness(10), StyleClass = new List<string> { "bloque" } };
            var estado = new Image { HeightRequest = 24, HorizontalOptions = LayoutOptions.Start };
            estado.SetBinding(Image.SourceProperty, "imagenestado");
            tarjeta.Children.Add(estado);
            foreach (var campo in new[] { "nombre", "estadoNombre", "_OF", "Operacion", "hechasCantidad" })
            {
                var etiqueta = new Label { TextColor = Color.White };
                etiqueta.SetBinding(Label.TextProperty, campo);
                tarjeta.Children.Add(etiqueta);
            }
            var pulsar = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            pulsar.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
            pulsar.Tapped += alPulsar;
            tarjeta.GestureRecognizers.Add(pulsar);
            return tarjeta;
        }
    }
}
