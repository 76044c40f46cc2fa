/*
 * Models maintenance items and a bundle of ids, a date and flags (HacerMantenimientoClass).
 * itemMantenimiento holds scheduling fields and derives display values from them. fechaProximo
 * works out the next due date from fechaUltimo, idTipoFechaTiempo, idTipo,
 * frecuenciaMantenimiento, dia and hora. colorEstado compares that date and tiempoRestante with
 * the current time to pick a warning colour, and colorVisible follows colorEstado. The two *Aux
 * properties turn second counts into signed HH:MM:SS text. Reading fechaProximo with
 * idTipoFechaTiempo 1 and idTipo 1–4 sets tiempoRestante to null, so any later read of
 * tiempoRestante, including horasRestantesAux, sees null.
 */
using System;
using FendaFen.Portable.Models;
using Newtonsoft.Json;
using Telerik.XamarinForms.Common;
using Xamarin.Forms;

namespace FendaFen.Portable
{
	[Serializable()]
	public class ListaMantenimientos
	{
		/// <summary>
		/// An ObservableCollection raises change notifications when items are added or removed,
		/// which Xamarin.Forms list bindings react to.
		/// </summary>
		public System.Collections.ObjectModel.ObservableCollection<itemMantenimiento> data { get; set; }
	}



	[Serializable()]
	public class itemMantenimiento
    {
        public int id { get; set; }
        public string nombreMantenimiento { get; set; }
        public string textoMantenimiento { get; set; }
        /// <summary>
        /// Picks the recurrence used by fechaProximo: 1 daily, 2 weekly, 3 monthly, 4 yearly, 5
        /// taken as is from fechaProximoTurno; any other value leaves fechaUltimo unchanged.
        /// </summary>
        public int idTipo { get; set; }

        //Vence cada
        public int idTipoFechaTiempo { get; set; }

        public string tipo { get; set; }
        public string frecuencia { get; set; }
        public string PDF { get; set; }
        public string pdfBase64 { get; set; }
        /// <summary>
        /// Number of weeks, months or years added for idTipo 2, 3 or 4; the daily branch adds one
        /// day regardless.
        /// </summary>
        public int frecuenciaMantenimiento { get; set; }
        /// <summary>
        /// Weekly: target day of week in DayOfWeek numbering (Sunday is 0); monthly and yearly:
        /// target day of month.
        /// </summary>
        public int dia { get; set; }
        /// <summary>
        /// Only the time-of-day parts of this value are added to the computed date.
        /// </summary>
        public DateTime hora { get; set; }
        public string link { get; set; }
        public string nombre { get; set; }
        public int idTipoPerdida { get; set; }
        
        /// <summary>
        /// Seconds left; a negative value marks the item overdue and turns colorEstado red. Null
        /// means no count, which colorEstado and horasRestantesAux both treat as "nothing to show".
        /// </summary>
        public int? tiempoRestante { get; set; }
        
        public DateTime fechaUltimo { get; set; }

        public int tiempoAnterior { get; set; }

        public int tiempoEstimado { get; set; }

        /// <summary>
        /// Read only when idTipo is 5, through DateTime.Parse with the current culture. Null throws
        /// ArgumentNullException and unparsable text throws FormatException, both out of the
        /// fechaProximo getter.
        /// </summary>
        public string fechaProximoTurno { get; set; } 

        [JsonIgnore]
        public string tiempoEstimadoAux
        {
            get
            {
                // Splits the absolute value so the sign is added once in front; for example 3725
                // gives 1 hour, 2 minutes and 5 seconds.
                decimal horas = Math.Floor(Math.Abs((decimal)tiempoEstimado) / ((decimal)3600));
                decimal minutos = Math.Floor((Math.Abs((decimal)tiempoEstimado) - (horas * 3600))/(decimal)60);
                decimal segundos = Math.Abs((decimal)tiempoEstimado) - horas * 3600 - minutos * 60;
                string H = "";
                string M = "";
                string S = "";
                // Pads each part to two digits; hours of 100 or more print all their digits, so
                // 360000 seconds gives "100:00:00".
                if (horas < 10)
                {
                    H = "0" + horas.ToString();
                }
                else
                {
                    H = horas.ToString();
                }
                if (minutos < 10)
                {
                    M = "0" + minutos.ToString();
                }
                else
                {
                    M = minutos.ToString();
                }
                if (segundos < 10)
                {
                    S = "0" + segundos.ToString();
                }
                else
                {
                    S = segundos.ToString();
                }

                if (H + ":" + M + ":" + S == "00:00:00")
                {
                    return "00:00:00";
                }
                // Continuing the example, -3725 returns "-01:02:05" and 3725 returns "01:02:05".
                if(tiempoEstimado < 0)
                {
                    return "-" + H + ":" + M + ":" + S;
                }
                return H + ":" + M + ":" + S;
            }
        }

