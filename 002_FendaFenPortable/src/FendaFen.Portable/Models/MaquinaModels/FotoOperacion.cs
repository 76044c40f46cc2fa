/*
 * Pairs a photo id and a string with a Xamarin.Forms ImageSource ready for display.
 */
using Xamarin.Forms;

namespace FendaFen.Portable.Models.MaquinaModels
{
    public class FotoOperacion
    {
        public int id { get; set; }
        public string fotoOperario { get; set; }
        public ImageSource imagen { get; set; }
    }
}
