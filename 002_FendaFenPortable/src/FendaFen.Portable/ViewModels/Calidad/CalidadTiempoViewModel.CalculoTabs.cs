/*
 * Builds the first tab's list of quality measurements from the unvalidated history records,
 * evaluates formula values, and sets which columns are shown. calcularDatosTabs runs
 * calcularDatosPrimerosTabs on a background task and then sets the loaded, visible, busy and
 * button flags. It calls VisibilidadColumnas last, because that method reads the ListaTab1 just
 * built. Every method here reads or writes shared fields: listaHistoricoValores, listaValores,
 * listaUtillajes and dictValoresFuncion. dictValoresFuncion maps an orden to the formula values
 * that reference it. calcularFuncion evaluates one formula on its own, and add2Diccionario adds
 * the dictionary key for a value.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using FendaFen.Portable.Auxiliares;
using FendaFen.Portable.Models;
using FendaFen.Portable.Models.Calidad;
using FendaFen.Portable.Services;
using Plugin.Media;
using Xamarin.Forms;
using ZXing.Net.Mobile.Forms;

namespace FendaFen.Portable.ViewModels.Calidad
{
    public partial class CalidadTiempoViewModel : BaseModel
    {
        /// <summary>
        /// Being async void, callers cannot await it or observe its exceptions; the state flags
        /// below change only after the background calculation has finished.
        /// </summary>
        private async void calcularDatosTabs()
        {
            var maquina = maquinaActual;

            // The work runs on a thread-pool thread; the constant 1 it returns is discarded.
            await Task.Run(() => calcularDatosPrimerosTabs());

            // Marks the initial data as loaded, shows the data container, clears the busy
            // indicator and re-enables the buttons, in that order, once ListaTab1 is in place.
            datosInicialesCargados = true;
            ContenedorDatosVisible = true;
            IsBusy = false;
            BotonesEnable = true;

            VisibilidadColumnas();
        }

        /// <summary>
        /// Each visibility flag becomes true as soon as one matching element exists, so a single
        /// row is enough to show a column.
        /// </summary>
        private void VisibilidadColumnas()
        {

            // A tool name of "" or "-" counts as no tool; any other name on any row shows the tool
            // column.
            UtillajeVisible_Tab1 = ListaTab1.Where(f => f.utillajeNombre != "" && f.utillajeNombre != "-").Count() > 0;
            // mostrarUtillaje is set in calcularDatosPrimerosTabs when a definition has a tool and
            // the tool list is not empty.
            NSerieUtillajeVisible_Tab1 = ListaTab1.Where(f => f.mostrarUtillaje == true).Count() > 0;
            // This flag is checked against all definitions in listaValores, not only the rows in
            // ListaTab1; tipoFrecuencia 2 is the only value that turns it on.
            CantPiezasRevisarVisible = listaValores.Where(f => f.tipoFrecuencia == 2).Count() > 0;
            // The importance column is tied to the same condition as the pieces-to-review column.
            ImportanciaCaracteristicaVisible = CantPiezasRevisarVisible;            
        }

        /// <summary>
        /// Turns every unvalidated history record into a ValorCalidad built from its matching
        /// definition, computes machine and formula measurements, registers formula dependencies,
        /// and keeps only the highest-frequency record of each value for ListaTab1.
        /// </summary>
        private int calcularDatosPrimerosTabs()
        {
            // validada != true keeps records whose flag is false or null. frecuencia is text and
            // must parse as an int, otherwise the sort throws. The query is deferred, so each
            // later ToList re-runs the filter, sort and grouping.
            var grouped = listaHistoricoValores.ToList()
                                                .FindAll(x => x.validada != true)
                                                .OrderBy(x => int.Parse(x.frecuencia))
                                                .GroupBy(x => x.idOFs_Operaciones_Valor);

            // Maps each value id to its highest frequency. Example: records for value 7 at
            // frequencies "1", "2" and "3" give frecuenxOpVal[7] = 3.
            Dictionary<int, int> frecuenxOpVal = new Dictionary<int, int>();
            int iterador = 0;
            foreach (var o in grouped.Select(o => o.Key).ToList())
            {
                // GroupBy yields groups in the order their keys first appear, so group number
                // iterador belongs to the key o of this pass. Because of the sort, the maximum is
                // also the group's last element.
                int frecAComprobar = grouped.ToList()[iterador].Max(x => Convert.ToInt32(x.frecuencia));

                frecuenxOpVal.Add(o, frecAComprobar);

                iterador++;
            }

            ObservableCollection<ValorHistoricoCalidad> grouped2 = new ObservableCollection<ValorHistoricoCalidad>();

            // Flattens the groups into one list: each value's records sit together in ascending
            // frequency. Values come in the order of their lowest frequency.
            if (grouped.ToList().Count > 0)
            {
                grouped2 = new ObservableCollection<ValorHistoricoCalidad>();
                foreach (var nuevoG in grouped.ToList())
                {
                    var copiaG2 = grouped2.ToList();
                    copiaG2.AddRange(nuevoG);
                    grouped2 = copiaG2.ToObservableCollection();
                }

            }

            ObservableCollection<ValorCalidad> listaInserta = new ObservableCollection<ValorCalidad>();
            foreach (var agrupado in grouped2)
            {
                // The definition must match on both the value id and the history operation id;
                // records without one are skipped and never reach the tab.
                var elegido = listaValores.ToList().Find(p => p.idOFs_Operaciones_Valor == agrupado.idOFs_Operaciones_Valor && p.idHistoricoOperaciones == agrupado.idHistorico_operaciones);

                if (elegido == null)
                {
                    continue;
                }

                // Loads the serial-number list of the definition's tool. The definition object in
                // listaValores is changed in place, so it keeps this list for later records.
                if (elegido != null && elegido.utillaje > 0 && listaUtillajes.Count > 0)
                {
                    elegido.serieUtillaje = listaUtillajes.Find(x => x.idConsumible == elegido.utillaje).numSerieLista;
                    elegido.mostrarUtillaje = true;
                }



                double vNominal = elegido.valorNominal;
                double mini = elegido.toleranciaMin;
                double maxi = elegido.toleranciaMax;

                // Record strings override the definition's nominal and tolerances. Commas become
                // dots so that "12,5" parses as 12.5 under the invariant culture.
                if (!string.IsNullOrEmpty(agrupado.vnominal))
                {
                    vNominal = Double.Parse(agrupado.vnominal.Replace(',', '.'), CultureInfo.InvariantCulture);
                }
                if (!string.IsNullOrEmpty(agrupado.minimo))
                {
                    mini = Double.Parse(agrupado.minimo.Replace(',', '.'), CultureInfo.InvariantCulture);
                }
                if (!string.IsNullOrEmpty(agrupado.maximo))
                {
                    maxi = Double.Parse(agrupado.maximo.Replace(',', '.'), CultureInfo.InvariantCulture);
                }

                // Combines definition fields (order, names, tolerances, frequency rules, formula)
                // with per-record fields (measured value, tool serial id, out-of-limits flag,
                // operator, photo, frequency and record id).
                var insert = new ValorCalidad(-1,
                                        agrupado.idOFs_Operaciones_Valor,
                                        -1,
                                        agrupado.idHistorico_operaciones, //ojo id historico operacion
                                        elegido.orden,
                                        elegido.valor,
                                        elegido.nombreControl,
                                        elegido.nombreTolerancia,
                                        elegido.icono,
                                        elegido.icono64,
                                        vNominal,
                                        mini,
                                        maxi,
                                        elegido.unidades,
                                        elegido.critico,
                                        elegido.esFuncion,
                                        elegido.funcion,
                                        elegido.dejaImagen,
                                        elegido.ruta,
                                        elegido.utillaje,
                                        elegido.utillajeNombre,
                                        elegido.frecuencia1_cant,
                                        elegido.frecuencia1_porcen1,
                                        elegido.frecuencia1_porcen2,
                                        elegido.frecuencia2_cant,
                                        elegido.frecuencia2_porcen1,
                                        elegido.frecuencia2_porcen2,
                                        elegido.frecuencia3_cant,
                                        elegido.frecuencia3_porcen1,
                                        elegido.frecuencia3_porcen2,
                                        elegido.frecuencia4_cant,
                                        elegido.frecuencia4_porcen1,
                                        elegido.frecuencia4_porcen2,
                                        elegido.frecuencia5_cant,
                                        elegido.frecuencia5_porcen1,
                                        elegido.frecuencia5_porcen2,
                                        elegido.resto_cant,
                                        elegido.resto_porcen1,
                                        elegido.resto_porcen2,
                                  elegido.cambioOperario_cant,
                                  elegido.cambioOperario_porcen1,
                                  elegido.cambioOperario_porcen2,
                                        agrupado.valor,
                                        agrupado.idUtillajeNSerie,
                                        agrupado.valorFueraLimites,
                                        elegido.tipoValor,
                                        elegido.cantidad,
                                        agrupado.idOperario,
                                        agrupado.foto,
                                        agrupado.foto,
                                        agrupado.foto64,
                                        agrupado.inputarSoloDecimales,
                                        elegido.EsCotaActual,
                                        agrupado.frecuencia,
                                        elegido.tipoFrecuencia,
                                        elegido.cantPiezasRevisar,
                                        elegido.importanciaCaracteristica,
                                        elegido.desdeMaquina,
                                        elegido.idVariableMaquina,
                                        elegido.valorVariable,
                                        agrupado.id,
                                        elegido.ordenOperacion);

                // A machine-fed value that is not yet validated takes the machine variable's
                // reading as its measurement; a formula below can still overwrite it.
                if (insert.desdeMaquina == true && insert.validada == false)
                {
                    insert.Medicion = insert.valorVariable.Replace(',','.');
                }

                // Formula values need a leading '='; any other text leaves Medicion null.
                if (insert.esFuncion == true)
                {
                    if (insert.funcion.Length > 0 && insert.funcion[0] == '=')
                    {
                        try
                        {
                            double resultadoAcumulado = 0;

                            List<string> funciones = new List<string>();
                                                        
                            // Each match is a run of sign characters followed by digits. The class
                            // holds '+', '*' and the range '#' to '/', which covers '-', '/' and
                            // '#'. For "#3+#5*2" the tokens are "#3", "+#5" and "*2".
                            string pattern = "([+#-\\/\\*]*)(\\d*)";
                            MatchCollection results = Regex.Matches(insert.funcion.Substring(1), pattern);
                            string[] lista = new string[results.Count];
                            
                            int iter = 0;
                            foreach (System.Text.RegularExpressions.Match m in results)
                            {
                                // The pattern also matches an empty string at many positions, so
                                // only non-empty matches become tokens.
                                if (!string.IsNullOrEmpty(m.Value))
                                {
                                    funciones.Add(m.Value);
                                    iter++;
                                }
                            }

                            // Tokens are applied left to right with no operator precedence.
                            // "#3+#5*2" gives (value 3 + value 5) * 2, not value 3 + value 5 * 2.
                            for (int i = 0; i < funciones.Count; i++)
                            {
                                if(i==0)
                                {
                                    string f = funciones[i];
                                    
                                    // The first token has no sign. "#n" refers to the value whose
                                    // orden is n; otherwise the token is read as a numeric
                                    // constant.
                                    if(f[0]== '#')
                                    {
                                        string fAux = f.ToString().Substring(1);
                                        int cota1ABuscar = int.Parse(fAux.ToString());

                                        try
                                        {
                                            // Records this formula as depending on orden n. This
                                            // only happens when n already has a key, which the
                                            // else branch below adds when it handles a non-formula
                                            // value. Errors here are printed and ignored.
                                            if (dictValoresFuncion.ContainsKey(cota1ABuscar) == true && dictValoresFuncion[cota1ABuscar].Contains(insert) == false)
                                            {
                                                dictValoresFuncion[cota1ABuscar].Add(insert);
                                            }
                                        }
                                        catch (Exception e1)
                                        {
                                            System.Console.WriteLine("Encontramos el fallo1");
                                        }

                                        ValorCalidad cota1Aux = listaValores.ToList().Find(p => p.orden == cota1ABuscar);
                                        // The referenced reading is the history record with the
                                        // same operation and value ids and the same frecuencia
                                        // text as the current record. If no definition or record
                                        // matches, the null access throws and the outer catch
                                        // leaves Medicion null.
                                        ValorHistoricoCalidad cota1 = listaHistoricoValores.ToList().Find(x => x.idHistorico_operaciones == cota1Aux.idHistoricoOperaciones && x.idOFs_Operaciones_Valor == cota1Aux.idOFs_Operaciones_Valor && x.frecuencia == agrupado.frecuencia);

                                        // A referenced value with no reading yet counts as 0.
                                        if (!String.IsNullOrEmpty(cota1.valor))
                                        {
                                            resultadoAcumulado = Double.Parse(cota1.valor.Replace(',', '.'), CultureInfo.InvariantCulture);
                                        }
                                        else
                                        {
                                            resultadoAcumulado = 0;
                                        }
                                    }
                                    else
                                    {
                                        resultadoAcumulado = Double.Parse(f.Replace(',', '.'), CultureInfo.InvariantCulture);
                                    }
                                }
                                else
                                {
                                        string f = funciones[i];
                                        // Later tokens start with their operator; the rest is
                                        // either "#n" or a constant.
                                        char signo = f[0];
                                        string fAux = f.ToString().Substring(1);

                                        int cota1ABuscar = 0;
                                        double cota1Int = 0;

                                        if (fAux[0] == '#')
                                        {
                                            cota1ABuscar = int.Parse(fAux.ToString().Substring(1));

                                            ValorCalidad cota1Aux = listaValores.ToList().Find(p => p.orden == cota1ABuscar);
                                            ValorHistoricoCalidad cota1 = listaHistoricoValores.ToList().Find(x => x.idHistorico_operaciones == cota1Aux.idHistoricoOperaciones && x.idOFs_Operaciones_Valor == cota1Aux.idOFs_Operaciones_Valor && x.frecuencia == agrupado.frecuencia);

                                            if (String.IsNullOrEmpty(cota1.valor))
                                            {
                                                cota1Int = 0;
                                            }
                                            else
                                            {
                                                cota1Int = Double.Parse(cota1.valor.Replace(',', '.'), CultureInfo.InvariantCulture);
                                            }
                                        }
                                        else
                                        {
                                            // -1 marks a constant, so nothing is registered for it
                                            // in dictValoresFuncion.
                                            cota1ABuscar = -1;
                                            cota1Int = Double.Parse(fAux.Replace(',', '.'), CultureInfo.InvariantCulture);
                                        }

                                        try
                                        {
                                            if (cota1ABuscar != -1 && dictValoresFuncion.ContainsKey(cota1ABuscar) == true && dictValoresFuncion[cota1ABuscar].Contains(insert) == false)
                                            {
                                                dictValoresFuncion[cota1ABuscar].Add(insert);
                                            }
                                        }
                                        catch (Exception e1)
                                        {
                                            System.Console.WriteLine("Encontramos el fallo2");
                                        }

                                        // A sign other than the four operators leaves the total
                                        // unchanged. Division is on doubles, so dividing by 0
                                        // gives infinity or NaN rather than an exception.
                                        switch (signo)
                                        {
                                            case '-':
                                                resultadoAcumulado -= cota1Int;
                                                break;
                                            case '+':
                                                resultadoAcumulado += cota1Int;
                                                break;
                                            case '*':
                                                resultadoAcumulado *= cota1Int;
                                                break;
                                            case '/':
                                                resultadoAcumulado /= cota1Int;
                                                break;
                                            default:
                                                break;
                                        }
                                }
                            }
                            
                            // ToString uses the current culture, so a decimal comma is turned into
                            // a dot to match the other stored measurements.
                            insert.Medicion = resultadoAcumulado.ToString().Replace(',', '.');
                        }
                        catch(Exception e)
                        {
                            // Any parse or lookup failure in the formula leaves the measurement
                            // empty instead of stopping the whole list.
                            insert.Medicion = null;
                        }
                    }
                    else
                    {
                        insert.Medicion = null;
                    }
                }
                else
                {
                    try
                    {
                        // Each non-formula value gets an empty dependents list under its orden, so
                        // formulas handled later can register against it.
                        if (dictValoresFuncion.ContainsKey(insert.orden) == false)
                        {
                            dictValoresFuncion.Add(insert.orden, new List<ValorCalidad>());
                        }
                    }
                    catch (Exception e3)
                    {
                        System.Console.WriteLine("Encontramos el fallo3");
                    }
                }

                // Copies the tool serial list and display flag from the definition, which may have
                // been filled for an earlier record.
                insert.serieUtillaje = elegido.serieUtillaje;
                if (elegido.mostrarUtillaje)
                {
                    insert.mostrarUtillaje = true;
                }
                if (insert.idUtillajeNSerie != -1)
                {
                    // Selects the serial entry whose id the record stored; idUtillajeNSerie -1
                    // means none was chosen.
                    insert.selectedIndex = insert.serieUtillaje.IndexOf(insert.serieUtillaje.ToList().Find(p => p.id == insert.idUtillajeNSerie));
                }

                // Only the record at the value's highest unvalidated frequency enters the tab.
                // Lower-frequency records have still gone through the formula and dictionary steps
                // above. The key always exists, because every record's value id is a group key.
                if (frecuenxOpVal.ContainsKey(insert.idOFs_Operaciones_Valor) == true && Convert.ToInt32(agrupado.frecuencia) == frecuenxOpVal[insert.idOFs_Operaciones_Valor])
                {
                    listaInserta.Add(insert);
                }

            }

            var listaOrdenada = listaInserta.OrderBy(p => p.orden);
            // ListaTab1 keeps the grouped order of listaInserta, not the orden sort.
            ListaTab1 = new ObservableCollection<ValorCalidad>(listaInserta);

            return 1;
        }

        /// <summary>
        /// Evaluates one formula into value.Medicion, resolving each reference against history
        /// records that have agrupado's frequency. It uses a different syntax from the inline
        /// evaluator above: only references, written "=#a+#b*#c", with no constants.
        /// </summary>
        private void calcularFuncion(ValorCalidad value, ValorHistoricoCalidad agrupado)
        {
            
            // value.funcion must be non-empty, because this first-character check runs outside the
            // try.
            if (!(value.funcion[0].Equals('=')))
            {
                value.Medicion = null;
                return;
            }

            try
            {
                double resultadoAcumulado = 0;

                // Substring(2) drops "=#", and the rest is split on '#'. For "=#3+#5*#2" the
                // pieces are "3+", "5*" and "2".
                string[] lista = value.funcion.Substring(2).Split('#');
                for (int i = 0; i < lista.Length; i++)
                {
                    if (i == 0)
                    {
                        string f = lista[i];

                        // The leading digits of a piece give the referenced orden. An empty digit
                        // run makes int.Parse throw, which the outer catch turns into a null
                        // Medicion.
                        int cota1ABuscar = int.Parse(new string(f.TakeWhile(char.IsDigit).ToArray()));

                        try
                        {
                            // Registers this value as a dependent of the referenced orden, but
                            // only if that orden already has a key; errors are printed and
                            // ignored.
                            if (dictValoresFuncion.ContainsKey(cota1ABuscar) == true && dictValoresFuncion[cota1ABuscar].Contains(value) == false)
                            {
                                dictValoresFuncion[cota1ABuscar].Add(value);
                            }
                        }
                        catch (Exception e1)
                        {
                            System.Console.WriteLine("Encontramos el fallo1");
                        }

                        ValorCalidad cota1Aux = listaValores.ToList().Find(p => p.orden == cota1ABuscar);
                        ValorHistoricoCalidad cota1 = listaHistoricoValores.ToList().Find(x => x.idHistorico_operaciones == cota1Aux.idHistoricoOperaciones && x.idOFs_Operaciones_Valor == cota1Aux.idOFs_Operaciones_Valor && x.frecuencia == agrupado.frecuencia);

                        // A referenced value with no reading yet starts the total at 0.
                        if (!String.IsNullOrEmpty(cota1.valor))
                        {
                            resultadoAcumulado = Double.Parse(cota1.valor.Replace(',', '.'), CultureInfo.InvariantCulture);
                        }
                        else
                        {
                            resultadoAcumulado = 0;
                        }
                    }
                    else
                    {
                        string f = lista[i];
                        // The operator sits after the digits of the previous piece. For "5*" it is
                        // '*', so the piece "2" is multiplied in; the result is (v3 + v5) * v2,
                        // left to right.
                        char signo = lista[i - 1].SkipWhile(char.IsDigit).First();

                        int cota1ABuscar = int.Parse(new string(f.TakeWhile(char.IsDigit).ToArray()));

                        try
                        {
                            if (dictValoresFuncion.ContainsKey(cota1ABuscar) == true && dictValoresFuncion[cota1ABuscar].Contains(value) == false)
                            {
                                dictValoresFuncion[cota1ABuscar].Add(value);
                            }
                        }
                        catch (Exception e1)
                        {
                            System.Console.WriteLine("Encontramos el fallo2");
                        }

                        ValorCalidad cota1Aux = listaValores.ToList().Find(p => p.orden == cota1ABuscar);
                        ValorHistoricoCalidad cota1 = listaHistoricoValores.ToList().Find(x => x.idHistorico_operaciones == cota1Aux.idHistoricoOperaciones && x.idOFs_Operaciones_Valor == cota1Aux.idOFs_Operaciones_Valor && x.frecuencia == agrupado.frecuencia);

                        // An empty referenced reading counts as 0.0, so '/' with it gives infinity
                        // or NaN, since double division does not throw.
                        switch (signo)
                        {
                            case '-':
                                if (String.IsNullOrEmpty(cota1.valor))
                                {
                                    resultadoAcumulado -= Double.Parse("0.0", CultureInfo.InvariantCulture);
                                }
                                else
                                {
                                    resultadoAcumulado -= Double.Parse(cota1.valor.Replace(',', '.'), CultureInfo.InvariantCulture);
                                }
                                break;
                            case '+':
                                if (String.IsNullOrEmpty(cota1.valor))
                                {
                                    resultadoAcumulado += Double.Parse("0.0", CultureInfo.InvariantCulture);
                                }
                                else
                                {
                                    resultadoAcumulado += Double.Parse(cota1.valor.Replace(',', '.'), CultureInfo.InvariantCulture);
                                }
                                break;
                            case '*':
                                if (String.IsNullOrEmpty(cota1.valor))
                                {
                                    resultadoAcumulado *= Double.Parse("0.0", CultureInfo.InvariantCulture);
                                }
                                else
                                {
                                    resultadoAcumulado *= Double.Parse(cota1.valor.Replace(',', '.'), CultureInfo.InvariantCulture);
                                }
                                break;
                            case '/':
                                if (String.IsNullOrEmpty(cota1.valor))
                                {
                                    resultadoAcumulado /= Double.Parse("0.0", CultureInfo.InvariantCulture);
                                }
                                else
                                {
                                    resultadoAcumulado /= Double.Parse(cota1.valor.Replace(',', '.'), CultureInfo.InvariantCulture);
                                }
                                break;

                            default:
                                break;
                        }
                    }
                }

                // Stored with a dot as the decimal separator whatever the current culture.
                value.Medicion = resultadoAcumulado.ToString().Replace(',', '.');
            }
            catch (Exception e)
            {
                value.Medicion = null;
            }
        }

        /// <summary>
        /// Adds an empty dependents list for value.orden if it has none, the same step the
        /// non-formula branch takes, so formulas can later register against it. Any exception is
        /// printed and ignored.
        /// </summary>
        private void add2Diccionario(ValorCalidad value)
        {
            try
            {
                if (dictValoresFuncion.ContainsKey(value.orden) == false)
                {
                    dictValoresFuncion.Add(value.orden, new List<ValorCalidad>());
                }
            }
            catch (Exception e3)
            {
                System.Console.WriteLine("Encontramos el fallo3");
            }
        }
    }

}
