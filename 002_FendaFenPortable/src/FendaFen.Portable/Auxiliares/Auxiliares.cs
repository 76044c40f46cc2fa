/*
 * Holds standalone helpers for decoding escaped text, converting times and durations, and building
 * or reordering lists. It also has three one-property holders for a machine id, a machine with an
 * operator, and a user type. The helpers share no state, and those in Conversiones that take a
 * this parameter are extension methods. The two text parsers split on fixed separators but fail
 * differently: stringDateFormatToDate throws, while stringToDate returns the default DateTime.
 */
using System;
using System.Collections.Generic;

namespace FendaFen.Portable.Auxiliares
{
    public class Auxiliares
    {
        public static string DecodeFromUtf8(string utf8String)
        {
            // Percent-escapes are undone first and backslash escapes second, so a backslash
            // sequence that was itself percent-encoded is still decoded.
            utf8String = System.Uri.UnescapeDataString(utf8String);
            utf8String = System.Text.RegularExpressions.Regex.Unescape(utf8String);
            // A literal u0026 or u0027 with no backslash before it passes through Regex.Unescape
            // unchanged, so it is turned into the ampersand or apostrophe here.
            return utf8String
                .Replace("u0026", "&")
                .Replace("u0027", "'");
        }
    }

    public class idMaquinaClass
    {
        public string idMaquina { get; set; }
        public idMaquinaClass(String e) { idMaquina = e; }
    }

    public class idMaquinaOperarioClass
    {
        public string idMaquina { get; set; }
        public int idOperario { get; set; }

        public idMaquinaOperarioClass(string idMaquina, int idOperario)
        {
            this.idMaquina = idMaquina;
            this.idOperario = idOperario;
        }
    }

    public class usuarioTypeClass
    {
        public string type { get; set; }
        public usuarioTypeClass(String e) { type = e; }
    }

    static class Conversiones
    {
        public static DateTime ConvertFromUnixTimestamp(double timestamp, DateTime startDate)
        {
            DateTime origin = startDate;
            return origin.AddSeconds(timestamp);
        }

        /// <summary>
        /// Counts whole seconds from startDate, rounding down: 90.7 s gives 90, and 1.5 s before
        /// the origin gives -2.
        /// </summary>
        public static double ConvertToUnixTimestamp(DateTime date, DateTime startDate)
        {
            DateTime origin = startDate;
            TimeSpan diff = date - origin;
            return Math.Floor(diff.TotalSeconds);
        }

        /// <summary>
        /// Swaps in place and returns the same list instance; either index out of range throws.
        /// </summary>
        public static List<string> Swap(List<string> list, int indexA, int indexB)
        {
            string tmp = list[indexA];
            list[indexA] = list[indexB];
            list[indexB] = tmp;
            return list;
        }
        /// <summary>
        /// The compiler picks this overload over the IEnumerable&lt;T&gt; one for IList&lt;T&gt;
        /// arguments. Both fill a new collection in source order and leave the source as it is.
        /// </summary>
        public static System.Collections.ObjectModel.ObservableCollection<T> ToObservableCollection<T>(this IList<T> enumerable)
        {
            var observableCollection = new System.Collections.ObjectModel.ObservableCollection<T>();
            foreach (T item in enumerable)
            {
                observableCollection.Add(item);
            }
            return observableCollection;
        }

        public static System.Collections.ObjectModel.ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> enumerable)
        {
            return new System.Collections.ObjectModel.ObservableCollection<T>(enumerable);
        }

        /// <summary>
        /// Reads d.hh:mm:ss or hh:mm:ss: 1.02:03:04 gives 86400 + 7200 + 180 + 4 = 93784 seconds,
        /// and 02:03:04 gives 7384. Any text containing dia (case-sensitive) is exactly one day.
        /// Missing or non-numeric parts throw, and so does null.
        /// </summary>
        public static TimeSpan stringDateFormatToDate(string datstr)
        {
            if (datstr.Contains("dia"))
            {
                return TimeSpan.FromSeconds(86400);
            }
            else
            {
                string[] horaMinPartida = datstr.ToString().Split(new char[] { '.' });
                int totalSegundos = 0;
                if (horaMinPartida.Length > 1)
                {

                    totalSegundos = Int32.Parse(horaMinPartida[0]) * 24 * 60 * 60;

                    String[] horMinSecPartida = horaMinPartida[1].Split(new char[] { ':' });
                    totalSegundos += Int32.Parse(horMinSecPartida[0]) * 60 * 60;
                    totalSegundos += Int32.Parse(horMinSecPartida[1]) * 60;
                    totalSegundos += Int32.Parse(horMinSecPartida[2]);

                    return TimeSpan.FromSeconds(totalSegundos);
                }
                else
                {
                    String[] horMinSecPartida = horaMinPartida[0].Split(new char[] { ':' });
                    totalSegundos += Int32.Parse(horMinSecPartida[0]) * 60 * 60;
                    totalSegundos += Int32.Parse(horMinSecPartida[1]) * 60;
                    totalSegundos += Int32.Parse(horMinSecPartida[2]);

                    return TimeSpan.FromSeconds(totalSegundos);
                }
            }
        }

        /// <summary>
        /// Reads year-month-day, a T, then hh:mm:ss with an optional fraction, which is dropped.
        /// Null, a missing T, a suffix such as Z right after the whole seconds, or out-of-range
        /// fields all return the default DateTime instead of throwing.
        /// </summary>
        public static DateTime stringToDate(this string datstr)
        {
            try
            {
                string[] diaHora = datstr.ToString().Split(new char[] { 'T' });
                string[] anoMesDia = diaHora[0].Split(new char[] { '-' });
                string[] hhmmssms = diaHora[1].Split(new char[] { ':' });
                hhmmssms[2] = hhmmssms[2].Split(new char[] { '.' })[0];

                int año = int.Parse(anoMesDia[0]);
                int mes = int.Parse(anoMesDia[1]);
                int dia = int.Parse(anoMesDia[2]);

                int hora = int.Parse(hhmmssms[0]);
                int minutos = int.Parse(hhmmssms[1]);
                int segundos = int.Parse(hhmmssms[2]);

                return new DateTime(año, mes, dia, hora, minutos, segundos);
            }
            catch(Exception ex)
            {
                return new DateTime();
            }
        }
    }
}
