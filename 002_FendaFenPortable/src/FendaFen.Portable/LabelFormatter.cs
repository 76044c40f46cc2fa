/*
 * Formats numeric labels for a Telerik chart: FormatTypedValue keeps a toggle between calls so
 * labels alternate between the value and an empty string, and nFormatter shortens numbers with a
 * thousands-based suffix.
 */
using System;
using System.Collections.Generic;
using Telerik.XamarinForms.Chart;

namespace FendaFen.Portable
{
    public class LabelFormatter : LabelFormatterBase<double>
    {
        /// <summary>
        /// False means the next label is shown; true means it will be blanked.
        /// </summary>
        bool anteriorValor;
        public override string FormatTypedValue(double value)
        {
            if (!anteriorValor)
            {
                anteriorValor = true;
                return value.ToString();
            }
            else
            {
                anteriorValor = false;
                return "";
            }
        }

        public string nFormatter(double num, int digits)
        {

            // Number text of three characters or fewer, such as 999, is returned unchanged.
            if (num.ToString().Length > 3)
            {
                var lookup = new List<formato>{
                    new formato { value = 1E+18, symbol = "E" },
                    new formato { value = 1E+15, symbol = "P" },
                    new formato { value = 1E+12, symbol = "T" },
                    new formato { value = 1E+9, symbol = "G" },
                    new formato { value = 1E+6, symbol = "M" },
                    new formato { value = 1E+3, symbol = "K" },
                    new formato { value = 1, symbol = "" }
                    };
                string rx = @"/\.0 +$| (\.[0 - 9]*[1 - 9])0 +$/";
                bool EncontrouUmItem = false;
                formato itemLookup = null;
                for (int i = 0; i < lookup.Count; i++)
                {
                    // The list runs largest first, so the first entry not above num wins; for
                    // example, 2500 with digits 1 matches K and gives 2.5K.
                    if (!EncontrouUmItem && num >= lookup[i].value)
                    {
                        itemLookup = lookup[i];
                        EncontrouUmItem = true;
                    }
                }

                // If no entry matched, as for -1234 or 0.125, the result stays 0.
                string item = "0";
                if (itemLookup != null)
                    item = (num / itemLookup.value).ToString("N" + digits.ToString()).Replace(rx, "$1") + itemLookup.symbol;
                return item;
            }

            return num.ToString();

        }


        public class formato
        {
            public double value { get; set; }
            public string symbol { get; set; }
            public string Name { get; set; }
            public int MegaLightYears { get; set; }
        }
    }
}
