/*
 * Handles a completed entry for one quality-control value. It parses the typed text into a double,
 * recomputes the formula values in dictValoresFuncion that are keyed by that value's orden, and
 * sets the value's pintarRojo and pintarNaranja flags from its tolerances. Formulas are strings of
 * tokens evaluated strictly left to right. A '#n' token reads the Medicion of the list entry whose
 * orden is n, or the newly parsed value when n is this entry's own orden, and plain digits are
 * constants. When parsing or evaluation throws, the catch path clears the measurement and reruns
 * the same formulas with this value taken as 0.0, while IsBusy stays raised until the finally
 * block.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Collections.Generic;
using FendaFen.Portable.Models.Calidad;
using FendaFen.Portable.Models;
using FendaFen.Portable.Services;
using Xamarin.Forms;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Plugin.Connectivity;
using System.Globalization;

namespace FendaFen.Portable.ViewModels.Calidad
{
    public partial class CalidadTiempoViewModel : BaseModel
    {
        /// <summary>
        /// Works on the ValorCalidad in listaAEditar matched by modelo.idValor and writes its
        /// results back into objects held by that collection and by dictValoresFuncion; nothing is
        /// returned. modelo.value is the raw typed text, which may use either a comma or a dot as
        /// decimal mark.
        /// </summary>
        private void valueCompletedCheck(modeloEnvioDatosValores modelo, ObservableCollection<ValorCalidad> listaAEditar)
        {
            // IsBusy stays true until the finally block, which resets it however the method exits,
            // including when an exception escapes.
            IsBusy = true;
            try
            {
            // modelo.idValor must match an entry; otherwise Find returns null and the next line
            // throws outside the inner try, so only the finally block runs before the exception
            // leaves the method.
            ValorCalidad calidad = listaAEditar.ToList().Find(x => x.idOFs_Operaciones_Valor == modelo.idValor);
            // The operator id is stamped on the entry before any parsing, so it is kept even when
            // the entered text later fails to parse.
            calidad.idOperario = GlobalObject.UserData.Id;
            // Any exception from parsing the input or evaluating a formula below jumps to the
            // catch block, which blanks this measurement and recomputes the dependent formulas
            // with it as zero.
            try
            {
                var valueMedicion = 0.0;
                var toleranciaMinPintado = 0.0;
                var toleranciaMaxPintado = 0.0;

                // In decimals-only mode the user types just the digits after the decimal point,
                // and the integer part is borrowed from the lower tolerance.
                if (calidad.inputarSoloDecimales)
                {
                    // Math.Floor keeps the whole-number part of toleranciaMin, e.g. 12.4 gives 12.
                    var medicionDecimales = Convert.ToInt32(Math.Floor(calidad.toleranciaMin));
                    // Commas become dots and then every dot is removed, so '3,5', '3.5' and '35'
                    // all become the digit string '35'.
                    var medicionDecimalesArreglada = modelo.value.Replace(',', '.').Replace(".", "");
                    // Joins the two parts with a dot and parses with the invariant culture, so 12
                    // and '35' give 12.35 whatever the device culture is.
                    valueMedicion = double.Parse(medicionDecimales + "." + medicionDecimalesArreglada, CultureInfo.InvariantCulture);
                    // The flag is cleared after one use, so a later completion of the same entry
                    // is parsed as a full number unless something sets the flag again.
                    calidad.inputarSoloDecimales = false;
                }
                else
                {
                    // Turning commas into dots before an invariant-culture parse accepts both
                    // '12,5' and '12.5' as 12.5; text such as '' or 'abc' throws FormatException
                    // and control goes to the catch block.
                    valueMedicion = double.Parse(modelo.value.Replace(',', '.'), CultureInfo.InvariantCulture);
                }               

                // dictValoresFuncion maps an orden to the formula entries to refresh when the
                // value with that orden changes; with no such key nothing is recomputed.
                if (this.dictValoresFuncion.ContainsKey(calidad.orden))
                {
                    // Each item carries a funcion string that is evaluated here and a Medicion
                    // that receives the result.
                    foreach (var item in this.dictValoresFuncion[calidad.orden])
                    {
                        // This is break, not continue: the loop stops at the first entry whose
                        // frecuencia differs from this value's, so entries after it in the list
                        // are not recomputed even if their frecuencia matches.
                        if (item.frecuencia != calidad.frecuencia)
                        {
                            break;
                        }

                        // Running result of the formula; tokens are applied strictly left to right
                        // with no operator precedence.
                        double medicionDeCadaFuncion = 0;
                        List<string> listaValores = new List<string>();
                        // Each match is a run of characters from the class followed by a run of
                        // digits. Inside the class, '#-\/' is a range from '#' to '/', so
                        // characters such as '.', ',' and parentheses also count as prefix
                        // characters.
                        string pattern = @"([+#-\/\*]*)(\d*)"; //FUNCIONA
                        // The first character of funcion is skipped before matching. For a funcion
                        // of '=#3+#5*2' the matched tokens are '#3', '+#5' and '*2'.
                        MatchCollection collection = Regex.Matches(item.funcion.Substring(1), pattern);
                        string[] results = new string[collection.Count];
                        var counter2 = 0;

                        // The pattern can also match an empty string between tokens, so empty
                        // matches are dropped and only real tokens reach listaValores.
                        foreach (Match match in collection)
                        {
                            if (!string.IsNullOrEmpty(match.Value))
                            {
                                listaValores.Add(match.Value);
                                counter2++;
                            }
                        }

                        // With the example tokens '#3', '+#5', '*2', a Medicion of 4 for orden 3
                        // and 6 for orden 5, the result goes 4, then 10, then 20, i.e. (4 + 6) *
                        // 2.
                        for (int j = 0; j < listaValores.Count; j++)
                        {
                            // The first token sets the starting value instead of applying an
                            // operator.
                            if (j == 0)
                            {
                                var numero1 = listaValores[j];
                                System.Console.WriteLine("[valueFocusOutCheck]: PRIMER VALOR");
                                System.Console.WriteLine("[valueFocusOutCheck]: numero1 => " + numero1);
                                // A '#n' token refers to another quality value by its orden;
                                // Substring(1) strips the '#' and int.Parse reads n.
                                if (numero1[0] == '#')
                                {
                                    var cota1 = numero1.ToString().Substring(1);
                                    var cota1ABuscar = int.Parse(cota1.ToString());
                                    System.Console.WriteLine("[valueFocusOutCheck]: cota1ABuscar => " + cota1ABuscar.ToString());
                                    // The entry's own Medicion is not updated until after the
                                    // formulas, so a self-reference must use the newly parsed
                                    // valueMedicion. Formatting it and swapping ',' for '.' lets
                                    // the invariant parse read it back under a comma-decimal
                                    // culture.
                                    if (cota1ABuscar == calidad.orden)
                                    {
                                        if (!string.IsNullOrEmpty(valueMedicion.ToString()))
                                        {
                                            medicionDeCadaFuncion = double.Parse(valueMedicion.ToString().Replace(',', '.'), CultureInfo.InvariantCulture);
                                        }
                                        else
                                        {
                                            medicionDeCadaFuncion = 0;
                                        }
                                    }
                                    else
                                    {
                                        // Other references read the stored Medicion text of the
                                        // entry with that orden, and a blank Medicion counts as 0.
                                        // If no entry has that orden, calidadBuscada is null and
                                        // the next line throws into the catch block.
                                        var calidadBuscada = listaAEditar.ToList().Find(p => p.orden == cota1ABuscar);
                                        if (!string.IsNullOrEmpty(calidadBuscada.Medicion))
                                        {
                                            medicionDeCadaFuncion = double.Parse(calidadBuscada.Medicion.Replace(',', '.'), CultureInfo.InvariantCulture);
                                        }
                                        else
                                        {
                                            medicionDeCadaFuncion = 0;
                                        }
                                    }
                                }
                                else
                                {
                                    // A constant first token is parsed with the current culture. A
                                    // leading non-digit character is dropped, so '-4' starts the
                                    // result at 4, not -4.
                                    medicionDeCadaFuncion = double.Parse(char.IsDigit(numero1[0]) ? numero1 : numero1.Substring(1));
                                }
                            }
                            else//Si no es el primero entonces hay que comprobar que valor lleva porque cada uno es diferente
                            {
                                var firstPartNumber = listaValores[j];
                                // Later tokens start with their operator character, and the rest,
                                // cota1, is either '#n' or a digit string. A token with nothing
                                // after the operator makes cota1[0] throw into the catch block.
                                var operador = firstPartNumber[0];
                                var cota1 = firstPartNumber.ToString().Substring(1);
                                var cota1ABuscar = 0;
                                // -1 marks a constant operand; a reference operand carries its
                                // orden after the '#'.
                                if (cota1[0] == '#')
                                {
                                    cota1ABuscar = int.Parse(cota1.ToString().Substring(1));
                                }
                                else
                                {
                                    cota1ABuscar = -1;
                                }
                                // Same self-reference rule as for the first token: the pending new
                                // value is used rather than the stored Medicion.
                                if (cota1ABuscar != -1 && cota1ABuscar == calidad.orden)
                                {
                                    if (operador == '-')
                                    {
                                        if (!string.IsNullOrEmpty(valueMedicion.ToString()))
                                        {
                                            medicionDeCadaFuncion -= double.Parse(valueMedicion.ToString().Replace(',', '.'), CultureInfo.InvariantCulture);
                                        }
                                        else
                                        {
                                            medicionDeCadaFuncion -= double.Parse("0.0", CultureInfo.InvariantCulture);
                                        }
                                    }
                                    else if (operador == '+')
                                    {
                                        if (!string.IsNullOrEmpty(valueMedicion.ToString()))
                                        {
                                            medicionDeCadaFuncion += double.Parse(valueMedicion.ToString().Replace(',', '.'), CultureInfo.InvariantCulture);
                                        }
                                        else
                                        {
                                            medicionDeCadaFuncion += double.Parse("0.0", CultureInfo.InvariantCulture);
                                        }
                                    }
                                    else if (operador == '*')
                                    {
                                        if (!string.IsNullOrEmpty(valueMedicion.ToString()))
                                        {
                                            medicionDeCadaFuncion *= double.Parse(valueMedicion.ToString().Replace(',', '.'), CultureInfo.InvariantCulture);
                                        }
                                        else
                                        {
                                            medicionDeCadaFuncion *= double.Parse("0.0", CultureInfo.InvariantCulture);
                                        }
                                    }
                                    else if (operador == '/')
                                    {
                                        // Division uses double arithmetic, so a zero divisor gives
                                        // infinity or NaN rather than an exception, and that
                                        // result is stored as text.
                                        if (!string.IsNullOrEmpty(valueMedicion.ToString()))
                                        {
                                            medicionDeCadaFuncion /= double.Parse(valueMedicion.ToString().Replace(',', '.'), CultureInfo.InvariantCulture);
                                        }
                                        else
                                        {
                                            medicionDeCadaFuncion /= double.Parse("0.0", CultureInfo.InvariantCulture);
                                        }
                                    }
                                }
                                else if (cota1ABuscar != -1)
                                {
                                    // Reference to another entry: its stored Medicion is used, and
                                    // a blank one is treated as 0.0. An orden not present in the
                                    // list leaves calidadBuscada null, and the access below
                                    // throws.
                                    var calidadBuscada = listaAEditar.ToList().Find(p => p.orden == cota1ABuscar);

                                    if (operador == '-')
                                    {
                                        if (!string.IsNullOrEmpty(calidadBuscada.Medicion))
                                        {
                                            medicionDeCadaFuncion -= double.Parse(calidadBuscada.Medicion.Replace(',', '.'), CultureInfo.InvariantCulture);
                                        }
                                        else
                                        {
                                            medicionDeCadaFuncion -= double.Parse("0.0", CultureInfo.InvariantCulture);
                                        }
                                    }
                                    else if (operador == '+')
                                    {
                                        if (!string.IsNullOrEmpty(calidadBuscada.Medicion))
                                        {
                                            medicionDeCadaFuncion += double.Parse(calidadBuscada.Medicion.Replace(',', '.'), CultureInfo.InvariantCulture);
                                        }
                                        else
                                        {
                                            medicionDeCadaFuncion += double.Parse("0.0", CultureInfo.InvariantCulture);
                                        }
                                    }
                                    else if (operador == '*')
                                    {
                                        if (!string.IsNullOrEmpty(calidadBuscada.Medicion))
                                        {
                                            medicionDeCadaFuncion *= double.Parse(calidadBuscada.Medicion.Replace(',', '.'), CultureInfo.InvariantCulture);
                                        }
                                        else
                                        {
                                            medicionDeCadaFuncion *= double.Parse("0.0", CultureInfo.InvariantCulture);
                                        }
                                    }
                                    else if (operador == '/')
                                    {
                                        // Dividing by a blank, and therefore 0.0, measurement
                                        // yields infinity or NaN here as well.
                                        if (!string.IsNullOrEmpty(calidadBuscada.Medicion))
                                        {
                                            medicionDeCadaFuncion /= double.Parse(calidadBuscada.Medicion.Replace(',', '.'), CultureInfo.InvariantCulture);
                                        }
                                        else
                                        {
                                            medicionDeCadaFuncion /= double.Parse("0.0", CultureInfo.InvariantCulture);
                                        }
                                    }
                                }
                                else
                                {
                                    //Si es menos solo lo resta sin más
                                    if (operador == '-')
                                    {
                                        // Constant operands are parsed with the current culture,
                                        // unlike references. A token whose first character is none
                                        // of '-', '+', '*' or '/' (for example '.5') matches no
                                        // branch and leaves the result unchanged.
                                        medicionDeCadaFuncion -= double.Parse(cota1);
                                    }
                                    else if (operador == '+')
                                    {
                                        medicionDeCadaFuncion += double.Parse(cota1);
                                    }
                                    else if (operador == '*')
                                    {
                                        medicionDeCadaFuncion *= double.Parse(cota1);
                                    }
                                    else if (operador == '/')
                                    {
                                        medicionDeCadaFuncion /= double.Parse(cota1);
                                    }
                                }
                            }
                        }
                        // The result is stored as text with any comma turned into a dot, so
                        // readers that swap ',' for '.' and parse invariantly read it back
                        // correctly.
                        item.Medicion = medicionDeCadaFuncion.ToString().Replace(',', '.');
                    }
                }
                // The tolerances are formatted and re-parsed the same way as the measurement,
                // giving the bounds used for the colour check.
                var tolMin = calidad.toleranciaMin;
                toleranciaMinPintado = double.Parse(tolMin.ToString().Replace(',', '.'), CultureInfo.InvariantCulture);
                var tolMax = calidad.toleranciaMax;
                toleranciaMaxPintado = double.Parse(tolMax.ToString().Replace(',', '.'), CultureInfo.InvariantCulture);

                // Boolean and text values are never coloured: both flags are cleared and only the
                // formatted value is stored.
                if (valueMedicion == null || calidad.tipoValorBooleano || calidad.tipoValorTexto)
                {
                    calidad.pintarRojo = false;
                    calidad.pintarNaranja = false;
                    calidad.Medicion = valueMedicion.ToString();
                }
                else if (valueMedicion >= toleranciaMinPintado && valueMedicion <= toleranciaMaxPintado)
                {
                    // Bounds are inclusive: with toleranciaMin 10 and toleranciaMax 12, a reading
                    // of 12 is in range and clears both flags.
                    calidad.pintarRojo = false;
                    calidad.pintarNaranja = false;
                    calidad.Medicion = valueMedicion.ToString();
                }
                else
                {
                    // Out of range, e.g. 12.01 with the bounds above: a critical value is flagged
                    // red and any other orange, and this pair of assignments never sets both
                    // flags.
                    if (!calidad.critico)
                    {
                        calidad.pintarRojo = false;
                        calidad.pintarNaranja = true;
                        calidad.Medicion = valueMedicion.ToString();
                    }
                    else
                    {
                        calidad.pintarRojo = true;
                        calidad.pintarNaranja = false;
                        calidad.Medicion = valueMedicion.ToString();
                    }
                }

                // Medicion ends up as valueMedicion formatted in the current culture, so it may
                // hold a comma; the formula code that reads it replaces commas before parsing.
                calidad.Medicion = valueMedicion.ToString();
            }
            catch (Exception)
            {
                // A failed parse leaves the entry with an empty Medicion, which the formula
                // lookups treat as 0.
                calidad.Medicion = "";

                // The same formula walk as in the main path runs again, with this entry's own
                // value fixed at 0.0, so the dependent formulas are refreshed without the rejected
                // input. It also stops at the first entry with a different frecuencia.
                if (this.dictValoresFuncion.ContainsKey(calidad.orden))
                {
                    foreach (var item in this.dictValoresFuncion[calidad.orden])
                    {
                        if (item.frecuencia != calidad.frecuencia)
                        {
                            break;
                        }

                        double medicionDeCadaFuncion = 0;
                        List<string> listaValores = new List<string>();
                        string pattern = @"([+#-\/\*]*)(\d*)"; //FUNCIONA
                        MatchCollection collection = Regex.Matches(item.funcion.Substring(1), pattern);
                        string[] results = new string[collection.Count];
                        var counter2 = 0;

                        foreach (Match match in collection)
                        {
                            if (!string.IsNullOrEmpty(match.Value))
                            {
                                listaValores.Add(match.Value);
                                counter2++;
                            }
                        }

                        for (int j = 0; j < listaValores.Count; j++)
                        {
                            if (j == 0)
                            {
                                var numero1 = listaValores[j];
                                System.Console.WriteLine("[valueFocusOutCheck]: PRIMER VALOR");
                                System.Console.WriteLine("[valueFocusOutCheck]: numero1 => " + numero1);
                                if (numero1[0] == '#')
                                {
                                    var cota1 = numero1.ToString().Substring(1);
                                    var cota1ABuscar = int.Parse(cota1.ToString());
                                    System.Console.WriteLine("[valueFocusOutCheck]: cota1ABuscar => " + cota1ABuscar.ToString());
                                    // Self-references read 0.0 here, matching the Medicion that
                                    // was just cleared.
                                    if (cota1ABuscar == calidad.orden)
                                    {
                                        if (!string.IsNullOrEmpty("0.0"))
                                        {
                                            medicionDeCadaFuncion = double.Parse("0.0".Replace(',', '.'), CultureInfo.InvariantCulture);
                                        }
                                        else
                                        {
                                            medicionDeCadaFuncion = 0;
                                        }
                                    }
                                    else
                                    {
                                        // Other entries are still read from their stored Medicion,
                                        // exactly as in the main path.
                                        var calidadBuscada = listaAEditar.ToList().Find(p => p.orden == cota1ABuscar);
                                        if (!string.IsNullOrEmpty(calidadBuscada.Medicion))
                                        {
                                            medicionDeCadaFuncion = double.Parse(calidadBuscada.Medicion.Replace(',', '.'), CultureInfo.InvariantCulture);
                                        }
                                        else
                                        {
                                            medicionDeCadaFuncion = 0;
                                        }
                                    }
                                }
                                else
                                {
                                    medicionDeCadaFuncion = double.Parse(char.IsDigit(numero1[0]) ? numero1 : numero1.Substring(1));
                                }
                                System.Console.WriteLine("[valueFocusOutCheck]: Primer valor => " + medicionDeCadaFuncion.ToString());
                            }
                            else//Si no es el primero entonces hay que comprobar que valor lleva porque cada uno es diferente
                            {
                                // Tokens after the first are split into operator and operand
                                // exactly as in the main path.
                                var firstPartNumber = listaValores[j];
                                var operador = firstPartNumber[0];
                                var cota1 = firstPartNumber.ToString().Substring(1);
                                System.Console.WriteLine("[valueFocusOutCheck]: " + j.ToString() + " cota => " + cota1);
                                var cota1ABuscar = 0;
                                if (cota1[0] == '#')
                                {
                                    cota1ABuscar = int.Parse(cota1.ToString().Substring(1));
                                }
                                else
                                {
                                    cota1ABuscar = -1;
                                }
                                System.Console.WriteLine("[valueFocusOutCheck]: " + j.ToString() + " cota1ABuscar => " + cota1ABuscar.ToString());
                                System.Console.WriteLine("[valueFocusOutCheck]: " + j.ToString() + " calidad.orden => " + calidad.orden.ToString());
                                // Constant tokens and references to other entries behave as in the
                                // main path; only this entry's own value is replaced by 0.0.
                                if (cota1ABuscar != -1 && cota1ABuscar == calidad.orden)
                                {
                                    if (operador == '-')
                                    {
                                        if (!string.IsNullOrEmpty("0.0"))
                                        {
                                            medicionDeCadaFuncion -= double.Parse("0.0".Replace(',', '.'), CultureInfo.InvariantCulture);
                                        }
                                        else
                                        {
                                            medicionDeCadaFuncion -= double.Parse("0.0", CultureInfo.InvariantCulture);
                                        }
                                    }
                                    else if (operador == '+')
                                    {
                                        if (!string.IsNullOrEmpty("0.0"))
                                        {
                                            medicionDeCadaFuncion += double.Parse("0.0".Replace(',', '.'), CultureInfo.InvariantCulture);
                                        }
                                        else
                                        {
                                            medicionDeCadaFuncion += double.Parse("0.0", CultureInfo.InvariantCulture);
                                        }
                                    }
                                    else if (operador == '*')
                                    {
                                        if (!string.IsNullOrEmpty("0.0"))
                                        {
                                            medicionDeCadaFuncion *= double.Parse("0.0".Replace(',', '.'), CultureInfo.InvariantCulture);
                                        }
                                        else
                                        {
                                            medicionDeCadaFuncion *= double.Parse("0.0", CultureInfo.InvariantCulture);
                                        }
                                    }
                                    else if (operador == '/')
                                    {
                                        // Dividing by this entry's zero gives infinity or NaN
                                        // rather than an exception.
                                        if (!string.IsNullOrEmpty("0.0"))
                                        {
                                            medicionDeCadaFuncion /= double.Parse("0.0".Replace(',', '.'), CultureInfo.InvariantCulture);
                                        }
                                        else
                                        {
                                            medicionDeCadaFuncion /= double.Parse("0.0", CultureInfo.InvariantCulture);
                                        }
                                    }
                                    System.Console.WriteLine("[valueFocusOutCheck]: " + j.ToString() + " MEDICION => " + medicionDeCadaFuncion.ToString());
                                }
                                else if (cota1ABuscar != -1)
                                {
                                    // An orden missing from the list throws here too, and an
                                    // exception raised inside the catch block leaves the method.
                                    var calidadBuscada = listaAEditar.ToList().Find(p => p.orden == cota1ABuscar);

                                    if (operador == '-')
                                    {
                                        if (!string.IsNullOrEmpty(calidadBuscada.Medicion))
                                        {
                                            medicionDeCadaFuncion -= double.Parse(calidadBuscada.Medicion.Replace(',', '.'), CultureInfo.InvariantCulture);
                                        }
                                        else
                                        {
                                            medicionDeCadaFuncion -= double.Parse("0.0", CultureInfo.InvariantCulture);
                                        }
                                    }
                                    else if (operador == '+')
                                    {
                                        if (!string.IsNullOrEmpty(calidadBuscada.Medicion))
                                        {
                                            medicionDeCadaFuncion += double.Parse(calidadBuscada.Medicion.Replace(',', '.'), CultureInfo.InvariantCulture);
                                        }
                                        else
                                        {
                                            medicionDeCadaFuncion += double.Parse("0.0", CultureInfo.InvariantCulture);
                                        }
                                    }
                                    else if (operador == '*')
                                    {
                                        if (!string.IsNullOrEmpty(calidadBuscada.Medicion))
                                        {
                                            medicionDeCadaFuncion *= double.Parse(calidadBuscada.Medicion.Replace(',', '.'), CultureInfo.InvariantCulture);
                                        }
                                        else
                                        {
                                            medicionDeCadaFuncion *= double.Parse("0.0", CultureInfo.InvariantCulture);
                                        }
                                    }
                                    else if (operador == '/')
                                    {
                                        if (!string.IsNullOrEmpty(calidadBuscada.Medicion))
                                        {
                                            medicionDeCadaFuncion /= double.Parse(calidadBuscada.Medicion.Replace(',', '.'), CultureInfo.InvariantCulture);
                                        }
                                        else
                                        {
                                            medicionDeCadaFuncion /= double.Parse("0.0", CultureInfo.InvariantCulture);
                                        }
                                    }
                                }
                                else
                                {
                                    //Si es menos solo lo resta sin más
                                    if (operador == '-')
                                    {
                                        medicionDeCadaFuncion -= double.Parse(cota1);
                                    }
                                    else if (operador == '+')
                                    {
                                        medicionDeCadaFuncion += double.Parse(cota1);
                                    }
                                    else if (operador == '*')
                                    {
                                        medicionDeCadaFuncion *= double.Parse(cota1);
                                    }
                                    else if (operador == '/')
                                    {
                                        medicionDeCadaFuncion /= double.Parse(cota1);
                                    }
                                }
                            }
                        }
                        // Stored with dots, as in the main path.
                        item.Medicion = medicionDeCadaFuncion.ToString().Replace(',', '.');
                    }
                }
            }
            }
            finally
            {
                // Runs after either path, and also when the catch block itself throws, so the busy
                // indicator is cleared whenever the method exits.
                IsBusy = false;
            }
        }          
    }
}