        public DateTime fechaAnterior { get; set; }
        public DateTime? fechaProximo
        {
            get
            {
                // new DateTime(ticks) yields a copy with DateTimeKind.Unspecified. It is returned
                // unchanged when no branch below applies.
                DateTime prox = new DateTime(fechaUltimo.Ticks);
                    
                        switch (idTipoFechaTiempo)
                        {
                            case 1: // Vence el
                                switch (idTipo)
                                {
                                    case 1://Diario
                                        // These four steps drop the time of day, so prox is
                                        // midnight of the last date before the schedule and hora
                                        // are applied.
                                        prox = prox.AddHours(-prox.Hour);
                                        prox = prox.AddMinutes(-prox.Minute);
                                        prox = prox.AddSeconds(-prox.Second);
                                        prox = prox.AddMilliseconds(-prox.Millisecond);
                                        // Daily: midnight of the following day plus hora's time,
                                        // e.g. last done at 15:30 with hora 08:00 gives 08:00 the
                                        // next day.
                                        prox = prox.AddDays(1);
                                        prox = prox.AddHours(hora.Hour);
                                        prox = prox.AddMinutes(hora.Minute);
                                        prox = prox.AddSeconds(hora.Second);
                                        prox = prox.AddMilliseconds(hora.Millisecond);
                                        // Date-only items drop any remaining-time count here, as a
                                        // side effect of reading this property.
                                        tiempoRestante = null;
                                        break;
                                    case 2://Semanal
                                        prox = prox.AddHours(-prox.Hour);
                                        prox = prox.AddMinutes(-prox.Minute);
                                        prox = prox.AddSeconds(-prox.Second);
                                        prox = prox.AddMilliseconds(-prox.Millisecond);
                                        prox = prox.AddDays(7 * frecuenciaMantenimiento);
                                        // Moves back to the week's Sunday, then forward dia days.
                                        // Example: last done on a Wednesday, frequency 2, dia 1.
                                        // Adding 14 days lands on a Wednesday (DayOfWeek 3), and
                                        // -3 + 1 moves it two days back to Monday. The result can
                                        // fall before the full 14-day mark.
                                        prox = prox.AddDays(-(int)prox.DayOfWeek + dia);
                                        prox = prox.AddHours(hora.Hour);
                                        prox = prox.AddMinutes(hora.Minute);
                                        prox = prox.AddSeconds(hora.Second);
                                        prox = prox.AddMilliseconds(hora.Millisecond);
                                        tiempoRestante = null;
                                        break;
                                    case 3://Mensual
                                        prox = prox.AddHours(-prox.Hour);
                                        prox = prox.AddMinutes(-prox.Minute);
                                        prox = prox.AddSeconds(-prox.Second);
                                        prox = prox.AddMilliseconds(-prox.Millisecond);
                                        prox = prox.AddMonths(frecuenciaMantenimiento);
                                        // Sets the day of month to dia by stepping back to day 0
                                        // and forward dia days. Example: last done on the 20th,
                                        // frequency 1, dia 5, gives the 20th of next month minus
                                        // 15 days, the 5th. A dia past the month's length rolls
                                        // into the following month.
                                        prox = prox.AddDays(-prox.Day + dia);
                                        prox = prox.AddHours(hora.Hour);
                                        prox = prox.AddMinutes(hora.Minute);
                                        prox = prox.AddSeconds(hora.Second);
                                        prox = prox.AddMilliseconds(hora.Millisecond);
                                        tiempoRestante = null;
                                        break;
                                    case 4://Anual
                                        prox = prox.AddHours(-prox.Hour);
                                        prox = prox.AddMinutes(-prox.Minute);
                                        prox = prox.AddSeconds(-prox.Second);
                                        prox = prox.AddMilliseconds(-prox.Millisecond);
                                        // AddYears keeps the month and clamps 29 February to the
                                        // 28th in non-leap years. The next line then applies dia
                                        // as a day of month, not a day of year.
                                        prox = prox.AddYears(frecuenciaMantenimiento);
                                        prox = prox.AddDays(-prox.Day+dia);
                                        prox = prox.AddHours(hora.Hour);
                                        prox = prox.AddMinutes(hora.Minute);
                                        prox = prox.AddSeconds(hora.Second);
                                        prox = prox.AddMilliseconds(hora.Millisecond);
                                        tiempoRestante = null;
                                        break;
                                    case 5://Prox
                                        // Replaces the computed date entirely with the parsed
                                        // text; fechaUltimo and hora play no part.
                                        prox = DateTime.Parse(fechaProximoTurno);
                                        break;
                                }
                                return prox;
                            case 2://Transcurrido
                                // Elapsed-time items have no due date; colorEstado's lifted
                                // comparison against null is false.
                                return null;
                            case 3://Ambos
                                // Same arithmetic as the date-only case, but tiempoRestante is
                                // left untouched because colorEstado still needs it for this mode.
                                switch (idTipo)
                                {
                                    case 1://Diario
                                        prox = prox.AddHours(-prox.Hour);
                                        prox = prox.AddMinutes(-prox.Minute);
                                        prox = prox.AddSeconds(-prox.Second);
                                        prox = prox.AddMilliseconds(-prox.Millisecond);
                                        prox = prox.AddDays(1);
                                        prox = prox.AddHours(hora.Hour);
                                        prox = prox.AddMinutes(hora.Minute);
                                        prox = prox.AddSeconds(hora.Second);
                                        prox = prox.AddMilliseconds(hora.Millisecond);
                                        break;
                                    case 2://Semanal
                                        prox = prox.AddHours(-prox.Hour);
                                        prox = prox.AddMinutes(-prox.Minute);
                                        prox = prox.AddSeconds(-prox.Second);
                                        prox = prox.AddMilliseconds(-prox.Millisecond);
                                        prox = prox.AddDays(7 * frecuenciaMantenimiento);
                                        prox = prox.AddDays(-(int)prox.DayOfWeek + dia);
                                        prox = prox.AddHours(hora.Hour);
                                        prox = prox.AddMinutes(hora.Minute);
                                        prox = prox.AddSeconds(hora.Second);
                                        prox = prox.AddMilliseconds(hora.Millisecond);
                                        break;
                                    case 3://Mensual
                                        prox = prox.AddHours(-prox.Hour);
                                        prox = prox.AddMinutes(-prox.Minute);
                                        prox = prox.AddSeconds(-prox.Second);
                                        prox = prox.AddMilliseconds(-prox.Millisecond);
                                        prox = prox.AddMonths(frecuenciaMantenimiento);
                                        prox = prox.AddDays(-prox.Day + dia);
                                        prox = prox.AddHours(hora.Hour);
                                        prox = prox.AddMinutes(hora.Minute);
                                        prox = prox.AddSeconds(hora.Second);
                                        prox = prox.AddMilliseconds(hora.Millisecond);
                                        break;
                                    case 4://Anual
                                        prox = prox.AddHours(-prox.Hour);
                                        prox = prox.AddMinutes(-prox.Minute);
                                        prox = prox.AddSeconds(-prox.Second);
                                        prox = prox.AddMilliseconds(-prox.Millisecond);
                                        prox = prox.AddYears(frecuenciaMantenimiento);
                                        prox = prox.AddDays(-prox.Day + dia);
                                        prox = prox.AddHours(hora.Hour);
                                        prox = prox.AddMinutes(hora.Minute);
                                        prox = prox.AddSeconds(hora.Second);
                                        prox = prox.AddMilliseconds(hora.Millisecond);
                                        break;
                                    case 5://Prox
                                        prox = DateTime.Parse(fechaProximoTurno);
                                        break;
                                }
                                return prox;
                        }
                // Reached only for idTipoFechaTiempo values other than 1, 2 and 3, returning the
                // unmodified copy of fechaUltimo.
                return prox;
            }
        }
        /// <summary>
        /// Returns GlobalObject.Rojo when overdue and null otherwise; null also hides the marker
        /// through colorVisible.
        /// </summary>
        public Color? colorEstado
        {
            get
            {

                if (idTipoFechaTiempo == 1)
                {
                    DateTime rr = DateTime.Now;
                    // fechaProximo is never null for mode 1, so this compares against a real date
                    // each time it is read.
                    if (rr > fechaProximo)
                    {
                        return GlobalObject.Rojo;
                    }
                    else
                    {
                        return null;
                    }
                }
                else if (idTipoFechaTiempo == 2)
                {
                    // A null tiempoRestante makes this lifted comparison false, so the item is not
                    // flagged.
                    if (tiempoRestante < 0)
                    {
                        return GlobalObject.Rojo;
                    }
                    return null;
                }
                else if (idTipoFechaTiempo == 3)
                {
                    // The date is read first, and mode 3 does not clear tiempoRestante, so both
                    // tests use their stored values.
                    if (DateTime.Now > fechaProximo || tiempoRestante < 0)
                    {
                        return GlobalObject.Rojo;
                    }
                    return null;
                }
                    
                return null;
            }
        }

