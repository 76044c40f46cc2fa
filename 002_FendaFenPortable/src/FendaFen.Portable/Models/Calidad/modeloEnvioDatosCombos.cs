/*
 * Three constructor-filled carriers, each pairing a valorEnLista string and an idLista with a
 * chosen value: a utillaje selection id, a button id, or a free string value.
 */
using Xamarin.Forms;

namespace FendaFen.Portable.Models.Calidad
{
    public class modeloEnvioDatosCombosUtillaje
    {
        public string valorEnLista { get; set; }
        public int idSeleccionadoUtillaje { get; set; }
        public int idLista { get; set; }

        public modeloEnvioDatosCombosUtillaje(string vl, int id, int idL)
        {
            valorEnLista = vl;
            idSeleccionadoUtillaje = id;
            idLista = idL;
        }
    }

    public class modeloEnvioDatosBotonesSiNo
    {
        public string valorEnLista { get; set; }
        public int idBoton { get; set; }
        public int idLista { get; set; }

        public modeloEnvioDatosBotonesSiNo(string vl, int idB, int idL)
        {
            valorEnLista = vl;
            idBoton = idB;
            idLista = idL;
        }
    }

    public class modeloEnvioDatosValores
    {
        public string valorEnLista { get; set; }
        public int idLista { get; set; }
        public string value { get; set; }
        public int idValor { get; set; }

        /// <summary>
        /// idValor defaults to -1 when the caller omits it.
        /// </summary>
        public modeloEnvioDatosValores(string vl, int idL, string v, int idValor = -1)
        {
            valorEnLista = vl;
            idLista = idL;
            value = v;
            this.idValor = idValor;
        }

        /// <summary>
        /// The parameterless form leaves idValor at 0, not the -1 of the other constructor, and
        /// both strings null.
        /// </summary>
        public modeloEnvioDatosValores()
        {
        }
    }
}
