/*
 * A collection of notes attached to machines. Each note carries its text, its date as a string and
 * two flags. Two properties that are not serialized turn those flags into check or cross images
 * for display.
 */
using System;
using System.Collections.ObjectModel;
using FendaFen.Portable.Models.MaquinaModel;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace FendaFen.Portable
{
    [Serializable]
    public class listaNotasMaquinas
    {
        /// <summary>
        /// ObservableCollection raises change notifications, so bound views update when notes are
        /// added or removed.
        /// </summary>
        public ObservableCollection<itemNotasMaquinas> data;
    }

    [Serializable]
    public class itemNotasMaquinas
    {
        public int id { get; set; }
        public int idMaquina { get; set; }
        public string nombre { get; set; }
        public string fecha { get; set; }
        public string texto { get; set; }
        public bool abierto { get; set; }
        public bool permanente { get; set; }

        /// <summary>
        /// JsonIgnore keeps this computed value out of the JSON. The file name converts implicitly
        /// to a Xamarin.Forms ImageSource: Check.png when permanente is true, otherwise Ixa.png.
        /// </summary>
        [JsonIgnore]
        public ImageSource ImgPermanente
        {
            get
            {
                if (permanente)
                {
                    return "Check.png";
                }
                return "Ixa.png";
            }
        }

        /// <summary>
        /// The same check-or-cross mapping, applied to the abierto flag.
        /// </summary>
        [JsonIgnore]
        public ImageSource ImgAbierto
        {
            get
            {
                if (abierto)
                {
                    return "Check.png";
                }
                return "Ixa.png";
            }
        }
    }
}
