/*
 * Builds the three quality-check tabs from pending historic measurements and then refreshes the
 * view state. calcularDatosTabs runs calcularDatosPrimerosTabs and calcularDatosTab4 one after the
 * other on the thread pool, then enables the screen, sets column visibility and broadcasts the
 * tab-enable flags. calcularDatosPrimerosTabs groups unvalidated records by frequency and builds
 * one ValorCalidad row per record, mixing configured values from listaValores with the values
 * stored in the record. It evaluates formula values against sibling measurements and records in
 * dictValoresFuncion which formula rows depend on which plain values.
 */
using System.Linq;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using Plugin.Connectivity;
using FendaFen.Portable.Idiomas;
using Xamarin.Forms;
using FendaFen.Portable.Models;
using System;
using System.Globalization;
using FendaFen.Portable.Models.Calidad;
using System.Collections.Generic;
using ZXing.Mobile;
using System.Runtime.InteropServices.ComTypes;
using Telerik.XamarinForms.DataGrid.Commands;
using FendaFen.Portable.Auxiliares;
namespace FendaFen.Portable.ViewModels.Calidad
{
    public partial class CalidadViewModel : BaseModel
    {
        /// <summary>
        /// Being async void, callers cannot await it and exceptions thrown after the first await
        /// are not returned to them; the UI flags below are set only after both computations have
        /// finished.
        /// </summary>
        private async void calcularDatosTabs()
        {
            // The first three tabs must be filled before tab 4 is computed, because the second
            // Task.Run starts only after this one completes.
            await Task.Run(() => { return calcularDatosPrimerosTabs(); });
            await Task.Run(() => { return calcularDatosTab4(); });
            // Only after both lists exist is the content shown, the busy indicator cleared and the
            // buttons re-enabled.
            datosInicialesCargados = true;
            ContenedorDatosVisible = true;
            IsBusy = false;
            BotonesEnable = true;
            // Column visibility is derived from ListaTab1 to ListaTab3, so it must run after
            // calcularDatosPrimerosTabs has assigned them.
            VisibilidadColumnas();
            // The array order is tab 1 to tab 4, and subscribers to "actualizarTabSeleccionado"
            // receive it in that order.
            bool[] tabenable = new bool[] { TabPrimeroEnable, TabSegundoEnable, TabTerceroEnable, TabCuartoEnable };
            MessagingCenter.Send(this, "actualizarTabSeleccionado", tabenable);
        }
        /// <summary>
        /// Hides grid columns that would be empty in every row of a tab, judging each tab on its
        /// own list.
        /// </summary>
        private void VisibilidadColumnas()
        {
            // A tool-name column is shown when at least one row has a name other than "" or the
            // "-" placeholder.
            UtillajeVisible_Tab1 = ListaTab1.Where(f => f.utillajeNombre != "" && f.utillajeNombre != "-").Count() > 0 ? true : false;
            UtillajeVisible_Tab2 = ListaTab2.Where(f => f.utillajeNombre != "" && f.utillajeNombre != "-").Count() > 0 ? true : false;
            UtillajeVisible_Tab3 = ListaTab3.Where(f => f.utillajeNombre != "" && f.utillajeNombre != "-").Count() > 0 ? true : false;

            // The tool serial-number column follows mostrarUtillaje, which
            // calcularDatosPrimerosTabs sets only for rows whose configured tool had serials
            // available.
            NSerieUtillajeVisible_Tab1 = ListaTab1.Where(f => f.mostrarUtillaje == true).Count() > 0 ? true : false;
            NSerieUtillajeVisible_Tab2 = ListaTab2.Where(f => f.mostrarUtillaje == true).Count() > 0 ? true : false;
            NSerieUtillajeVisible_Tab3 = ListaTab3.Where(f => f.mostrarUtillaje == true).Count() > 0 ? true : false;

            // Unlike the columns above, this checks the configured values in listaValores, not the
            // tab rows; tipoFrecuencia 2 is the same case that gives tab titles the measurement
            // wording.
            CantPiezasRevisarVisible = listaValores.Where(f => f.tipoFrecuencia == 2).Count() > 0 ? true : false;
            // The importance column is shown exactly when the pieces-to-check column is.
            ImportanciaCaracteristicaVisible = (CantPiezasRevisarVisible ? true : false);
        }
        #region Get values

