/*
 * A display name paired with a date, built on BaseModel. The parameterless constructor leaves
 * nombre null and fecha at DateTime.MinValue, while the other constructor sets both.
 */
using System;
using FendaFen.Portable.ViewModels;

namespace FendaFen.Portable
{
    public class comboFechas : BaseModel
    {
        public string nombre { get; set; }
        public DateTime fecha { get; set; }
		
		public comboFechas()
        {

        }

        public comboFechas(string nombre, DateTime fecha)
        {
            this.nombre = nombre;
            this.fecha = fecha;
        }

    }
}
