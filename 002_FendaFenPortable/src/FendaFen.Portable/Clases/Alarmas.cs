/*
 * Models alarm data: a list wrapper holds alarms in an observable collection, and each alarm
 * exposes read-only values computed from its stored fields, splitting the timestamp text and
 * choosing an icon file from its type number.
 */
using System;
using System.Collections.ObjectModel;

namespace FendaFen.Portable
{
    [Serializable]
    public class AlarmasListClass
    {
        public ObservableCollection<AlarmasClass> data { get; set; }
    }

    [Serializable]
    public class AlarmasClass
    {
        public string id { get; set; }
        public string fec { get; set; }
        public string fechaini
        {
            get
            {
                // Returns the text before the first 'T', or all of fec if it has none; a null fec
                // throws.
                return fec.Split('T')[0];
            }
        }
        public string horaini
        {
            get
            {
                // Returns the text between the first and second 'T'; throws
                // IndexOutOfRangeException when fec has no 'T'.
                return fec.Split('T')[1];
            }
        }
        public string texto { get; set; }
        public int idAlarma_tipo { get; set; }
        public string nombre { get; set; }
        public string iconoName
        {
            get
            {
                string iconoName = "";
                switch (idAlarma_tipo)
                {
                    case 1:
                        iconoName = "alarma.png";
                        break;
                    case 2:
                        iconoName = "alarmaGorri.png";
                        break;
                    case 3:
                        iconoName = "alarmaPasiva.png";
                        break;
                    // Unknown types share type 1's icon.
                    default:
                        iconoName = "alarma.png";
                        break;
                }

                return iconoName;

            }
        }
    }
}
