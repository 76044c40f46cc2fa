/*
 * Records an operator's entered value for one quality item. It parses the value, recomputes the
 * formula-driven items that depend on it, and flags the item against its tolerance range. The
 * method finds the item by modelo.idValor, turns modelo.value into a double, then walks
 * dictValoresFuncion[calidad.orden] and re-evaluates each dependent item's funcion from the other
 * items' Medicion strings. Measurements are kept as strings that may carry a comma decimal
 * separator, so every read replaces ',' with '.' and parses with the invariant culture. If parsing
 * or evaluation throws, the catch clears the item's Medicion and repeats the same evaluation with
 * 0.0 in place of the entered value.
 */
using FendaFen.Portable.Models;
using FendaFen.Portable.Models.Calidad;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace FendaFen.Portable.ViewModels.Calidad
{
    public partial class CalidadViewModel : BaseModel
    {
        /// <summary>
        /// modelo carries idValor, which selects the item, and value, the raw typed text.
        /// listaAEditar must hold that item and every item that a dependent formula references by
        /// orden. The results are side effects on those items: Medicion, idOperario and the
        /// pintarRojo/pintarNaranja flags.
        /// </summary>
        private void valueCompletedCheck(modeloEnvioDatosValores modelo, ObservableCollection<ValorCalidad> listaAEditar)
        {
            // IsBusy is set before any work and reset in the finally block, so it returns to false
            // even when an exception leaves the method.
            IsBusy = true;
            try
            {
            // Find returns null when no item has this idOFs_Operaciones_Valor. The next statement
            // then throws outside the inner try, so the catch recovery does not run and the
            // exception leaves the method.
            ValorCalidad calidad = listaAEditar.ToList().Find(x => x.idOFs_Operaciones_Valor == modelo.idValor);
            // The operator is recorded before parsing, so it stays on the item even if the value
            // later fails to parse.
            calidad.idOperario = GlobalObject.UserData.Id;
            try
            {
                // dec ends up holding the entered number, which is later compared with the
                // tolerances and stored as the item's Medicion.
                double? dec = 0.0;
                // When inputarSoloDecimales is set, the typed digits are treated as the fractional
                // part only, and the integer part comes from the minimum tolerance.
                if (calidad.inputarSoloDecimales)
                {
                    // Math.Floor rounds toward negative infinity, so a toleranciaMin of 12.3 gives
                    // 12 and one of -2.3 gives -3.
                    int entero = Convert.ToInt32(Math.Floor(calidad.toleranciaMin));
                    // Commas are turned into points and then every point is removed, leaving just
                    // the digits, so '4,5' and '4.5' both become '45'.
                    var value = modelo.value.Replace(',', '.').Replace(".", "");
                    // With toleranciaMin 12.3 and typed '45', this builds '12.45' and parses it
                    // with the invariant culture to 12.45. Any non-digit left in the text makes
                    // the parse throw and sends control to the catch.
                    dec = double.Parse(entero + "." + value, CultureInfo.InvariantCulture);
                    // The flag is cleared after one use, so the next value entered for this item
                    // is parsed as a full number.
                    calidad.inputarSoloDecimales = false;
                }
                else
                {
                    // Either ',' or '.' is accepted as the decimal separator. Text with both, such
                    // as '1,234.5', becomes '1.234.5', fails to parse and sends control to the
                    // catch.
                    dec = double.Parse(modelo.value.Replace(',', '.'), CultureInfo.InvariantCulture);
                }

                // dictValoresFuncion maps an orden to the items whose funcion is recomputed when
                // the item with that orden is completed. With no entry, only the tolerance check
                // below runs.
                if (dictValoresFuncion.ContainsKey(calidad.orden))
                {
                    // Each dependent item is evaluated on its own, starting from 0.0, and its
                    // result is written to its Medicion before the next one is evaluated. A later
                    // formula that references an earlier dependent item therefore sees the new
                    // value.
                    foreach (var itemMismaFuncion in dictValoresFuncion[calidad.orden])
                    {
                        // The loop stops at the first dependent item whose frecuencia differs from
                        // the edited item's. Every item after it in the list is skipped too, even
                        // ones with the same frecuencia, so the order of these lists matters.
                        if (itemMismaFuncion.frecuencia != calidad.frecuencia)
                        {
                            break;
                        }

                        // medicion accumulates the formula result. It is written back as the
                        // dependent item's Medicion, with commas replaced by points, once all
                        // tokens are applied.
                        double? medicion = 0.0;
                        // The first character of funcion is dropped and the rest is split into
                        // tokens.
                        var funcionSplit = itemMismaFuncion.funcion.Substring(1);

                        List<string> operaciones = new List<string>();
                        // Each match is a run of characters from the class followed by any digits.
                        // The '#' to '/' range means that class covers '#' through '/' plus '*'.
                        // For '#3+#5*2' the tokens are '#3', '+#5' and '*2'.
                        string valuePOST = @"([+#-\/\*]*)(\d*)";
                        // Regex.Matches scans left to right without overlap, so token order
                        // matches the order in the formula text.
                        MatchCollection matchesPost = Regex.Matches(funcionSplit, valuePOST);
                        foreach (Match item in matchesPost)
                        {
                            // Zero-length matches, such as the one at the end of the input, are
                            // dropped so every token has at least one character to index.
                            if (!string.IsNullOrEmpty(item.Value))
                            {
                                operaciones.Add(item.Value);
                            }
                        }

                        // Tokens are applied strictly left to right with no operator precedence.
                        // If #3 measures 2 and #5 measures 4, '#3+#5*2' gives (2+4)*2 = 12, not
                        // 10.
                        for (int i = 0; i < operaciones.Count; i++)
                        {
                            // The first token sets the starting value instead of combining with
                            // one.
                            if (i == 0)
                            {
                                // The console lines in this method only trace progress and do not
                                // affect any result.
                                var numero1 = operaciones[i];
                                Console.WriteLine("[valueFocusOutCheck]: PRIMER VALOR");
                                Console.WriteLine("[valueFocusOutCheck]: numero1 => " + numero1);

                                // A leading '#' means the token refers to another item by its
                                // orden.
                                if (numero1[0] == '#')
                                {
                                    var cotaA = numero1.ToString().Substring(1);
                                    int cota1ABuscar = int.Parse(cotaA.ToString());
                                    Console.WriteLine("[valueFocusOutCheck]: cota1ABuscar => " + cota1ABuscar);
                                    // A reference to the item being edited reads dec, because this
                                    // item's Medicion is only updated after the dependent formulas
                                    // have been recomputed.
                                    if (cota1ABuscar == calidad.orden)
                                    {
                                        //buscar la cota y si sale null => 0.0
                                        if (!string.IsNullOrEmpty(dec.ToString()))
                                        {
                                            // dec is assigned from double.Parse in both branches
                                            // above, so it is never null here. Its current-culture
                                            // text is turned back into point form before parsing.
                                            medicion = double.Parse(dec.ToString().Replace(',', '.'), CultureInfo.InvariantCulture);
                                        }
                                        else
                                        {
                                            medicion = 0.0;
                                        }
                                    }
                                    else
                                    {
                                        // When no item has the referenced orden, Find returns null
                                        // and the Medicion access throws. In this block that sends
                                        // control to the catch.
                                        var calidadAux = listaAEditar.ToList().Find(p => p.orden == cota1ABuscar);

                                        // An item with no measurement yet counts as 0.0.
                                        if (!string.IsNullOrEmpty(calidadAux.Medicion))
                                        {
                                            // A stored Medicion that is not a number makes this
                                            // parse throw and triggers the catch recovery.
                                            medicion = double.Parse(calidadAux.Medicion.Replace(',', '.'), CultureInfo.InvariantCulture);
                                        }
                                        else
                                        {
                                            medicion = 0.0;
                                        }
                                    }
                                }
                                else
                                {
                                    //NUMEROS
                                    medicion = double.Parse(char.IsDigit(numero1[0]) ? numero1 : numero1.Substring(1));
                                }
                            }
                            else
                            {
                                // Every later token is an operator character followed by either
                                // '#' plus an orden or a plain number.
                                var operacion = operaciones[i];
                                var signo = operacion[0];
                                // cota is the token without its operator, so '*2' gives '2' and
                                // '+#5' gives '#5'.
                                var cota = operacion.ToString().Substring(1);

                                int cota1ABuscar = 0;
                                // A token made of a single character has an empty cota, and
                                // indexing it throws, which in this block goes to the catch.
                                if (cota[0] == '#')
                                {
                                    cota1ABuscar = int.Parse(cota.ToString().Substring(1));
                                }
                                else
                                {
                                    // -1 marks the operand as a literal number rather than an item
                                    // reference.
                                    cota1ABuscar = -1;
                                }

                                // The edited item's own orden again contributes dec rather than
                                // its stored Medicion.
                                if (cota1ABuscar != -1 && cota1ABuscar == calidad.orden)
                                {
                                    //buscar la cota y si sale null => 0.0
                                    if (signo == '-')
                                    {
                                        if (!string.IsNullOrEmpty(dec.ToString()))
                                        {
                                            medicion -= double.Parse(dec.ToString().Replace(',', '.'), CultureInfo.InvariantCulture);
                                        }
                                        else
                                        {
                                            medicion -= double.Parse("0.0", CultureInfo.InvariantCulture);
                                        }
                                    }
                                    else if (signo == '+')
                                    {
                                        if (!string.IsNullOrEmpty(dec.ToString()))
                                        {
                                            medicion += double.Parse(dec.ToString().Replace(',', '.'), CultureInfo.InvariantCulture);
                                        }
                                        else
                                        {
                                            medicion += double.Parse("0.0", CultureInfo.InvariantCulture);
                                        }
                                    }
                                    else if (signo == '*')
                                    {
                                        if (!string.IsNullOrEmpty(dec.ToString()))
                                        {
                                            medicion *= double.Parse(dec.ToString().Replace(',', '.'), CultureInfo.InvariantCulture);
                                        }
                                        else
                                        {
                                            medicion *= double.Parse("0.0", CultureInfo.InvariantCulture);
                                        }
                                    }
                                    else if (signo == '/')
                                    {
                                        if (!string.IsNullOrEmpty(dec.ToString()))
                                        {
                                            medicion /= double.Parse(dec.ToString().Replace(',', '.'), CultureInfo.InvariantCulture);
                                        }
                                        else
                                        {
                                            medicion /= double.Parse("0.0", CultureInfo.InvariantCulture);
                                        }
                                    }
                                }
                                else if (cota1ABuscar != -1)
                                {
                                    // References to other items read their stored Medicion, and an
                                    // empty one counts as 0.0.
                                    var calidadAux = listaAEditar.ToList().Find(p => p.orden == cota1ABuscar);
                                    if (signo == '-')
                                    {
                                        if (!string.IsNullOrEmpty(calidadAux.Medicion))
                                        {
                                            medicion -= double.Parse(calidadAux.Medicion.Replace(',', '.'), CultureInfo.InvariantCulture);
                                        }
                                        else
                                        {
                                            medicion -= double.Parse("0.0", CultureInfo.InvariantCulture);
                                        }
                                    }
                                    else if (signo == '+')
                                    {
                                        if (!string.IsNullOrEmpty(calidadAux.Medicion))
                                        {
                                            medicion += double.Parse(calidadAux.Medicion.Replace(',', '.'), CultureInfo.InvariantCulture);
                                        }
                                        else
                                        {
                                            medicion += double.Parse("0.0", CultureInfo.InvariantCulture);
                                        }
                                    }
                                    if (signo == '*')
                                    {
                                        if (!string.IsNullOrEmpty(calidadAux.Medicion))
                                        {
                                            medicion *= double.Parse(calidadAux.Medicion.Replace(',', '.'), CultureInfo.InvariantCulture);
                                        }
                                        else
                                        {
                                            medicion *= double.Parse("0.0", CultureInfo.InvariantCulture);
                                        }
                                    }
                                    if (signo == '/')
                                    {
                                        if (!string.IsNullOrEmpty(calidadAux.Medicion))
                                        {
                                            medicion /= double.Parse(calidadAux.Medicion.Replace(',', '.'), CultureInfo.InvariantCulture);
                                        }
                                        else
                                        {
                                            medicion /= double.Parse("0.0", CultureInfo.InvariantCulture);
                                        }
                                    }
                                }
                                else
                                {
                                    //NUMEROS
                                    if (signo == '-')
                                    {
                                        // Literal operands are parsed with the current culture
                                        // rather than the invariant one. An operator character
                                        // other than '+', '-', '*' or '/' leaves medicion
                                        // unchanged, so a token like '#5' without a sign has no
                                        // effect.
                                        medicion -= double.Parse(cota);
                                    }
                                    else if (signo == '+')
                                    {
                                        medicion += double.Parse(cota);
                                    }
                                    else if (signo == '*')
                                    {
                                        medicion *= double.Parse(cota);
                                    }
                                    else if (signo == '/')
                                    {
                                        medicion /= double.Parse(cota);
                                    }
                                }
                            }
                        }

                        //Actualizamos la item de calidad
                        itemMismaFuncion.Medicion = medicion.ToString().Replace(',', '.');
                    }
                }
                {
                    // The tolerances go through ToString and back, with commas normalised, so the
                    // comparison uses the same numbers whatever the current culture is.
                    var toleranciaMin = double.Parse(calidad.toleranciaMin.ToString().Replace(',', '.'), CultureInfo.InvariantCulture);
                    var toleranciaMax = double.Parse(calidad.toleranciaMax.ToString().Replace(',', '.'), CultureInfo.InvariantCulture);

                    // Boolean and text items are stored without any colour flag, because a numeric
                    // range does not apply to them.
                    if (!dec.HasValue || calidad.tipoValorBooleano || calidad.tipoValorTexto)
                    {
                        calidad.pintarRojo = false;
                        calidad.pintarNaranja = false;
                        calidad.Medicion = dec.ToString();
                    }
                    else
                    {
                        // Both bounds are inclusive. With limits 10 and 12, both 10 and 12 are in
                        // range, while 12.01 is not.
                        if (dec >= toleranciaMin && dec <= toleranciaMax)
                        {
                            calidad.pintarRojo = false;
                            calidad.pintarNaranja = false;
                            calidad.Medicion = dec.ToString();
                        }
                        else
                        {
                            // Out of range, a non-critical item is flagged orange and a critical
                            // one red. Each branch sets both flags, so at most one of them is true
                            // after this block.
                            if (!calidad.critico)
                            {
                                calidad.pintarRojo = false;
                                calidad.pintarNaranja = true;
                                calidad.Medicion = dec.ToString();
                            }
                            else
                            {
                                calidad.pintarRojo = true;
                                calidad.pintarNaranja = false;
                                calidad.Medicion = dec.ToString();
                            }
                        }
                    }


                    // Medicion keeps dec.ToString() in the current culture, which may use a comma.
                    // Every reader in this method replaces ',' with '.' before parsing.
                    calidad.Medicion = dec.ToString();
                }
            }
            catch (Exception)
            {
                // Clearing Medicion marks the item as unmeasured, so other items' formulas that
                // reference it read 0.0. The pintarRojo and pintarNaranja flags keep whatever
                // values they had before this call.
                calidad.Medicion = "";

                // Dependent items are recomputed with the same token rules as the try path, with
                // 0.0 standing in for the failed entry.
                if (dictValoresFuncion.ContainsKey(calidad.orden))
                {
                    foreach (var itemMismaFuncion in dictValoresFuncion[calidad.orden])
                    {
                        if (itemMismaFuncion.frecuencia != calidad.frecuencia)
                        {
                            break;
                        }

                        double? medicion = 0.0;
                        // Tokenising and left-to-right evaluation here match the try path exactly,
                        // so the same funcion gives the same result apart from the edited item's
                        // contribution.
                        var funcionSplit = itemMismaFuncion.funcion.Substring(1);

                        List<string> operaciones = new List<string>();
                        string valuePOST = @"([+#-\/\*]*)(\d*)";
                        MatchCollection matchesPost = Regex.Matches(funcionSplit, valuePOST);
                        foreach (Match item in matchesPost)
                        {
                            if (!string.IsNullOrEmpty(item.Value))
                            {
                                operaciones.Add(item.Value);
                            }
                        }

                        for (int i = 0; i < operaciones.Count; i++)
                        {
                            if (i == 0)
                            {
                                var numero1 = operaciones[i];
                                Console.WriteLine("[valueFocusOutCheck]: PRIMER VALOR");
                                Console.WriteLine("[valueFocusOutCheck]: numero1 => " + numero1);

                                if (numero1[0] == '#')
                                {
                                    var cotaA = numero1.ToString().Substring(1);
                                    int cota1ABuscar = int.Parse(cotaA.ToString());
                                    Console.WriteLine("[valueFocusOutCheck]: cota1ABuscar => " + cota1ABuscar);
                                    // Here the edited item's own orden contributes the literal 0.0
                                    // instead of dec.
                                    if (cota1ABuscar == calidad.orden)
                                    {
                                        //buscar la cota y si sale null => 0.0
                                        if (!string.IsNullOrEmpty("0.0"))
                                        {
                                            medicion = double.Parse("0.0".Replace(',', '.'), CultureInfo.InvariantCulture);
                                        }
                                        else
                                        {
                                            medicion = 0.0;
                                        }
                                    }
                                    else
                                    {
                                        // Other referenced items still contribute their stored
                                        // Medicion, so only the edited item's share of the formula
                                        // becomes zero.
                                        var calidadAux = listaAEditar.ToList().Find(p => p.orden == cota1ABuscar);

                                        if (!string.IsNullOrEmpty(calidadAux.Medicion))
                                        {
                                            medicion = double.Parse(calidadAux.Medicion.Replace(',', '.'), CultureInfo.InvariantCulture);
                                        }
                                        else
                                        {
                                            medicion = 0.0;
                                        }
                                    }
                                }
                                else
                                {
                                    //NUMEROS
                                    medicion = double.Parse(char.IsDigit(numero1[0]) ? numero1 : numero1.Substring(1));
                                }
                                // This traces the starting value once the first token has been
                                // applied.
                                Console.WriteLine("[valueFocusOutCheck]: Primer valor => " + medicion);
                            }
                            else
                            {
                                var operacion = operaciones[i];
                                var signo = operacion[0];
                                var cota = operacion.ToString().Substring(1);

                                Console.WriteLine("[valueFocusOutCheck]: " + i + " cota => " + cota);

                                int cota1ABuscar = 0;
                                if (cota[0] == '#')
                                {
                                    cota1ABuscar = int.Parse(cota.ToString().Substring(1));
                                }
                                else
                                {
                                    cota1ABuscar = -1;
                                }

                                Console.WriteLine("[valueFocusOutCheck]: " + i + " cota1ABuscar => " + cota1ABuscar);
                                Console.WriteLine("[valueFocusOutCheck]: " + i + " calidad.orden => " + calidad.orden);

                                // Under double arithmetic, a '/' step on the edited item's own
                                // orden divides by 0.0. That gives positive or negative infinity,
                                // or NaN when medicion is itself 0, rather than throwing.
                                if (cota1ABuscar != -1 && cota1ABuscar == calidad.orden)
                                {
                                    //buscar la cota y si sale null => 0.0
                                    if (signo == '-')
                                    {
                                        if (!string.IsNullOrEmpty("0.0"))
                                        {
                                            medicion -= double.Parse("0.0".Replace(',', '.'), CultureInfo.InvariantCulture);
                                        }
                                        else
                                        {
                                            medicion -= double.Parse("0.0", CultureInfo.InvariantCulture);
                                        }
                                    }
                                    else if (signo == '+')
                                    {
                                        if (!string.IsNullOrEmpty("0.0"))
                                        {
                                            medicion += double.Parse("0.0".Replace(',', '.'), CultureInfo.InvariantCulture);
                                        }
                                        else
                                        {
                                            medicion += double.Parse("0.0", CultureInfo.InvariantCulture);
                                        }
                                    }
                                    else if (signo == '*')
                                    {
                                        if (!string.IsNullOrEmpty("0.0"))
                                        {
                                            medicion *= double.Parse("0.0".Replace(',', '.'), CultureInfo.InvariantCulture);
                                        }
                                        else
                                        {
                                            medicion *= double.Parse("0.0", CultureInfo.InvariantCulture);
                                        }
                                    }
                                    else if (signo == '/')
                                    {
                                        if (!string.IsNullOrEmpty("0.0"))
                                        {
                                            medicion /= double.Parse("0.0".Replace(',', '.'), CultureInfo.InvariantCulture);
                                        }
                                        else
                                        {
                                            medicion /= double.Parse("0.0", CultureInfo.InvariantCulture);
                                        }
                                    }
                                    Console.WriteLine("[valueFocusOutCheck]: " + i + " MEDICION => " + medicion);
                                }
                                else if (cota1ABuscar != -1)
                                {
                                    // An exception in this catch block, such as a missing orden or
                                    // an unparsable Medicion, is not caught here. It leaves the
                                    // method once finally has cleared IsBusy.
                                    var calidadAux = listaAEditar.ToList().Find(p => p.orden == cota1ABuscar);
                                    if (signo == '-')
                                    {
                                        if (!string.IsNullOrEmpty(calidadAux.Medicion))
                                        {
                                            medicion -= double.Parse(calidadAux.Medicion.Replace(',', '.'), CultureInfo.InvariantCulture);
                                        }
                                        else
                                        {
                                            medicion -= double.Parse("0.0", CultureInfo.InvariantCulture);
                                        }
                                    }
                                    else if (signo == '+')
                                    {
                                        if (!string.IsNullOrEmpty(calidadAux.Medicion))
                                        {
                                            medicion += double.Parse(calidadAux.Medicion.Replace(',', '.'), CultureInfo.InvariantCulture);
                                        }
                                        else
                                        {
                                            medicion += double.Parse("0.0", CultureInfo.InvariantCulture);
                                        }
                                    }
                                    if (signo == '*')
                                    {
                                        if (!string.IsNullOrEmpty(calidadAux.Medicion))
                                        {
                                            medicion *= double.Parse(calidadAux.Medicion.Replace(',', '.'), CultureInfo.InvariantCulture);
                                        }
                                        else
                                        {
                                            medicion *= double.Parse("0.0", CultureInfo.InvariantCulture);
                                        }
                                    }
                                    if (signo == '/')
                                    {
                                        if (!string.IsNullOrEmpty(calidadAux.Medicion))
                                        {
                                            medicion /= double.Parse(calidadAux.Medicion.Replace(',', '.'), CultureInfo.InvariantCulture);
                                        }
                                        else
                                        {
                                            medicion /= double.Parse("0.0", CultureInfo.InvariantCulture);
                                        }
                                    }
                                }
                                else
                                {
                                    //NUMEROS
                                    if (signo == '-')
                                    {
                                        // A literal like '-3' subtracts 3 from the running value.
                                        // Operands are parsed one token at a time, so a formula
                                        // such as '#3-3*2' yields (value of #3 minus 3) times 2.
                                        medicion -= double.Parse(cota);
                                    }
                                    else if (signo == '+')
                                    {
                                        medicion += double.Parse(cota);
                                    }
                                    else if (signo == '*')
                                    {
                                        medicion *= double.Parse(cota);
                                    }
                                    else if (signo == '/')
                                    {
                                        medicion /= double.Parse(cota);
                                    }
                                }
                            }
                        }

                        //Actualizamos la item de calidad
                        itemMismaFuncion.Medicion = medicion.ToString().Replace(',', '.');
                    }
                }
            }
            }
            finally
            {
                // This runs on every exit path, including exceptions thrown before the inner try
                // or from inside the catch block.
                IsBusy = false;
            }
        }
    }
}
