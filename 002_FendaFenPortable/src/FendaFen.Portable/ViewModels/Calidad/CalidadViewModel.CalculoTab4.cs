/*
 * Builds the fourth tab's list of quality values from the most recently validated group of
 * measurements, and evaluates formula values from other values' recorded measurements.
 * calcularDatosTab4 keeps only validated history entries and takes the frequency group of the
 * newest validation. It pairs each entry with its definition in listaValores and creates a new
 * ValorCalidad that carries the recorded measurement and any overridden nominal and tolerance
 * limits. Values whose funcion starts with '=' get their Medicion computed left to right from the
 * referenced values' entries in the same frequency, while plain values register their orden as a
 * key in the shared dictValoresFuncion. A formula adds itself only under keys that already exist,
 * so a plain value must be registered before its dependants for that link to be kept;
 * calcularFuncion and add2Diccionario repeat the formula and registration steps separately.
 */
using FendaFen.Portable.Models.Calidad;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using FendaFen.Portable.Idiomas;
using Xamarin.Forms;
using System.Text.RegularExpressions;
using FendaFen.Portable.Models;
using Newtonsoft.Json;

namespace FendaFen.Portable.ViewModels.Calidad
{
    public partial class CalidadViewModel : BaseModel
    {
        /// <summary>
        /// Fills ListaTab4 and the fourth tab's title and visibility from validated history, and
        /// also extends dictValoresFuncion, which is not cleared here. It returns 1 on every path
        /// that completes.
        /// </summary>
        private int calcularDatosTab4()
        {
            // Only entries with validada set take part; an empty result leads to the hidden-tab
            // branch below.
            List<ValorHistoricoCalidad> listaHistorico = listaHistoricoValores.ToList<ValorHistoricoCalidad>().FindAll(x => x.validada == true);
            List<ValorHistoricoCalidad> listaHistoricoFiltro = listaHistoricoValores.ToList<ValorHistoricoCalidad>().FindAll(x => x.frecuencia.Equals("2"));
            // GroupBy keeps the order in which each key first appears, so after the descending
            // sort the first group is the frequency of the newest validated entry. For example, if
            // the newest validation has frecuencia "3", group [0] holds every validated entry with
            // frecuencia "3".
            var agrupado = (from m in listaHistorico.OrderByDescending(x => x.fechaValidacion) // buscamos x frecuencia
                            group m by m.frecuencia);
            ObservableCollection<ValorCalidad> listaTab4 = new ObservableCollection<ValorCalidad>();
            // With no validated history there are no groups, and the tab is hidden and disabled
            // instead.
            if (agrupado.ToList().Count > 0)
            {
                // Only the first group is shown; entries of older frequencies are ignored.
                foreach (ValorHistoricoCalidad elemento in agrupado.ToList()[0])
                {
                    // The definition must match on both the operation-value id and the
                    // history-operation id; entries without a matching definition add nothing to
                    // the tab.
                    var elegido = listaValores.ToList<ValorCalidad>().Find(p => p.idOFs_Operaciones_Valor == elemento.idOFs_Operaciones_Valor && p.idHistoricoOperaciones == elemento.idHistorico_operaciones);
                    if (elegido == null)
                    {
                        continue;
                    }
                    if (elegido != null)
                    {
                        // This writes the tool serial list onto the shared definition itself, not
                        // onto a copy, so later steps read it back through elegido.
                        if (elegido.utillaje > 0 && listaUtillajes.Count > 0)
                        {
                            elegido.serieUtillaje = listaUtillajes.Find(x => x.idConsumible == elegido.utillaje).numSerieLista;
                            elegido.mostrarUtillaje = true;
                        }
                    }
                    // Defaults come from the definition; a non-empty string in the history entry
                    // overrides each one. Commas are turned into dots before the invariant parse,
                    // so "12,5" becomes 12.5 whatever the device culture is.
                    double valorNominalAux = elegido.valorNominal;
                    double tolMinAux = elegido.toleranciaMin;
                    double tolMaxAux = elegido.toleranciaMax;
                    if (!string.IsNullOrEmpty(elemento.vnominal))
                    {
                        valorNominalAux = Double.Parse(elemento.vnominal.Replace(',', '.'), CultureInfo.InvariantCulture);
                    }
                    if (!string.IsNullOrEmpty(elemento.minimo))
                    {
                        tolMinAux = Double.Parse(elemento.minimo.Replace(',', '.'), CultureInfo.InvariantCulture);
                    }
                    if (!string.IsNullOrEmpty(elemento.maximo))
                    {
                        tolMaxAux = Double.Parse(elemento.maximo.Replace(',', '.'), CultureInfo.InvariantCulture);
                    }
                    // The new value takes its measurement, tool serial, operator, photo and
                    // frequency from the history entry, and everything else from the definition.
                    // The first and third arguments are -1.
                    ValorCalidad valueCalidad = new ValorCalidad(-1, elemento.idOFs_Operaciones_Valor, -1, elemento.idHistorico_operaciones, elegido.orden, elegido.valor, elegido.nombreControl, elegido.nombreTolerancia, elegido.icono, elegido.icono64, valorNominalAux, tolMinAux, tolMaxAux, elegido.unidades, elegido.critico, elegido.esFuncion, elegido.funcion, elegido.dejaImagen, elegido.ruta, elegido.utillaje, elegido.utillajeNombre, elegido.frecuencia1_cant, elegido.frecuencia1_porcen1, elegido.frecuencia1_porcen2, elegido.frecuencia2_cant, elegido.frecuencia2_porcen1, elegido.frecuencia2_porcen2, elegido.frecuencia3_cant, elegido.frecuencia3_porcen1, elegido.frecuencia3_porcen2, elegido.frecuencia4_cant, elegido.frecuencia4_porcen1, elegido.frecuencia4_porcen2, elegido.frecuencia5_cant, elegido.frecuencia5_porcen1, elegido.frecuencia5_porcen2, elegido.resto_cant, elegido.resto_porcen1, elegido.resto_porcen2, elegido.cambioOperario_cant, elegido.cambioOperario_porcen1, elegido.cambioOperario_porcen2, elemento.valor, elemento.idUtillajeNSerie, elemento.valorFueraLimites, elegido.tipoValor, elegido.cantidad, elemento.idOperario, elemento.foto, elemento.foto, elemento.foto64, elemento.inputarSoloDecimales, elegido.EsCotaActual, elemento.frecuencia, elegido.tipoFrecuencia, elegido.cantPiezasRevisar, elegido.importanciaCaracteristica, elegido.desdeMaquina, elegido.idVariableMaquina, elegido.valorVariable, elegido.id, elegido.ordenOperacion);

                    // Formula values get a computed Medicion; plain values are instead registered
                    // as possible operands of formulas.
                    if (valueCalidad.esFuncion)
                    {
                        // Formulas without a leading '=' get a null Medicion.
                        if (valueCalidad.funcion.Length > 0 && valueCalidad.funcion[0] == '=')
                        {
                            try
                            {
                                double result = 0;
                                List<string> listaNumeros = new List<string>();
                                // Each match is an optional run of operator or '#' characters
                                // followed by digits. The regex also produces empty matches, which
                                // the loop below drops. For "=#3+#4*2" the tokens are "#3", "+#4"
                                // and "*2".
                                string pattern = @"([+#-\/\*]*)(\d*)";
                                MatchCollection matches = Regex.Matches(valueCalidad.funcion.Substring(1), pattern);
                                string[] parciales = new string[matches.Count];
                                int i = 0;
                                foreach (Match match in matches)
                                {
                                    if (!string.IsNullOrEmpty(match.Value))
                                    {
                                        listaNumeros.Add(match.Value);
                                        i++;
                                    }
                                }
                                // Tokens are applied strictly left to right with no precedence:
                                // "=#1+#2*2" gives (value of 1 + value of 2) * 2.
                                for (int j = 0; j < listaNumeros.Count; j++)
                                {
                                    int cota1ABuscar;
                                    if (j == 0)
                                    {
                                        var primerValor = listaNumeros[j];
                                        // A leading "#n" refers to the value whose orden is n; any
                                        // other first token is read as a number literal.
                                        if (primerValor[0] == '#')
                                        {
                                            var aux = primerValor.ToString().Substring(1);
                                            cota1ABuscar = int.Parse(aux.ToString());
                                            try
                                            {
                                                // The formula is linked to cota n only if n was
                                                // already registered as a plain value.
                                                if (dictValoresFuncion.ContainsKey(cota1ABuscar))
                                                {
                                                    if (!dictValoresFuncion[cota1ABuscar].Contains(valueCalidad))
                                                    {
                                                        dictValoresFuncion[cota1ABuscar].Add(valueCalidad);
                                                    }
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                Console.WriteLine("Encontramos el fallo1");
                                            }
                                            // The referenced value's recorded measurement is taken
                                            // from the history entry with the same ids and the
                                            // same frequency as the current entry. If either
                                            // lookup finds nothing, the next access throws and the
                                            // outer catch sets Medicion to null.
                                            var cota1Aux = listaValores.ToList().Find(p => p.orden == cota1ABuscar);
                                            var item = listaHistoricoValores.ToList<ValorHistoricoCalidad>().Find(x => x.idHistorico_operaciones == cota1Aux.idHistoricoOperaciones && x.idOFs_Operaciones_Valor == cota1Aux.idOFs_Operaciones_Valor && x.frecuencia == elemento.frecuencia);
                                            // An empty recorded measurement counts as 0.
                                            if (!string.IsNullOrEmpty(item.valor))
                                            {
                                                result = Double.Parse(item.valor.Replace(',', '.'), CultureInfo.InvariantCulture);
                                            }
                                            else
                                            {
                                                result = 0;
                                            }
                                        }
                                        else
                                        {
                                            result = Double.Parse(primerValor.Replace(',', '.'), CultureInfo.InvariantCulture);
                                        }
                                    }
                                    else
                                    {
                                        // The first character of each later token is the operator
                                        // and the rest is the operand, for example "+#4" gives '+'
                                        // and "#4".
                                        var operadorCota = listaNumeros[j];
                                        char operador = operadorCota[0];
                                        var cota1 = operadorCota.ToString().Substring(1);
                                        cota1ABuscar = 0;
                                        double valFinal = 0;
                                        // A "#n" operand is resolved the same way as the first
                                        // token, with an empty measurement counting as 0.
                                        if (cota1[0] == '#')
                                        {
                                            cota1ABuscar = int.Parse(cota1.ToString().Substring(1));
                                            var cota1Aux = listaValores.ToList().Find(p => p.orden == cota1ABuscar);
                                            var item = listaHistoricoValores.ToList<ValorHistoricoCalidad>().Find(x => x.idHistorico_operaciones == cota1Aux.idHistoricoOperaciones && x.idOFs_Operaciones_Valor == cota1Aux.idOFs_Operaciones_Valor && x.frecuencia == elemento.frecuencia);
                                            if (string.IsNullOrEmpty(item.valor))
                                            {
                                                valFinal = 0;
                                            }
                                            else
                                            {
                                                valFinal = Double.Parse(item.valor.Replace(',', '.'), CultureInfo.InvariantCulture);
                                            }
                                        }
                                        else
                                        {
                                            // -1 marks a number literal, so no dependency is
                                            // registered for it.
                                            cota1ABuscar = -1;
                                            valFinal = Double.Parse(cota1.Replace(',', '.'), CultureInfo.InvariantCulture);
                                        }
                                        try
                                        {
                                            if (cota1ABuscar != -1)
                                            {
                                                if (dictValoresFuncion.ContainsKey(cota1ABuscar))
                                                {
                                                    if (!dictValoresFuncion[cota1ABuscar].Contains(valueCalidad))
                                                    {
                                                        dictValoresFuncion[cota1ABuscar].Add(valueCalidad);
                                                    }
                                                }
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            Console.WriteLine("Encontramos el fallo2");
                                        }
                                        // Any character other than the four listed operators
                                        // leaves result unchanged.
                                        switch (operador)
                                        {
                                            case '-':
                                                result -= valFinal;
                                                break;

                                            case '+':
                                                result += valFinal;
                                                break;

                                            case '*':
                                                result *= valFinal;
                                                break;

                                            case '/':
                                                // This is double division, so a zero operand gives
                                                // an infinite or NaN result instead of an exception.
                                                result /= valFinal;
                                                break;
                                        }
                                    }
                                }
                                // The result is written with dots as the decimal separator,
                                // matching how the other values are parsed.
                                valueCalidad.Medicion = result.ToString().Replace(',', '.');
                            }
                            catch (Exception ex)
                            {
                                // Any failure while parsing or resolving references clears the
                                // measurement instead of stopping the whole tab.
                                valueCalidad.Medicion = null;
                            }
                        }
                        else
                        {
                            valueCalidad.Medicion = null;
                        }
                    }
                    else
                    {
                        try
                        {
                            // A plain value's orden becomes a key with an empty list, which
                            // formulas handled later fill with themselves so the dependants of
                            // that cota can be found.
                            if (!dictValoresFuncion.ContainsKey(valueCalidad.orden))
                            {
                                dictValoresFuncion.Add(valueCalidad.orden, new List<ValorCalidad>());
                            }
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine("Hemos encontrado el fallo 7");
                        }
                    }
                    // Copies the serial list set on the definition above, together with the
                    // validation data of the history entry.
                    valueCalidad.serieUtillaje = elegido.serieUtillaje;
                    valueCalidad.validada = elemento.validada;
                    valueCalidad.fechaValidada = elemento.fechaValidacion;
                    valueCalidad.idOperarioValidacion = elemento.idOperarioValidacion;
                    if (elegido.mostrarUtillaje)
                    {
                        valueCalidad.mostrarUtillaje = true;
                    }
                    // -1 means no tool serial was recorded. When one was, the combo box index is
                    // the position of the serial entry with that id.
                    if (valueCalidad.idUtillajeNSerie != -1)
                    {
                        // buscam l'index dins el combobox
                        valueCalidad.selectedIndex = valueCalidad.serieUtillaje.IndexOf(valueCalidad.serieUtillaje.ToList().Find(p => p.id == valueCalidad.idUtillajeNSerie));
                    }
                    listaTab4.Add(valueCalidad);
                    // The title is overwritten for every element, so the last element decides it.
                    // With frecuencia "3" and cantidad 10 it ends in "(3/10)".
                    this.CuartoTabTitulo = LangFile.ultimasValidadas + "(" + elemento.frecuencia + "/" + valueCalidad.cantidad.ToString() + ")";
                    // For frequency type 2 the title shows the measurement number in place of the
                    // frequency/quantity pair.
                    if (elegido.tipoFrecuencia == 2)
                    {
                        this.CuartoTabTitulo = LangFile.ultimasValidadas + "(" + LangFile.medicion + " " + elemento.frecuencia + ")";
                    }
                }

                // Values are shown sorted by operation-value id, not in the history order used
                // while building them.
                this.ListaTab4 = new ObservableCollection<ValorCalidad>(listaTab4.OrderBy(p => p.idOFs_Operaciones_Valor));
                this.CuartoTabVisible = true;
                this.TabCuartoEnable = true;
            }
            else
            {
                this.CuartoTabVisible = false;
                this.TabCuartoEnable = false;
            }

            return 1;
        }

        /// <summary>
        /// Evaluates value's formula using the recorded measurements of the referenced cotas that
        /// share agrupado's frequency, and links value under each referenced cota already in
        /// dictValoresFuncion.
        /// </summary>
        private void calcularFuncion(ValorCalidad value, ValorHistoricoCalidad agrupado)
        {
            // Si es función debemos calcular la función del CONTROL AGRUPADO!!!
            if (!value.funcion[0].Equals('='))
            {
                // Only formulas that start with '=' are evaluated; anything else clears the
                // measurement.
                value.Medicion = null;
                return;
            }

            try
            {
                double resultado = 0;
                // This parser expects a '#' reference right after '='. Substring(2) drops "=#",
                // and splitting on '#' leaves one piece per reference: "=#3+#4" gives "3+" and
                // "4".
                string[] listaNumeros = value.funcion.Substring(2).Split('#');
                for (int i = 0; i < listaNumeros.Length; i++)
                {
                    // Left-to-right evaluation with no precedence, the same as in
                    // calcularDatosTab4.
                    if (i == 0)
                    {
                        var primerValor = listaNumeros[i];
                        // Only the leading digits of each piece form the cota number, so "3+"
                        // gives 3.
                        int cota1 = int.Parse(new string(primerValor.TakeWhile(char.IsDigit).ToArray()));
                        try
                        {
                            // As in calcularDatosTab4, the link is added only when the cota was
                            // already registered, and the same formula is never listed twice under
                            // one key.
                            if (dictValoresFuncion.ContainsKey(cota1))
                            {
                                if (!dictValoresFuncion[cota1].Contains(value))
                                {
                                    dictValoresFuncion[cota1].Add(value);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine("Encontramos el fallo1");
                        }

                        // The operand is the history entry of the cota's definition in the
                        // frequency of agrupado, not of the value being computed.
                        var cota1Aux = listaValores.ToList().Find(p => p.orden == cota1);
                        var item = listaHistoricoValores.ToList<ValorHistoricoCalidad>().Find(x => x.idHistorico_operaciones == cota1Aux.idHistoricoOperaciones && x.idOFs_Operaciones_Valor == cota1Aux.idOFs_Operaciones_Valor && x.frecuencia == agrupado.frecuencia);
                        if (!string.IsNullOrEmpty(item.valor))
                        {
                            resultado = Double.Parse(item.valor.Replace(',', '.'), CultureInfo.InvariantCulture);
                        }
                        else
                        {
                            resultado = 0;
                        }
                    }
                    else
                    {
                        var operadorCota = listaNumeros[i];
                        // The operator is the character that ends the previous piece, which in
                        // "3+" is '+'.
                        char operador = listaNumeros[i - 1][listaNumeros[i - 1].Length - 1];
                        // Characters after the digits in this piece are ignored here; they only
                        // give the operator for the next piece.
                        var cota1 = int.Parse(new string(operadorCota.TakeWhile(char.IsDigit).ToArray()));
                        try
                        {
                            if (dictValoresFuncion.ContainsKey(cota1))
                            {
                                if (!dictValoresFuncion[cota1].Contains(value))
                                {
                                    dictValoresFuncion[cota1].Add(value);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine("Encontramos el fallo2");
                        }
                        var cota1Aux = listaValores.ToList().Find(p => p.orden == cota1);
                        var item = listaHistoricoValores.ToList<ValorHistoricoCalidad>().Find(x => x.idHistorico_operaciones == cota1Aux.idHistoricoOperaciones && x.idOFs_Operaciones_Valor == cota1Aux.idOFs_Operaciones_Valor && x.frecuencia == agrupado.frecuencia);

                        // For each operator an empty recorded measurement is used as 0.0.
                        switch (operador)
                        {
                            case '-':
                                if (!string.IsNullOrEmpty(item.valor))
                                {
                                    resultado -= Double.Parse(item.valor.Replace(',', '.'), CultureInfo.InvariantCulture);
                                }
                                else
                                {
                                    resultado -= Double.Parse("0.0", CultureInfo.InvariantCulture);
                                }
                                break;

                            case '+':
                                if (!string.IsNullOrEmpty(item.valor))
                                {
                                    resultado += Double.Parse(item.valor.Replace(',', '.'), CultureInfo.InvariantCulture);
                                }
                                else
                                {
                                    resultado += Double.Parse("0.0", CultureInfo.InvariantCulture);
                                }
                                break;

                            case '*':
                                if (!string.IsNullOrEmpty(item.valor))
                                {
                                    resultado *= Double.Parse(item.valor.Replace(',', '.'), CultureInfo.InvariantCulture);
                                }
                                else
                                {
                                    resultado *= Double.Parse("0.0", CultureInfo.InvariantCulture);
                                }
                                break;

                            case '/':
                                if (!string.IsNullOrEmpty(item.valor))
                                {
                                    resultado /= Double.Parse(item.valor.Replace(',', '.'), CultureInfo.InvariantCulture);
                                }
                                else
                                {
                                    // Dividing by the 0.0 used for an empty measurement gives an
                                    // infinite or NaN double, not an exception.
                                    resultado /= Double.Parse("0.0", CultureInfo.InvariantCulture);
                                }
                                break;
                        }
                    }
                }
                // Written with a dot decimal separator whatever the current culture is.
                value.Medicion = resultado.ToString().Replace(',', '.');
            }
            catch (Exception ex)
            {
                // A missing definition or history entry, or a string that cannot be parsed, ends
                // here with a null measurement.
                value.Medicion = null;
            }
        }

        /// <summary>
        /// Registers a plain value's orden as a dependency key, the same as the non-formula branch
        /// of calcularDatosTab4.
        /// </summary>
        private void add2Diccionario(ValorCalidad value)
        {
            try
            {
                // The key check stops a second registration from replacing a list that formulas
                // have already filled.
                if (!dictValoresFuncion.ContainsKey(value.orden))
                {
                    dictValoresFuncion.Add(value.orden, new List<ValorCalidad>());
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Encontramos el fallo3");
            }
        }
    }
}