        /// <summary>
        /// Returns the constant 1 only so the call fits Task.Run's Func overload; its real output
        /// is the tab lists, flags and titles it assigns.
        /// </summary>
        private int calcularDatosPrimerosTabs()
        {
            // Frequencies sort numerically, so "10" comes after "9", and a non-numeric frecuencia
            // makes int.Parse throw. Grouping keeps the string key, and Take(3) keeps only the
            // three lowest pending frequencies, one per tab.
            var agrupados = listaHistoricoValores.ToList().FindAll(x => x.validada == false).OrderBy(x => int.Parse(x.frecuencia)).GroupBy(x => (x.frecuencia)).Take(3);
            // key[i] is the frequency shown in tab i+1 and is matched against each record further
            // down.
            List<string> key = agrupados.Select(o => o.Key).ToList();
            ObservableCollection<ValorHistoricoCalidad> listacopiaAgrupados = new ObservableCollection<ValorHistoricoCalidad>();
            // Flattens up to three groups into one list in frequency order; with no pending
            // records it stays empty and every tab is hidden at the end.
            if (agrupados.ToList().Count > 0)
            {
                listacopiaAgrupados = new ObservableCollection<ValorHistoricoCalidad>(agrupados.ToList()[0]);
                if (agrupados.ToList().Count > 1)
                {
                    var lista = listacopiaAgrupados.ToList();
                    lista.AddRange(agrupados.ToList()[1]);
                    listacopiaAgrupados = lista.ToObservableCollection();
                    if (agrupados.ToList().Count > 2)
                    {
                        var lista2 = listacopiaAgrupados.ToList();
                        lista2.AddRange(agrupados.ToList()[2]);
                        listacopiaAgrupados = lista2.ToObservableCollection();
                    }
                }
            }
            var listaTab1Aux = new ObservableCollection<ValorCalidad>();
            var listaTab2Aux = new ObservableCollection<ValorCalidad>();
            var listaTab3Aux = new ObservableCollection<ValorCalidad>();
            // Each historic record becomes one row; records from the same frequency end up in the
            // same tab.
            foreach (ValorHistoricoCalidad agrupado in listacopiaAgrupados)
            {
                // The configured value is matched on both the value id and the historic-operation
                // id; records with no match are skipped and produce no row.
                var elegido = listaValores.ToList().Find(p => (p.idOFs_Operaciones_Valor == agrupado.idOFs_Operaciones_Valor) && p.idHistoricoOperaciones == agrupado.idHistorico_operaciones);
                if (elegido == null) continue;
                // Fills the tool's serial list from listaUtillajes, where the tool id is matched
                // against idConsumible.
                if (elegido != null && elegido.utillaje > 0 && listaUtillajes.Count > 0)
                {
                    elegido.serieUtillaje = listaUtillajes.Find(x => x.idConsumible == elegido.utillaje).numSerieLista;
                    elegido.mostrarUtillaje = true;
                }
                var valorMedio = elegido.valorNominal;
                var minimo1 = elegido.toleranciaMin;
                var maximo1 = elegido.toleranciaMax;
                // Nominal and tolerance limits stored in the record override the configured ones.
                // Comma decimals are normalised, so "12,5" parses as 12.5 under the invariant
                // culture.
                if (!String.IsNullOrEmpty(agrupado.vnominal))
                {
                    valorMedio = double.Parse(agrupado.vnominal.Replace(",", "."), CultureInfo.InvariantCulture);
                }
                if (!String.IsNullOrEmpty(agrupado.minimo))
                {
                    minimo1 = double.Parse(agrupado.minimo.Replace(",", "."), CultureInfo.InvariantCulture);
                }
                if (!String.IsNullOrEmpty(agrupado.maximo))
                {
                    maximo1 = double.Parse(agrupado.maximo.Replace(",", "."), CultureInfo.InvariantCulture);
                }
                // Limits and nominal come from the record when present, while configuration such
                // as frequencies, units and formula comes from elegido; the record's measured
                // value, photo, operator and id are taken from agrupado.
                var obj = new ValorCalidad(-1, agrupado.idOFs_Operaciones_Valor, -1, agrupado.idHistorico_operaciones, elegido.orden, elegido.valor, elegido.nombreControl, elegido.nombreTolerancia, elegido.icono, elegido.icono64, valorMedio, minimo1, maximo1, elegido.unidades, elegido.critico, elegido.esFuncion, elegido.funcion, elegido.dejaImagen, elegido.ruta, elegido.utillaje, elegido.utillajeNombre, elegido.frecuencia1_cant, elegido.frecuencia1_porcen1, elegido.frecuencia1_porcen2, elegido.frecuencia2_cant, elegido.frecuencia2_porcen1, elegido.frecuencia2_porcen2, elegido.frecuencia3_cant, elegido.frecuencia3_porcen1, elegido.frecuencia3_porcen2, elegido.frecuencia4_cant, elegido.frecuencia4_porcen1, elegido.frecuencia4_porcen2, elegido.frecuencia5_cant, elegido.frecuencia5_porcen1, elegido.frecuencia5_porcen2, elegido.resto_cant, elegido.resto_porcen1, elegido.resto_porcen2, elegido.cambioOperario_cant, elegido.cambioOperario_porcen1, elegido.cambioOperario_porcen2, agrupado.valor, agrupado.idUtillajeNSerie, agrupado.valorFueraLimites, elegido.tipoValor, elegido.cantidad, agrupado.idOperario, agrupado.foto, agrupado.foto, agrupado.foto64, agrupado.inputarSoloDecimales, elegido.EsCotaActual, agrupado.frecuencia, elegido.tipoFrecuencia, elegido.cantPiezasRevisar, elegido.importanciaCaracteristica, elegido.desdeMaquina, elegido.idVariableMaquina, elegido.valorVariable, agrupado.id, elegido.ordenOperacion);
                // A value read from a machine and not yet validated starts with the machine
                // reading as its measurement.
                if (obj.desdeMaquina == true && obj.validada == false) obj.Medicion = obj.valorVariable.Replace(',', '.');
                // Si el valor es función calcularlo
                if (obj.esFuncion)
                {
                    // Only text beginning with '=' is treated as a formula; any other text in a
                    // formula value leaves the measurement null.
                    if (obj.funcion.Length > 0 && obj.funcion[0] == '=')
                    {
                        try
                        {
                            //Calcular la función
                            double total = 0;
                            List<String> separador = new List<string>();
                            // Each match is a run of operator-class characters followed by digits.
                            // Taking "#3+#5", the tokens are "#3" and "+#5", where '#' marks a
                            // reference to the value whose orden is the following number. Empty
                            // matches are dropped below.
                            String regex = $"([+#-\\/\\*]*)(\\d*)";
                            var stringSplit = System.Text.RegularExpressions.Regex.Matches(obj.funcion.Substring(1), regex);
                            foreach (var item in stringSplit)
                            {
                                if (!String.IsNullOrEmpty(item.ToString()))
                                {
                                    separador.Add(item.ToString());
                                }
                            }
                            // Evaluation is strictly left to right with no precedence. "#1+#2*2"
                            // with values 3 and 4 gives (3+4)*2 = 14.
                            for (int i = 0; i < separador.Count; i++)
                            {
                                if (i == 0)
                                {
                                    var ow = separador[i];
                                    // The first token is the starting total: either a referenced
                                    // value or a literal number.
                                    if (ow[0] == '#')
                                    {
                                        //Cogemos de la string actual
                                        var temp = ow.ToString().Substring(1);
                                        int cota1aBuscar = int.Parse(temp.ToString());
                                        // Apunto la medida en la lista de ValoresFuncion
                                        try {
                                            // Registers this formula row as a dependant of the
                                            // referenced value, but only when that orden already
                                            // has a key, that is, when its plain value has already
                                            // been registered.
                                            if (dictValoresFuncion.ContainsKey(cota1aBuscar) && !dictValoresFuncion[cota1aBuscar].Contains(obj))
                                            {
                                                dictValoresFuncion[cota1aBuscar].Add(obj);
                                            }
                                        }catch(Exception e) { Console.WriteLine("Encontramos el fallo1"); }
                                        // A reference resolves through the configured value with
                                        // that orden to the historic record of the same operation
                                        // and the same frecuencia as the current record, so
                                        // formulas combine measurements of the same piece.
                                        var cota1 = listaValores.ToList().Find(p => p.orden == cota1aBuscar);
                                        var cota2 = listaHistoricoValores.ToList().Find(x => (x.idHistorico_operaciones == cota1.idHistoricoOperaciones && x.idOFs_Operaciones_Valor == cota1.idOFs_Operaciones_Valor && x.frecuencia == agrupado.frecuencia));
                                        // A referenced value that has not been measured yet counts
                                        // as 0.
                                        if (!String.IsNullOrEmpty(cota2.valor))
                                        {
                                            total = double.Parse(cota2.valor.Replace(',', '.'), CultureInfo.InvariantCulture);
                                        }
                                        else
                                        {
                                            total = 0;
                                        }
                                    }
                                    else
                                    {
                                        //Si no es Cota usar el propio número
                                        total = double.Parse(ow.Replace(",", "."), CultureInfo.InvariantCulture);
                                    }
                                }
                                else
                                {
                                    // Later tokens carry their operator as the first character and
                                    // the operand after it.
                                    var operacion = separador[i];
                                    char contadorAnterior = operacion[0];
                                    var temp2 = operacion.ToString().Substring(1);
                                    int cota1aBuscar = 0;
                                    double cota2double = 0;
                                    // A '#' after the operator means the operand is another
                                    // value's measurement, resolved exactly as for the first
                                    // token.
                                    if (temp2[0] == '#')
                                    {
                                        cota1aBuscar = int.Parse(temp2.ToString().Substring(1));
                                        var cota1 = listaValores.ToList().Find(p => p.orden == cota1aBuscar);
                                        var cota2 = listaHistoricoValores.ToList().Find(x => (x.idHistorico_operaciones == cota1.idHistoricoOperaciones && x.idOFs_Operaciones_Valor == cota1.idOFs_Operaciones_Valor && x.frecuencia == agrupado.frecuencia));
                                        if (String.IsNullOrEmpty(cota2.valor))
                                        {
                                            cota2double = 0;
                                        }
                                        else
                                        {
                                            cota2double = double.Parse(cota2.valor.Replace(',', '.'), CultureInfo.InvariantCulture);
                                        }
                                    }
                                    else
                                    {
                                        // -1 marks a literal operand, so nothing is registered in
                                        // dictValoresFuncion for it.
                                        cota1aBuscar = -1;
                                        cota2double = double.Parse(temp2.Replace(",", "."), CultureInfo.InvariantCulture);
                                    }
                                    try {
                                        // Records the dependency for references in any position,
                                        // with the same existing-key and no-duplicate rules as for
                                        // the first token.
                                        if (cota1aBuscar != -1 && dictValoresFuncion.ContainsKey(cota1aBuscar) && !dictValoresFuncion[cota1aBuscar].Contains(obj))
                                    {
                                        dictValoresFuncion[cota1aBuscar].Add(obj);
                                    }
                                }catch(Exception e) { Console.WriteLine("Encontramos el fallo2"); }

                                    // Any operator character other than these four leaves the
                                    // total unchanged.
                                    switch (contadorAnterior)
                                    {
                                        case '-':
                                            total = total - cota2double;

                                            break;
                                        case '+':
                                            total = total + cota2double;
                                            break;
                                        case '*':
                                            total = total * cota2double;
                                            break;
                                        case '/':
                                            // Double division does not throw: dividing by an
                                            // unmeasured reference (0) yields infinity or NaN
                                            // rather than reaching the catch.
                                            total = total / cota2double;
                                            break;
                                        default:
                                            break;
                                    }
                                }
                            }

                            // total.ToString follows the current culture, so a comma decimal
                            // separator is turned back into a dot; 12.5 printed as "12,5" is
                            // stored as "12.5".
                            obj.Medicion = total.ToString().Replace(",", ".");
                        }
                        catch (Exception e)
                        {
                            // Any parse or lookup failure while evaluating leaves the measurement
                            // empty instead of stopping the whole tab build.
                            obj.Medicion = null;
                        }
                    }
                    else
                    {
                        // A formula without the leading '=' cannot be evaluated and gets no
                        // measurement.
                        obj.Medicion = null;
                    }
                }
                else
                {
                    try {
                        // Plain values create an empty dependant list under their orden, which
                        // later formula rows then join.
                        if (!dictValoresFuncion.ContainsKey(obj.orden))
                    {
                        dictValoresFuncion.Add(obj.orden, new List<ValorCalidad>());
                    }
                    }catch(Exception e) { Console.WriteLine("Encontramos el fallo3"); }
                    }
                obj.serieUtillaje = elegido.serieUtillaje;
                if (elegido.mostrarUtillaje)
                {
                    obj.mostrarUtillaje = true;
                }
                // idUtillajeNSerie -1 means no serial has been chosen, so selectedIndex is left at
                // its default.
                if (obj.idUtillajeNSerie != -1)//Si no tiene utillaje no hay serie
                {
                    obj.selectedIndex = obj.serieUtillaje.IndexOf(obj.serieUtillaje.ToList().Find(p => p.id == obj.idUtillajeNSerie));
                }
                // Tabs 2 and 3 are filled only when PermitirValidarTodasCalidad is false;
                // otherwise records from the second and third frequencies get no row. key[1] and
                // key[2] are reached only when a record's frequency differs from the earlier keys,
                // so those indexes exist. The title is rewritten by every record in the group, and
                // the last one wins.
                if (agrupado.frecuencia == key[0])
                {
                    listaTab1Aux.Add(obj);
                    PrimerTabVisible = true;
                    TabPrimeroEnable = true;
                    // The title reads piece frequency over quantity; for frequency "5" and
                    // quantity 20 it is Pieza followed by "5/20".
                    PrimerTabTitulo = LangFile.Pieza + " " + agrupado.frecuencia + "/" + elegido.cantidad;
                    if (elegido.tipoFrecuencia == 2) PrimerTabTitulo = LangFile.medicion + " " + agrupado.frecuencia;
                }
                else if (agrupado.frecuencia == key[1] && !PermitirValidarTodasCalidad)
                {
                    listaTab2Aux.Add(obj);
                    SegundoTabVisible = true;
                    TabSegundoEnable = true;
                    SegundoTabTitulo = LangFile.Pieza + " " + agrupado.frecuencia + "/" + elegido.cantidad;
                    if (elegido.tipoFrecuencia == 2) SegundoTabTitulo = LangFile.medicion + " " + agrupado.frecuencia;
                }
                else if (!PermitirValidarTodasCalidad && agrupado.frecuencia == key[2])
                {
                    listaTab3Aux.Add(obj);
                    TercerTabVisible = true;
                    TabTerceroEnable = true;
                    TercerTabTitulo = LangFile.Pieza + " " + agrupado.frecuencia + "/" + elegido.cantidad;
                    if (elegido.tipoFrecuencia == 2) TercerTabTitulo = LangFile.medicion + " " + agrupado.frecuencia;
                }
            }
            // Rows are ordered by orden for display, whatever order the frequency groups produced
            // them in.
            listaTab1Aux = new ObservableCollection<ValorCalidad>(listaTab1Aux.OrderBy(p => p.orden));
            listaTab2Aux = new ObservableCollection<ValorCalidad>(listaTab2Aux.OrderBy(p => p.orden));
            listaTab3Aux = new ObservableCollection<ValorCalidad>(listaTab3Aux.OrderBy(p => p.orden));
            // The loop only ever sets these flags to true, so tabs that got no rows are explicitly
            // hidden and disabled here.
            if (listaTab1Aux.Count == 0) { PrimerTabVisible = false; TabPrimeroEnable = false; }
            if (listaTab2Aux.Count == 0) { SegundoTabVisible = false; TabSegundoEnable = false; }
            if (listaTab3Aux.Count == 0) { TercerTabVisible = false; TabTerceroEnable = false; }
            // The bound lists are replaced only once they are complete and sorted, so observers
            // see each tab change only once.
            ListaTab1 = listaTab1Aux;
            ListaTab2 = listaTab2Aux;
            ListaTab3 = listaTab3Aux;
            // The constant result only gives Task.Run a value to return.
            return 1;
        }
        #endregion
    }
}
