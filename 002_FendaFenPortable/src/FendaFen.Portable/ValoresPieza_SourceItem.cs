/*
 * Holds one piece-value row as strings (order, name, minimum, maximum, nominal and actual value)
 * plus function and visibility flags, and joins the two bounds into one range text for display.
 */
using System;

using Telerik.XamarinForms.DataGrid;

namespace FendaFen.Portable
{
    [Serializable]
    public class ValoresPieza_SourceItem
    {
        public string Orden { get; set; }
        public string Nombre { get; set; }
        public string Min_max
        {
            get
            {
                // For example, minimo "2" and maximo "5" give "2-5"; a null bound concatenates as
                // empty text, so two null bounds give "-".
                return this.minimo + "-" + this.maximo;
            }
        }
        public string minimo { get; set; }
        public string maximo { get; set; }
        public string vnominal { get; set; }
        public string valor { get; set; }
        public bool esFuncion { get; set; }
        public bool esVisible { get; set; }


        public ValoresPieza_SourceItem()
        {
            
        }

        /// <summary>
        /// Arguments map by position: O, N, m, M, V and val fill order, name, minimum, maximum,
        /// nominal and value, then eF and eV set the two flags.
        /// </summary>
        public ValoresPieza_SourceItem(string O, string N, string m, string M, string V, string val, bool eF, bool eV)
        {
            Orden = O;
            Nombre = N;
            minimo = m;
            maximo = M;
            vnominal = V;
            valor = val;
            esFuncion = eF;
            esVisible = eV;
        }

      

    }
}
