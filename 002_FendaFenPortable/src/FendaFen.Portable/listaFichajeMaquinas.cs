/*
 * Tracks which machines an operator is clocked on to. `listaFichajeMaquinas` holds
 * `itemFichajeMaquinas` entries and answers lookups and counts over them. `numOperarioClass`
 * carries an operator number, with an optional device id.
 */
using FendaFen.Portable.Models.MaquinaModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FendaFen.Portable
{
    public class listaFichajeMaquinas
    {
        public List<itemFichajeMaquinas> data = new List<itemFichajeMaquinas>();

        /// <summary>
        /// Scans data in order and stops at the first entry whose idMaquina equals maqu.id,
        /// returning that entry's activo value. For example, if machine 5 appears twice, first
        /// inactive and then active, the result is false. The result is also false when no entry
        /// matches or data is empty.
        /// </summary>
        public bool activo(Models.MaquinaModel.MaquinaModel.MaquinaData maqu)
        {
            bool existe = false;
            bool activoAbierto = false;
            for (int i = 0;i< data.Count && !existe; i++)
            {
                if (data[i].idMaquina == maqu.id )
                {
                    existe = true;
                    activoAbierto = data[i].activo;
                }
            }
            return activoAbierto;
        }
        public int activoLength()
        {
            // Counts every entry whose activo is true, including duplicates of the same machine.
            return data.Where(f => f.activo == true).Count();
        }
        public int visibleLength()
        {
            return data.Where(f => f.visible == true).Count();
        }
    }

    [Serializable]
    public class itemFichajeMaquinas
    {
        public int id;
        public int idMaquina;
        public string nombre { get; set; }
        public string imagenMarca;
        public string imagenModelo { get; set; }
        public bool activo { get; set; }
        public bool activoOtro { get; set; }
        public string operario { get; set; }
        public string nota;
        public string turnoOcupadoPor { get; set; }

        public bool visible { get; set; }
        public bool puestoOffline { get; set; }
        public string horaServidor { get; set; }
        public bool distribuirTiempoPreparacion { get; set; }
        public bool distribuirTiempoOperacion { get; set; }
        public bool justificar_paradas_app { get; set; }
        /// <summary>
        /// A plain field that starts false, unlike the activo property, which holds the stored
        /// state.
        /// </summary>
        public bool activoTemp = false;
    }

    [Serializable]
    public class numOperarioClass
    {
        public int numoperario;

        public string idDispositivo { get; set; }

        /// <summary>
        /// Only numoperario is set here; idDispositivo stays null until it is assigned.
        /// </summary>
        public numOperarioClass(int numoperario)
        {
            this.numoperario = numoperario;
        }
    }
}