        public bool esNuevo { get; set; }
        /// <summary>
        /// With default Newtonsoft.Json settings, public get-only properties without this
        /// attribute, such as fechaProximo, colorEstado and tienePDF, are still written, and their
        /// getters run during serialization.
        /// </summary>
        [JsonIgnore]
        public bool colorVisible { get {
                return colorEstado != null;
            } }

        public bool tienePDF
        {
            get
            {
                // True when either a stored PDF name or a link is present; pdfBase64 is not
                // consulted.
                return !String.IsNullOrEmpty(PDF)||!String.IsNullOrEmpty(link);
            }
        }

        [JsonIgnore]
        public string horasRestantesAux
        {
            get
            {
                // Threshold for padding the seconds part, held in a variable because segundos is
                // nullable and is compared through a lifted comparison.
                int min = 10;
                if (tiempoRestante != null)
                {
                    // Same split as tiempoEstimadoAux; for example -65 gives 0 hours, 1 minute and
                    // 5 seconds and returns "-00:01:05".
                    decimal horas = Math.Floor(Math.Abs((decimal)tiempoRestante) / ((decimal)3600));
                    decimal minutos = Math.Floor((Math.Abs((decimal)tiempoRestante) - (horas * 3600)) / ((decimal)60));
                    decimal? segundos = Math.Abs((decimal)tiempoRestante) - horas * 3600 - minutos * 60;
                    string H = "";
                    string M = "";
                    string S = "";
                    if (horas < 10)
                    {
                        H = "0" + horas.ToString();
                    }
                    else
                    {
                        H = horas.ToString();
                    }
                    if (minutos < 10)
                    {
                        M = "0" + minutos.ToString();
                    }
                    else
                    {
                        M = minutos.ToString();
                    }
                    if (segundos < min)
                    {
                        S = "0" + segundos.ToString();
                    }
                    else
                    {
                        S = segundos.ToString();
                    }

                    if (H + ":" + M + ":" + S == "00:00:00")
                    {
                        return "00:00:00";
                    }
                    if (tiempoRestante < 0)
                    {
                        return "-" + H + ":" + M + ":" + S;
                    }
                    return H + ":" + M + ":" + S;
                }
                // An empty string instead of a time when no remaining-time count exists, including
                // after fechaProximo has cleared it.
                return "";
            }

        }

