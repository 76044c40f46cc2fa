/*
 * Builds the three frequency tabs of the quality screen from the unvalidated measurement history.
 * It uses either the current history list or, when the all-cotas toggle is on, the full history,
 * which is fetched once from the quality service and cached. Each history entry is joined with its
 * cota definition, overridden with the recorded nominal and tolerances, evaluated if it is a '='
 * formula over other cotas, and placed in the tab that matches its frequency. Formula cotas
 * register themselves in dictValoresFuncion under each cota they reference. Results reach the view
 * through ListaTab1, ListaTab2 and ListaTab3, the tab flags and titles, and a MessagingCenter
 * message; a bool-to-GridLength converter for column widths is defined alongside.
 */
using FendaFen.Portable.Auxiliares;
using FendaFen.Portable.Idiomas;
using FendaFen.Portable.Models;
using FendaFen.Portable.Models.Calidad;
using FendaFen.Portable.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Input;
using Xamarin.Forms;

namespace FendaFen.Portable.ViewModels.Calidad
{
    public partial class CalidadViewModel : BaseModel
    {
        /// <summary>
        /// Cargar Todas las Cotas posibles, a mostrar en los 3 tabs
        /// </summary>
        public async void CargarTodasCotasCalidad()
        {
            // Being async void, callers cannot await this method; it returns to them at the first
            // service call and finishes on the continuation.
            try
            {
                // IsBusy stays true until the end of the try block or until the catch clears it.
                IsBusy = true;

                // Each call switches between the current list and the full history. The switch
                // happens before any work, so it stays switched even if loading then fails.
                TodasCotasSeleccionado = !TodasCotasSeleccionado;

                ObservableCollection<ValorCalidad> listaAMostrar1 = new ObservableCollection<ValorCalidad>();
                ObservableCollection<ValorCalidad> listaAMostrar2 = new ObservableCollection<ValorCalidad>();
                ObservableCollection<ValorCalidad> listaAMostrar3 = new ObservableCollection<ValorCalidad>();

                // The full definitions and full history are fetched only on the first call and
                // reused afterwards; a null result for the definitions becomes an empty
                // collection.
                if (cotasCalidadTodas == null)
                {
                    ObservableCollection<ValorCalidad> aux = await _calidadService.Get_TodosValoresCalidad(maquinaActual.idOperacion);
                    if (aux != null)
                    {
                        cotasCalidadTodas = aux;
                    }
                    else
                    {
                        cotasCalidadTodas = new ObservableCollection<ValorCalidad>();
                    }

                    // Keyed by operation and machine serial number, and only read when the toggle
                    // is on.
                    listaHistoricoValoresTodos = await _calidadService.CargarTodosHistoricoValoresCalidad(maquinaActual.idOperacion, maquinaActual.numeroSerieHP);
                }

                // Frequencies are numeric strings. Sorting by int.Parse before GroupBy keeps the
                // groups in numeric order ("2" before "10"), and Take(3) keeps the three lowest
                // pending frequencies, one per tab. A non-numeric frequency throws and ends in the
                // outer catch.
                var agrupados = listaHistoricoValores.ToList().FindAll(x => x.validada == false).OrderBy(x => int.Parse(x.frecuencia)).GroupBy(x => x.frecuencia).Take(3);
                // The tab keys always come from the current list, even in full mode, so
                // full-history entries whose frequency is not among these keys are dropped when
                // the tabs are filled.
                List<string> InicialesFrecuencias = agrupados.Select(o => o.Key).ToList();
                if (TodasCotasSeleccionado)
                {
                    agrupados = listaHistoricoValoresTodos.ToList().FindAll(x => x.validada == false).OrderBy(x => int.Parse(x.frecuencia)).GroupBy(x => x.frecuencia).Take(3);
                }

                ObservableCollection<ValorHistoricoCalidad> agrupadosDef = new ObservableCollection<ValorHistoricoCalidad>();
                // agrupados is a deferred query that runs again on each ToList. This loop flattens
                // its groups in frequency order: groups "1" (2 entries) and "3" (1 entry) give 3
                // entries, those of "1" first.
                for (int i = 0; i < agrupados.ToList().Count; i++)
                {
                    List<ValorHistoricoCalidad> auxiliar = agrupadosDef.ToList();
                    auxiliar.AddRange(agrupados.ToList()[i]);
                    agrupadosDef = auxiliar.ToObservableCollection();
                }


                foreach (ValorHistoricoCalidad agrupado in agrupadosDef)
                {
                    // Joins the history entry to its cota definition by both the operation value
                    // id and the history operation id.
                    ValorCalidad elegido = cotasCalidadTodas.ToList().Find(p => p.idOFs_Operaciones_Valor == agrupado.idOFs_Operaciones_Valor && p.idHistoricoOperaciones == agrupado.idHistorico_operaciones);
                    // For cotas tied to a tool, the serial-number list of the matching consumable
                    // is attached and the tool picker is shown.
                    if (elegido != null && elegido.utillaje > 0 && listaUtillajes.Count > 0)
                    {
                        elegido.serieUtillaje = listaUtillajes.Find(x => x.idConsumible == elegido.utillaje).numSerieLista;
                        elegido.mostrarUtillaje = true;
                    }

                    // History entries with no matching definition are skipped and never shown.
                    if (elegido == null)
                    {
                        continue;
                    }

                    // Nominal and tolerances default to the definition but are overridden by
                    // non-empty values recorded in history. Commas become dots before invariant
                    // parsing, so "12,5" reads as 12.5.
                    double vn = elegido.valorNominal;
                    double min = elegido.toleranciaMin;
                    double max = elegido.toleranciaMax;

                    if (!string.IsNullOrEmpty(agrupado.vnominal))
                    {
                        vn = double.Parse(agrupado.vnominal.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
                    }
                    if (!string.IsNullOrEmpty(agrupado.minimo))
                    {
                        min = double.Parse(agrupado.minimo.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
                    }
                    if (!string.IsNullOrEmpty(agrupado.maximo))
                    {
                        max = double.Parse(agrupado.maximo.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
                    }

                    // The displayed item merges fields from the definition (names, icons,
                    // frequency rules, function) with recorded ones from the history entry (value,
                    // tool serial, out-of-limits flag, operator, photo, frequency, id).
                    ValorCalidad nuevo = new ValorCalidad(-1, agrupado.idOFs_Operaciones_Valor, -1, agrupado.idHistorico_operaciones, elegido.orden, elegido.valor, elegido.nombreControl,
                        elegido.nombreTolerancia, elegido.icono, elegido.icono64, vn, min, max, elegido.unidades, elegido.critico, elegido.esFuncion, elegido.funcion, elegido.dejaImagen,
                        elegido.ruta, elegido.utillaje, elegido.utillajeNombre, elegido.frecuencia1_cant, elegido.frecuencia1_porcen1,
                     elegido.frecuencia1_porcen2, elegido.frecuencia2_cant, elegido.frecuencia2_porcen1, elegido.frecuencia2_porcen2, elegido.frecuencia3_cant,
                     elegido.frecuencia3_porcen1, elegido.frecuencia3_porcen2, elegido.frecuencia4_cant, elegido.frecuencia4_porcen1,
                     elegido.frecuencia4_porcen2, elegido.frecuencia5_cant, elegido.frecuencia5_porcen1, elegido.frecuencia5_porcen2, elegido.resto_cant,
                     elegido.resto_porcen1, elegido.resto_porcen2, elegido.cambioOperario_cant, elegido.cambioOperario_porcen1,
                     elegido.cambioOperario_porcen2, agrupado.valor, agrupado.idUtillajeNSerie, agrupado.valorFueraLimites, elegido.tipoValor, elegido.cantidad, agrupado.idOperario,
                     agrupado.foto, agrupado.foto, agrupado.foto64, agrupado.inputarSoloDecimales, elegido.EsCotaActual, agrupado.frecuencia, elegido.tipoFrecuencia, elegido.cantPiezasRevisar,
                     elegido.importanciaCaracteristica, elegido.desdeMaquina, elegido.idVariableMaquina, elegido.valorVariable, agrupado.id, elegido.ordenOperacion);

                    // Unvalidated cotas fed by the machine show the machine variable's value as
                    // their measurement.
                    if (nuevo.desdeMaquina && !nuevo.validada)
                    {
                        nuevo.Medicion = nuevo.valorVariable.Replace(',', '.');
                    }


                    if (nuevo.esFuncion)
                    {
                        // Only formulas starting with '=' are evaluated; any other function text
                        // leaves Medicion null.
                        if (nuevo.funcion.Length > 0 && nuevo.funcion[0] == '=')
                        {
                            //Aplicaremos el algoritmo
                            /*Lo primero guardaremos los operandos y operadores de la funcion,
                             * separados mediante una expresion regular*/
                            try
                            {
                                double result = 0;
                                List<string> operadoresYoperandos = new List<string>();

                                // Each match is a run of characters from the class ('+' plus the
                                // range '#' through '/', which takes in '#', '*', '-' and '/')
                                // followed by digits, and empty matches are dropped. For
                                // "=#3+#4*2" the tokens are "#3", "+#4" and "*2".
                                string exp = "([+#-\\/\\*]*)(\\d*)";
                                MatchCollection coincidencias = Regex.Matches(nuevo.funcion.Substring(1), exp);

                                foreach (Match coincidencia in coincidencias)
                                {
                                    if (!string.IsNullOrEmpty(coincidencia.Value))
                                    {
                                        operadoresYoperandos.Add(coincidencia.Value);
                                    }
                                }


                                //Realizamos la operacion :

                                for (int i = 0; i < operadoresYoperandos.Count; i++)
                                {
                                    // Tokens are applied strictly left to right with no
                                    // precedence. With #3 = 1.5 and #4 = 2, "#3+#4*2" gives (1.5 +
                                    // 2) * 2 = 7, not 5.5.
                                    if (i == 0)//Cuando sea de la primera pieza directamente sera la pura suma del operando
                                    {
                                        string operandoAux = operadoresYoperandos[i];
                                        if (operandoAux[0] == '#') //Caso de que sea una cota-
                                        {

                                            // In a token like "#n", n is the orden of the
                                            // referenced cota in listaValores.
                                            var orden = operandoAux.ToString().Substring(1);
                                            int cota1ABuscar = int.Parse(orden.ToString());
                                            try
                                            {
                                                // The formula is listed as a dependent of the
                                                // referenced cota only if that cota's key already
                                                // exists, which the non-function branch adds when it
                                                // reaches that cota; Contains keeps the formula from
                                                // being listed twice.
                                                if (dictValoresFuncion.ContainsKey(cota1ABuscar))
                                                {
                                                    if (!dictValoresFuncion[cota1ABuscar].Contains(nuevo))
                                                    {
                                                        dictValoresFuncion[cota1ABuscar].Add(nuevo);
                                                    }
                                                }
                                            }
                                            catch (Exception)
                                            {
                                                System.Console.WriteLine("Encontramos el fallo1");
                                            }

                                            // The referenced cota's value is read from the current
                                            // history list for this entry's frequency, so a
                                            // formula in tab 2 uses tab 2's measurements. A
                                            // missing cota or history entry throws and leaves
                                            // Medicion null.
                                            ValorCalidad cota1Aux = listaValores.ToList().Find(p => p.orden == cota1ABuscar);
                                            ValorHistoricoCalidad aux = listaHistoricoValores.ToList().Find(x => x.idHistorico_operaciones == cota1Aux.idHistoricoOperaciones &&
                                            x.idOFs_Operaciones_Valor == cota1Aux.idOFs_Operaciones_Valor && x.frecuencia == agrupado.frecuencia);
                                            if (!string.IsNullOrEmpty(aux.valor))
                                            {
                                                result = double.Parse(aux.valor.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);

                                            }
                                            else
                                            {
                                                result = 0; //si todavia no ha sido medida valdra 0
                                            }
                                        }
                                        else //El caso de que sea un operando
                                        {
                                            // A plain number as the first token becomes the
                                            // starting value.
                                            result = double.Parse(operandoAux.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
                                        }
                                    }
                                    else
                                    {
                                        //Realizamos la operacion que toca
                                        string operadorOperando = operadoresYoperandos[i];

                                        // The first character is the operator, and the rest is the
                                        // operand: a "#n" reference or a number.
                                        char operador = operadorOperando[0];
                                        string auxValor = operadorOperando.ToString().Substring(1);
                                        int cota1ABuscar = 0;


                                        double operandoOoperadoraAuxiliar = 0;
                                        if (auxValor[0] == '#') //Caso de que sea una cota-
                                        {
                                            cota1ABuscar = int.Parse(auxValor.ToString().Substring(1));
                                            ValorCalidad cota1Aux = listaValores.ToList().Find(p => p.orden == cota1ABuscar);
                                            ValorHistoricoCalidad aux = listaHistoricoValores.ToList().Find(x => x.idHistorico_operaciones == cota1Aux.idHistoricoOperaciones &&
                                                x.idOFs_Operaciones_Valor == cota1Aux.idOFs_Operaciones_Valor && x.frecuencia == agrupado.frecuencia);
                                            if (string.IsNullOrEmpty(aux.valor))
                                            {
                                                operandoOoperadoraAuxiliar = 0; //si todavia no ha sido medida valdra 0
                                            }
                                            else
                                            {
                                                operandoOoperadoraAuxiliar = double.Parse(aux.valor.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
                                            }
                                        }
                                        else
                                        {
                                            // -1 marks a literal so that no dependency is
                                            // registered for it.
                                            cota1ABuscar = -1;
                                            operandoOoperadoraAuxiliar = double.Parse(auxValor.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
                                        }

                                        try
                                        {
                                            if (cota1ABuscar != -1 && dictValoresFuncion.ContainsKey(cota1ABuscar))
                                            {
                                                if (!dictValoresFuncion[cota1ABuscar].Contains(nuevo))
                                                {
                                                    dictValoresFuncion[cota1ABuscar].Add(nuevo);
                                                }
                                            }
                                        }
                                        catch (Exception)
                                        {
                                            System.Console.WriteLine("Encontramos el fallo2");

                                        }

                                        // Unknown operator characters are ignored. Division by
                                        // zero in double arithmetic, including by an unmeasured
                                        // cota counted as 0, gives infinity or NaN rather than an
                                        // exception.
                                        switch (operador)
                                        {
                                            case '-':
                                                result -= operandoOoperadoraAuxiliar;
                                                break;
                                            case '+':
                                                result += operandoOoperadoraAuxiliar;
                                                break;
                                            case '*':
                                                result *= operandoOoperadoraAuxiliar;
                                                break;
                                            case '/':
                                                result /= operandoOoperadoraAuxiliar;
                                                break;
                                            default:
                                                break;
                                        }
                                    }
                                }

                                // result.ToString uses the current culture, so a comma decimal
                                // separator is turned into a dot, as with the other measurements.
                                nuevo.Medicion = result.ToString().Replace(',', '.');
                            }
                            catch (Exception)
                            {
                                // Any parse or lookup failure in the formula leaves the cota
                                // without a measurement instead of stopping the load.
                                nuevo.Medicion = null;
                            }
                        }
                        else
                        {
                            nuevo.Medicion = null;
                        }
                    }
                    else
                    {
                        //Ahora vamos a meter todos aquellos que tengan esa cota, en una lista de dependientes, para mas adelante todos aquellos que esten
                        //ahí que actualicen su valor en caso de cambiarlo
                        try
                        {
                            // Non-function cotas get an empty dependents list keyed by orden,
                            // which formulas processed after them fill in.
                            if (!dictValoresFuncion.ContainsKey(nuevo.orden))
                            {
                                dictValoresFuncion.Add(nuevo.orden, new List<ValorCalidad>());
                            }
                        }
                        catch (Exception)
                        {
                            System.Console.WriteLine("Encontramos el fallo3");
                        }
                    }
                    // The tool serial list and picker visibility are carried over from the
                    // definition, where the tool branch above set them.
                    nuevo.serieUtillaje = elegido.serieUtillaje;
                    if (elegido.mostrarUtillaje)
                    {
                        nuevo.mostrarUtillaje = true;
                    }

                    // Preselects the recorded tool serial in the picker by its position in
                    // serieUtillaje.
                    if(nuevo.idUtillajeNSerie != -1)
                    {
                        nuevo.selectedIndex = nuevo.serieUtillaje.IndexOf(nuevo.serieUtillaje.ToList().Find(p => p.id == nuevo.idUtillajeNSerie));
                    }
                 

                    // Overrides the EsCotaActual copied from the definition: it is true only for
                    // entries of the machine's current history operation.
                    if (nuevo.idHistoricoOperaciones == maquinaActual.idHistoricoOperaciones)
                    {
                        nuevo.EsCotaActual = true;
                    }
                    else
                    {
                        nuevo.EsCotaActual = false;
                    }
                    // The frequency's position among the three keys picks the tab. Titles are
                    // rewritten for each item, so the last item's cantidad and tipoFrecuencia
                    // decide them. With frequency "2" and cantidad 5 the title reads Pieza 2/5,
                    // and tipoFrecuencia 2 shows medicion 2 instead.
                    if (InicialesFrecuencias.Count >= 1 && agrupado.frecuencia == InicialesFrecuencias[0])
                    {

                        listaAMostrar1.Add(nuevo);
                        PrimerTabVisible = true;
                        TabPrimeroEnable = true;

                        PrimerTabTitulo = LangFile.Pieza + " " + agrupado.frecuencia + "/" + elegido.cantidad.ToString();

                        if (elegido.tipoFrecuencia == 2)
                        {
                            PrimerTabTitulo = LangFile.medicion + " " + agrupado.frecuencia;
                        }


                    }
                    else if (InicialesFrecuencias.Count >= 2 && agrupado.frecuencia == InicialesFrecuencias[1])
                    {
                        listaAMostrar2.Add(nuevo);
                        SegundoTabVisible = true;
                        TabSegundoEnable = true;

                        SegundoTabTitulo = LangFile.Pieza + " " + agrupado.frecuencia + "/" + elegido.cantidad.ToString();

                        if (elegido.tipoFrecuencia == 2)
                        {
                            SegundoTabTitulo = LangFile.medicion + " " + agrupado.frecuencia;
                        }
                    }
                    else if (InicialesFrecuencias.Count >= 3 && agrupado.frecuencia == InicialesFrecuencias[2])
                    {
                        listaAMostrar3.Add(nuevo);
                        TercerTabVisible = true;
                        TabTerceroEnable = true;


                        TercerTabTitulo = LangFile.Pieza + " " + agrupado.frecuencia + "/" + elegido.cantidad.ToString();

                        if (elegido.tipoFrecuencia == 2)
                        {
                            TercerTabTitulo = LangFile.medicion + " " + agrupado.frecuencia;
                        }
                    }


                }

                // Items are ordered by operation order, then by cota orden.
                List<ValorCalidad> listaOrdenada1 = listaAMostrar1.OrderBy(p => p.ordenOperacion).ThenBy(p => p.orden).ToList();
                List<ValorCalidad> listaOrdenada2 = listaAMostrar2.OrderBy(p => p.ordenOperacion).ThenBy(p => p.orden).ToList();
                List<ValorCalidad> listaOrdenada3 = listaAMostrar3.OrderBy(p => p.ordenOperacion).ThenBy(p => p.orden).ToList();

                // Visibility is only switched on while items are added, so empty tabs are switched
                // off here to clear state left by an earlier call.
                if (listaAMostrar1.Count == 0)
                {
                    PrimerTabVisible = false;
                    TabPrimeroEnable = false;
                }
                if (listaAMostrar2.Count == 0)
                {
                    SegundoTabVisible = false;
                    TabSegundoEnable = false;
                }
                if (listaAMostrar3.Count == 0)
                {
                    TercerTabVisible = false;
                    TabTerceroEnable = false;
                }
                // The bound tab lists are replaced with new collections rather than filled in
                // place.
                ListaTab1 = new ObservableCollection<ValorCalidad>(listaOrdenada1);
                ListaTab2 = new ObservableCollection<ValorCalidad>(listaOrdenada2);
                ListaTab3 = new ObservableCollection<ValorCalidad>(listaOrdenada3);

                // The fourth flag is sent unchanged, since this method never sets it. Subscribers
                // to "actualizarTabSeleccionado" get one flag per tab to choose the selected tab.
                bool[] idFrecuenciasMostrar = new bool[4] { TabPrimeroEnable, TabSegundoEnable, TabTerceroEnable, TabCuartoEnable };

                //Enviamos un mensaje para cambiar el tab seleccionado en el stackLayout(idFrecuenciaMostrar[0] = 1a frecuencia
                // [1]= 2a frecuencia ..)
                MessagingCenter.Send(this, "actualizarTabSeleccionado", idFrecuenciasMostrar);

                IsBusy = false;
            }
            catch (Exception)
            {
                // Errors are swallowed: IsBusy is cleared, but the tabs, titles and switched
                // toggle keep whatever was set before the failure.
                IsBusy = false;
            }
        }

    
    }
    /// <summary>
    /// Maps a bool to a grid column width: true gives a 15-star share of the space, and false gives
    /// zero width, which hides the column. A value that is not a bool makes the cast throw.
    /// </summary>
    public class convertirGridLengthColumnas : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return (bool)value ? new GridLength(15, GridUnitType.Star) : new GridLength(0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // One-way only: binding a value back from the view throws.
            throw new NotImplementedException();
        }
    }

}
