/*
 * Turns a JSON date-time string into a DateTime, or into null when parsing fails. The string is
 * month/day/year and may end in "a. m." or "p. m.". Month, day and hour are zero-padded to one
 * fixed layout, the string is parsed exactly, and the hour is adjusted for the 12-hour suffix. The
 * result is then treated as UTC and converted to UK time.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace FendaFen.Portable.Auxiliares {
    public class LocalDateTimeConverter : JsonConverter {
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) {
            if (reader.Value == null) {
                return null;
            }

            try {
                string currentDateTime = reader.Value.ToString();

                //Puede venir "1/12/2020 m. p.m." o "1/12/2020 m. a.m"
                //Si el valor de la primera posición es "/", añadimos un 0 delante
                if (currentDateTime[1].Equals('/')) {
                    // Later index checks assume a two-digit month; "1/12/2020" becomes
                    // "01/12/2020".
                    currentDateTime = "0" + currentDateTime;
                }
                //Si el valor de la cuarta posición es "/", añadimos un 0 delante del dia
                if (currentDateTime[4].Equals('/')) {
                    // Pads a one-digit day: "12/1/2020 ..." splits into "12", "1" and the rest,
                    // and becomes "12/01/2020 ...".
                    currentDateTime = currentDateTime.Split('/')[0] +"/0"+ currentDateTime.Split('/')[1] + "/" + currentDateTime.Split('/')[2];
                }
                if (currentDateTime.Contains("p. m.")) {
                    //Eliminamos el "p.m."
                    currentDateTime = currentDateTime.Substring(0, currentDateTime.Length - 6);

                    // "MM/dd/yyyy " fills indexes 0 to 10, so a colon at 12 means a one-digit
                    // hour: "01/12/2020 3:05:07" becomes "01/12/2020 03:05:07".
                    if (currentDateTime[12].Equals(':')) {
                        //Pasamos las 4 horas a solo 3
                        currentDateTime = currentDateTime.Split(' ')[0] + " 0" + currentDateTime.Split(' ')[1];
                    }

                    var data = DateTime.ParseExact(currentDateTime.ToString(), "MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                    //Pasamos a p.m.
                    if (data.Hour < 12) {
                        // Traced: "1/12/2020 3:05:07 p. m." parses as 03:05:07 on 12 January and
                        // becomes 15:05:07. 12 p. m. stays 12.
                        data = data.AddHours(12);
                    }
                    return TimeZoneInfo.ConvertTimeFromUtc(data, ObtenerZonaHoraria());
                } else if (currentDateTime.Contains("a. m.")) {
                    //Eliminamos el "a.m."
                    currentDateTime = currentDateTime.Substring(0, currentDateTime.Length - 6);


                    if (currentDateTime[12].Equals(':')) {
                        //Pasamos las 4 horas a solo 3
                        currentDateTime = currentDateTime.Split(' ')[0] + " 0" + currentDateTime.Split(' ')[1];
                    }

                    var data = DateTime.ParseExact(currentDateTime.ToString(), "MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                    if (data.Hour == 12) {
                        // 12 a. m. is midnight, so hour 12 becomes 0; other morning hours are
                        // kept.
                        data = data.AddHours(-12);
                    }
                    return TimeZoneInfo.ConvertTimeFromUtc(data, ObtenerZonaHoraria());
                }

                //Pasamos las 4 horas a solo 3
                if (currentDateTime[12].Equals(':')) {
                    currentDateTime = currentDateTime.Split(' ')[0] + " 0" + currentDateTime.Split(' ')[1];
                }
                var date = DateTime.ParseExact(currentDateTime.ToString(), "MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                return TimeZoneInfo.ConvertTimeFromUtc(date, ObtenerZonaHoraria());

            } catch (Exception e) {
                Console.WriteLine(e.Message);
                return null;
            }
        }

        /// <summary>
        /// Tries the Windows time zone id first and falls back to the IANA id, so the zone resolves
        /// on either kind of platform.
        /// </summary>
        private static TimeZoneInfo ObtenerZonaHoraria() {
            try {
                return TimeZoneInfo.FindSystemTimeZoneById("GMT Standard Time");
            } catch (TimeZoneNotFoundException) {
                return TimeZoneInfo.FindSystemTimeZoneById("Europe/London");
            }
        }

        public override bool CanConvert(Type objectType) {
            return true;
        }

        public override bool CanWrite => true;
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) {
            // Writing is handed to the given serializer with no custom format.
            serializer.Serialize(writer, value);
        }
    }
}