        public string nombreRuta { get; set; }
        public bool esDir { get; set; }
        public bool esRuta { get; set; }

        public itemMantenimiento(string nombre, int idTipo)
		{
			
			this.nombreMantenimiento = nombre;
			// The text is built from the name, so both fields start in step.
			this.textoMantenimiento = nombre + ": esto es una prueba";
			this.idTipo = idTipo;
            // The sign of tiempoRestante comes from idTipo's parity: an even idTipo such as 2
            // gives -10 (red in modes 2 and 3), an odd one gives 10.
            if (idTipo % 2 == 0)
            {
                this.tiempoRestante = -10;
            }
            else
            {
                this.tiempoRestante = 10;
            }
		}
	}


    public class HacerMantenimientoClass
    {
        public int idMaquina { get; set; }
        public int idMantenimiento { get; set; }
        public int tipoMantenimiento { get; set; }
        public DateTime? fechaProximo { get; set; }
        public bool esNuevo { get; set; }
        public bool asignarAMaquina { get; set; }

        /// <summary>
        /// Copies each argument into the property of the same name. With only this constructor
        /// present, Newtonsoft.Json matches constructor parameters to JSON properties by name when
        /// deserializing.
        /// </summary>
        public HacerMantenimientoClass(int idMaquina, int idMantenimiento, int tipoMantenimiento, DateTime? fechaProximo
            , bool esNuevo
            , bool asignarAMaquina)
        {
            this.idMaquina = idMaquina;
            this.idMantenimiento = idMantenimiento;
            this.tipoMantenimiento = tipoMantenimiento;
            this.fechaProximo = fechaProximo;
            this.esNuevo = esNuevo;
            this.asignarAMaquina = asignarAMaquina;
        }
    }
}
