/*
 * Builds the dimension list shown in the first tab by merging the operator's recorded history
 * values with the dimension definitions fetched from the quality service. CargarTodasCotasCalidad
 * switches between showing only unvalidated history records and all of them, and keeps only the
 * records at each dimension's highest frequency. Each kept record becomes a ValorCalidad whose
 * nominal and tolerances come from the history record when present. Along the way it evaluates '='
 * formulas that reference other dimensions by their orden and records those links in the shared
 * dictValoresFuncion, keyed by the referenced orden. It reads maquinaActual,
 * listaHistoricoValores, listaValores, listaUtillajes and the cached cotasCalidadTodas, and
 * publishes its result only through ListaTab1.
 */
using FendaFen.Portable.Auxiliares;
using FendaFen.Portable.Models;
using FendaFen.Portable.Models.Calidad;
using FendaFen.Portable.Services;
using Plugin.LocalNotifications;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.InteropServices.ComTypes;
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace FendaFen.Portable.ViewModels.Calidad
{
    public partial class CalidadTiempoViewModel : BaseModel
    {
        /// <summary>
        /// Declared async void, so callers cannot await it or observe its exceptions. Every failure
        /// ends in the outer catch, which only clears IsBusy. Each call flips
        /// TodasCotasSeleccionado, so two calls in a row return to the original filter.
        /// </summary>
        public async void CargarTodasCotasCalidad()
        {
            try
            {
                IsBusy = true;
                // The flag is flipped before any work and is not restored on failure. Its new
                // value decides below whether validated history records are included.
                TodasCotasSeleccionado = !TodasCotasSeleccionado;


                // Collects only the records that pass the latest-frequency test at the end of the
                // loop. It is sorted before being assigned to ListaTab1.
                ObservableCollection<ValorCalidad> listaAMostrar = new ObservableCollection<ValorCalidad>();

                // The full definition list is fetched once and then reused by later calls. A null
                // service result becomes an empty collection, so the lookup below finds no
                // definition and skips every record instead of throwing.
                if (cotasCalidadTodas == null)
                {
                    cotasCalidadTodas = await _calidadService.Get_TodosValoresCalidad(maquinaActual.idOperacion) ?? new ObservableCollection<ValorCalidad>();
                }
                // Default view: only unvalidated records, sorted numerically by frecuencia (so
                // "10" comes after "2") and grouped by dimension id. GroupBy keeps items in that
                // sorted order and orders groups by first appearance. The query is deferred and is
                // re-run on every enumeration below. A non-numeric frecuencia makes int.Parse
                // throw into the outer catch.
                var listaOrdenada = (from x in listaHistoricoValores.ToList().FindAll(x=> x.validada == false) orderby int.Parse(x.frecuencia) select x).GroupBy(x => x.idOFs_Operaciones_Valor);
                //si seleccionamos todas también cargamos los anteriores
                if (TodasCotasSeleccionado)
                {
                    // With the toggle on, validated records are included too. Ordering and
                    // grouping are unchanged.
                    listaOrdenada = (from x in listaHistoricoValores.ToList() orderby int.Parse(x.frecuencia) select x).GroupBy(x => x.idOFs_Operaciones_Valor);
                }

                //diccionario con clave idoflink y valor frecuencia
                Dictionary<int, int> dictAux = new Dictionary<int, int>();

                // contador indexes the groups in step with the keys, because both come from
                // enumerating the same grouping in the same order.
                int contador = 0;
                // Ends as the highest per-dimension maximum frequency among dimensions that still
                // have an unvalidated record. It stays 0 if there are none.
                int mayorFrecuencia = 0;
                foreach (int idoflink in (from o in listaOrdenada select o.Key).ToList())
                {
                    // Maximum frequency inside this dimension's group. Example: frequencies "1",
                    // "3" and "2" give 3, later stored as dictAux[key] = 3. In the all-records
                    // view, validated records also count toward this maximum.
                    int frecuenciaActual = Convert.ToInt32((from x in (from o in listaOrdenada select o).ToList()[contador]
                                                            orderby x.frecuencia
                                                            select x).Max(x=> Convert.ToInt32(x.frecuencia)));

                    if(frecuenciaActual > mayorFrecuencia )
                    {
                        // A group raises mayorFrecuencia only if its dimension has at least one
                        // unvalidated record. In the all-records view, a dimension whose records
                        // are all validated is ignored here.
                        if ((from f in listaHistoricoValores where Convert.ToInt32(f.idOFs_Operaciones_Valor) == idoflink && !f.validada select f).Count() > 0 )
                        {
                            mayorFrecuencia = frecuenciaActual;
                        }
                    }
                    
                    // Add cannot hit a duplicate key, because group keys are unique.
                    dictAux.Add(idoflink, frecuenciaActual);
                    contador++;
                }


                // Stays empty when no history records pass the filter; the per-record loop then
                // does nothing and ListaTab1 becomes an empty list.
                ObservableCollection<ValorHistoricoCalidad> listaAMostrarOperario = new ObservableCollection<ValorHistoricoCalidad>();

                if(listaOrdenada.ToList().Count > 0)
                {
                    
                    listaAMostrarOperario = new ObservableCollection<ValorHistoricoCalidad>();

                    // Flattens the groups back into one list, dimension by dimension, each in
                    // ascending frequency. This is the order in which records are processed below,
                    // which decides which formula dimensions can register in dictValoresFuncion.
                    foreach (var listaMasLeida in listaOrdenada.ToList())
                    {
                        var newList = listaAMostrarOperario.ToList();
                        newList.AddRange(listaMasLeida);
                        listaAMostrarOperario = newList.ToObservableCollection();
                    }
                }


                // Each history record is matched to its definition, rebuilt as a ValorCalidad,
                // optionally computed from a formula, and then kept only if it is at its
                // dimension's top frequency.
                foreach (var agrupado in listaAMostrarOperario)  //foreach valores operario
                {
                    //agregamos el valor a la lista que trae del servidor
                    var cotaAuxiliar = cotasCalidadTodas.ToList().Find(p => (p.idOFs_Operaciones_Valor == agrupado.idOFs_Operaciones_Valor) && (p.idHistoricoOperaciones == agrupado.idHistorico_operaciones));
                    // A definition must match both the dimension id and the history operation id.
                    // Records without a matching definition are dropped entirely.
                    if (cotaAuxiliar == null) continue;
                 
                        // si tiene utillaje buscamos el numSerie utillaje
                        if (cotaAuxiliar != null && cotaAuxiliar.utillaje > 0 && listaUtillajes.Count > 0)
                        {
                                // Takes the serial-number list of the consumible whose id equals
                                // the definition's tooling id, and flags the tooling for display.
                                cotaAuxiliar.serieUtillaje = listaUtillajes.Find(x => x.idConsumible == cotaAuxiliar.utillaje).numSerieLista;
                                cotaAuxiliar.mostrarUtillaje = true;
                        }
                    
                    // Nominal and tolerance limits default to the definition and are overridden by
                    // any non-empty string on the history record. Commas become dots and parsing
                    // uses the invariant culture, so "12,5" and "12.5" both give 12.5 on any
                    // device locale.
                    double vnominal = cotaAuxiliar.valorNominal;
                    double minimo = cotaAuxiliar.toleranciaMin;
                    double maximo = cotaAuxiliar.toleranciaMax;

                    if (!string.IsNullOrEmpty(agrupado.vnominal))
                    {
                        vnominal = double.Parse(agrupado.vnominal.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
                    }
                    if (!string.IsNullOrEmpty(agrupado.minimo))
                    {
                        minimo = double.Parse(agrupado.minimo.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
                    }
                    if (!string.IsNullOrEmpty(agrupado.maximo))
                    {
                        maximo = double.Parse(agrupado.maximo.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
                    }

                    // The reading, tooling serial id, out-of-limit flag, operator, photo,
                    // frequency and record id come from the history record. Every other field
                    // comes from the definition.
                    ValorCalidad cotaElegida = new ValorCalidad(-1, agrupado.idOFs_Operaciones_Valor, -1, agrupado.idHistorico_operaciones,
                                    cotaAuxiliar.orden, cotaAuxiliar.valor, cotaAuxiliar.nombreControl, cotaAuxiliar.nombreTolerancia, cotaAuxiliar.icono, cotaAuxiliar.icono64, vnominal, minimo, maximo, cotaAuxiliar.unidades, cotaAuxiliar.critico,
                                     cotaAuxiliar.esFuncion, cotaAuxiliar.funcion, cotaAuxiliar.dejaImagen, cotaAuxiliar.ruta, cotaAuxiliar.utillaje, cotaAuxiliar.utillajeNombre, cotaAuxiliar.frecuencia1_cant, cotaAuxiliar.frecuencia1_porcen1, cotaAuxiliar.frecuencia1_porcen2, cotaAuxiliar.frecuencia2_cant, cotaAuxiliar.frecuencia2_porcen1, cotaAuxiliar.frecuencia2_porcen2, cotaAuxiliar.frecuencia3_cant, cotaAuxiliar.frecuencia3_porcen1, cotaAuxiliar.frecuencia3_porcen2, cotaAuxiliar.frecuencia4_cant, cotaAuxiliar.frecuencia4_porcen1, cotaAuxiliar.frecuencia4_porcen2,
                                     cotaAuxiliar.frecuencia5_cant, cotaAuxiliar.frecuencia5_porcen1, cotaAuxiliar.frecuencia5_porcen2, cotaAuxiliar.resto_cant, cotaAuxiliar.resto_porcen1, cotaAuxiliar.resto_porcen2, cotaAuxiliar.cambioOperario_cant, cotaAuxiliar.cambioOperario_porcen1, cotaAuxiliar.cambioOperario_porcen2, agrupado.valor, agrupado.idUtillajeNSerie, agrupado.valorFueraLimites, cotaAuxiliar.tipoValor, cotaAuxiliar.cantidad, agrupado.idOperario, agrupado.foto, agrupado.foto, agrupado.foto64, agrupado.inputarSoloDecimales, cotaAuxiliar.EsCotaActual, agrupado.frecuencia, cotaAuxiliar.tipoFrecuencia, cotaAuxiliar.cantPiezasRevisar, cotaAuxiliar.importanciaCaracteristica, cotaAuxiliar.desdeMaquina, cotaAuxiliar.idVariableMaquina, cotaAuxiliar.valorVariable, agrupado.id, cotaAuxiliar.ordenOperacion);

                    // agrupado itself is an element of listaHistoricoValores, and the filter tests
                    // agrupado.validada for every f. The count is therefore zero exactly when
                    // agrupado is validated, and listFechaVacia is never null after ToList.
                    // Validated records are rebuilt with frecuencia set to mayorFrecuencia and id
                    // -1. Unvalidated ones keep their own frequency and id.
                    var listFechaVacia = (from f in listaHistoricoValores
                                          where Convert.ToInt32(f.idOFs_Operaciones_Valor) == Convert.ToInt32(agrupado.idOFs_Operaciones_Valor) && !agrupado.validada
                                          select f).ToList();

                    if ((from f in listaHistoricoValores
                         where Convert.ToInt32(f.idOFs_Operaciones_Valor) == Convert.ToInt32(agrupado.idOFs_Operaciones_Valor) && !agrupado.validada
                         select f).Count() == 0
                        && listFechaVacia != null
                       )
                    {

                        cotaElegida = new ValorCalidad(-1, agrupado.idOFs_Operaciones_Valor, -1, agrupado.idHistorico_operaciones,
                                   cotaAuxiliar.orden, cotaAuxiliar.valor, cotaAuxiliar.nombreControl, cotaAuxiliar.nombreTolerancia, cotaAuxiliar.icono, cotaAuxiliar.icono64, vnominal, minimo, maximo, cotaAuxiliar.unidades, cotaAuxiliar.critico,
                                    cotaAuxiliar.esFuncion, cotaAuxiliar.funcion, cotaAuxiliar.dejaImagen, cotaAuxiliar.ruta, cotaAuxiliar.utillaje, cotaAuxiliar.utillajeNombre, cotaAuxiliar.frecuencia1_cant, cotaAuxiliar.frecuencia1_porcen1, cotaAuxiliar.frecuencia1_porcen2, cotaAuxiliar.frecuencia2_cant, cotaAuxiliar.frecuencia2_porcen1, cotaAuxiliar.frecuencia2_porcen2, cotaAuxiliar.frecuencia3_cant, cotaAuxiliar.frecuencia3_porcen1, cotaAuxiliar.frecuencia3_porcen2, cotaAuxiliar.frecuencia4_cant, cotaAuxiliar.frecuencia4_porcen1, cotaAuxiliar.frecuencia4_porcen2,
                                    cotaAuxiliar.frecuencia5_cant, cotaAuxiliar.frecuencia5_porcen1, cotaAuxiliar.frecuencia5_porcen2, cotaAuxiliar.resto_cant, cotaAuxiliar.resto_porcen1, cotaAuxiliar.resto_porcen2, cotaAuxiliar.cambioOperario_cant, cotaAuxiliar.cambioOperario_porcen1, cotaAuxiliar.cambioOperario_porcen2, agrupado.valor, agrupado.idUtillajeNSerie, agrupado.valorFueraLimites, cotaAuxiliar.tipoValor, cotaAuxiliar.cantidad, agrupado.idOperario, agrupado.foto, agrupado.foto, agrupado.foto64, agrupado.inputarSoloDecimales, cotaAuxiliar.EsCotaActual, mayorFrecuencia.ToString(), cotaAuxiliar.tipoFrecuencia, cotaAuxiliar.cantPiezasRevisar, cotaAuxiliar.importanciaCaracteristica, cotaAuxiliar.desdeMaquina, cotaAuxiliar.idVariableMaquina, cotaAuxiliar.valorVariable, -1, cotaAuxiliar.ordenOperacion);

                    }

                    //seteamos los valores escogidos de las cotas que las vienen por máquina
                    if (cotaElegida.desdeMaquina && cotaElegida.validada == false)
                    {
                        // For unvalidated dimensions fed by the machine, the measurement is copied
                        // from the machine variable, with commas turned into dots.
                        cotaElegida.Medicion = cotaElegida.valorVariable.Replace(',', '.');
                    }

                    //vemos si esFuncion TRUE te creamos un diccionario con la frecuencia de la misma y los valores choviniegos para refrescarlos si modificamos la cota operario que le aplica
                    if (cotaElegida.esFuncion)
                    {

                        //Aqui recogemos los valores que alteran a una función y sus astericos se declaran segun sea funcion o valor normal
                        if (cotaElegida.funcion.Length > 0)
                        {
                            // Only formulas beginning with '=' are evaluated. Any other text, or
                            // an empty formula, leaves Medicion null.
                            if (cotaElegida.funcion[0] == '=')  //es función
                            {
                                try
                                {
                                    // Running result of the formula, replaced by the first operand
                                    // and then updated by each later segment.
                                    double valorFuncion = 0;

                                    List<string> segmentosFuncion = new List<string>();

                                    //https://regex101.com/ significado de la expresion

                                    string patternNueva = @"([+#-\/\*]*)(\d*)";
                                    // The leading '=' is dropped and the rest is split into
                                    // segments, each a run of operator or '#' characters followed
                                    // by digits. Example: "#3*2+#5" yields "#3", "*2" and "+#5".
                                    // The pattern also produces empty matches, which are skipped,
                                    // so only real segments reach the loop.
                                    MatchCollection coincidencias = Regex.Matches(cotaElegida.funcion.Substring(1), patternNueva);

                                    string[] valoresFuncion = new string[coincidencias.Count];
                                    int contadorCoincidencia = 0;

                                    foreach (Match segMach in coincidencias)
                                    {
                                        if (!string.IsNullOrEmpty(segMach.Value))
                                        {
                                            segmentosFuncion.Add(segMach.Value);
                                            contadorCoincidencia += 1;
                                        }

                                    }


                                    int i;
                                    // Segments are applied strictly left to right, with no
                                    // operator precedence. For example, "2+3*4" evaluates to
                                    // (2+3)*4 = 20.
                                    for (i = 0; i < segmentosFuncion.Count; i++)
                                    {
                                        // The first segment has no operator. It is either a '#n'
                                        // reference or a literal number, and it sets valorFuncion.
                                        if (i == 0)
                                        {
                                            string elegido = segmentosFuncion[i];

                                            //#
                                            if (elegido[0] == '#')
                                            {
                                                string separacion1stgo = elegido.ToString().Substring(1);
                                                int cota1ABuscar = int.Parse(separacion1stgo.ToString());

                                                try
                                                {
                                                    // The formula dimension is added once to dimension
                                                    // n's dependency list, but only if that list exists.
                                                    // Lists are created when a plain dimension with
                                                    // orden n is processed; if the key is absent,
                                                    // nothing is registered.
                                                    if (dictValoresFuncion.ContainsKey(cota1ABuscar))
                                                    {
                                                        if (!dictValoresFuncion[cota1ABuscar].Contains(cotaElegida))
                                                        {
                                                            dictValoresFuncion[cota1ABuscar].Add(cotaElegida);
                                                        }
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    //Encontramos el fallo1
                                                    Console.WriteLine("Encontramos el fallo1");
                                                }

                                                //para buscarlo en el histórico primero debo buscar el idoflinkoperacion
                                                ValorCalidad cota1Aux = listaValores.ToList().Find(p => p.orden == cota1ABuscar);
                                                // '#n' is resolved through listaValores by orden. It
                                                // then maps to that dimension's history record in
                                                // the same history operation and at the same
                                                // frequency as the record being evaluated, so each
                                                // frequency uses readings from that frequency. An
                                                // empty value counts as 0. A missing dimension or
                                                // record throws, and the catch below leaves Medicion
                                                // null.
                                                ValorHistoricoCalidad histAux = (from x in listaHistoricoValores.ToList() where x.idHistorico_operaciones == cota1Aux.idHistoricoOperaciones && x.idOFs_Operaciones_Valor == cota1Aux.idOFs_Operaciones_Valor && x.frecuencia == agrupado.frecuencia select x).ToList().FirstOrDefault();

                                                if (!string.IsNullOrEmpty(histAux.valor))
                                                {
                                                    valorFuncion = double.Parse(histAux.valor.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
                                                }
                                                else
                                                {
                                                    valorFuncion = 0;
                                                }
                                            }
                                            else
                                            {//(else) primer caso de la función que no es valor cota
                                                // A literal first operand, such as the 10 in
                                                // "10-#2".
                                                valorFuncion = double.Parse(elegido);
                                            }

                                        }
                                        else //el resto de los calculos
                                        {
                                                string elegido = segmentosFuncion[i];

                                                // Later segments begin with the operator character.
                                                // The remainder is either a '#n' reference or a
                                                // literal number.
                                                char aux2 = elegido[0];
                                                string nextAux = elegido.ToString().Substring(1);


                                                //caso para #
                                                int cota1ABuscar = 0;
                                                double cotaNAux = 0;
                                                // Resolved the same way as a first-segment
                                                // reference: by orden, then by history operation,
                                                // dimension id and the current record's frequency.
                                                if (nextAux[0] == '#')
                                                {
                                                    cota1ABuscar = int.Parse(nextAux.ToString().Substring(1));

                                                ValorCalidad cota1Aux = listaValores.ToList().Find(p => p.orden == cota1ABuscar);
                                                ValorHistoricoCalidad histAux = (from x in listaHistoricoValores.ToList() where x.idHistorico_operaciones == cota1Aux.idHistoricoOperaciones && x.idOFs_Operaciones_Valor == cota1Aux.idOFs_Operaciones_Valor && x.frecuencia == agrupado.frecuencia select x).ToList().FirstOrDefault();

                                                    if (string.IsNullOrEmpty(histAux.valor))
                                                    {
                                                        cotaNAux = 0;
                                                    }
                                                    else
                                                    {
                                                        cotaNAux = double.Parse(histAux.valor.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
                                                    }
                                                }
                                                else
                                                { //caso para valores
                                                    // -1 marks a literal operand, so no dependency is
                                                    // registered for it.
                                                    cota1ABuscar = -1;
                                                    cotaNAux = double.Parse(nextAux.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
                                                }

                                                try
                                                {
                                                    if (cota1ABuscar != -1)
                                                    {
                                                        if (dictValoresFuncion.ContainsKey(cota1ABuscar))
                                                        {
                                                            if (!dictValoresFuncion[cota1ABuscar].Contains(cotaElegida))
                                                            {
                                                                dictValoresFuncion[cota1ABuscar].Add(cotaElegida);
                                                            }
                                                        }
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    //Encontramos el fallo2
                                                    Console.WriteLine("Encontramos el fallo2");
                                                }


                                                // Example: if dimension 3 reads "4,5", then "#3*2+1"
                                                // runs 4.5, 9, 10. An operator character other than
                                                // these four leaves the running value unchanged.
                                                switch (aux2)
                                                {
                                                    case '-':
                                                        valorFuncion = valorFuncion - cotaNAux;
                                                        break;
                                                    case '+':
                                                        valorFuncion = valorFuncion + cotaNAux;
                                                        break;
                                                    case '*':
                                                        valorFuncion = valorFuncion * cotaNAux;
                                                        break;
                                                    case '/':
                                                        valorFuncion = valorFuncion / cotaNAux;
                                                        break;
                                                }
                                        }

                                    }

                                    //Almacenas el valor, ya procesao, para cotaElegida.Medicion ( Dentro del try/catch por si se da el caso de que no es posible el calculo)
                                    cotaElegida.Medicion = (valorFuncion.ToString()).Replace(',', '.');

                                }
                                catch (Exception ex)
                                {
                                    // Any parse or lookup failure inside the formula leaves this
                                    // dimension with no computed measurement, without stopping the
                                    // rest of the list.
                                    cotaElegida.Medicion = null;
                                }
                            }
                            else  //else de que es función
                            {
                                //es un valo normal
                                cotaElegida.Medicion = null;
                            }
                        }
                        else
                        {
                            cotaElegida.Medicion = null;
                        }


                    }
                    else
                    {
                        //es un valor normal, comprobamos si en el diccionario se crea la posibilidad
                        try
                        {
                        // A plain dimension gets an empty dependency list keyed by its orden, so
                        // formula dimensions processed after it can register. The dictionary is
                        // not local and is not cleared here, so entries carry over between calls.
                        if (!dictValoresFuncion.ContainsKey(cotaElegida.orden))
                        {
                            dictValoresFuncion.Add(cotaElegida.orden, new List<ValorCalidad>());
                        }
                        }
                        catch (Exception ex)
                        {
                            //Encontramos el fallo3
                            Console.WriteLine("Encontramos el fallo3");
                        }
                    
                    }


                    // Carries over the serial list set from listaUtillajes above, if one was set.
                    cotaElegida.serieUtillaje = cotaAuxiliar.serieUtillaje;
                    if (cotaAuxiliar.mostrarUtillaje)
                    {
                        cotaElegida.mostrarUtillaje = true;
                    }


                    //aqui buscamos si existe la cota y le editamos los valores
                    //si el idutillajenserie del valor a mostrar es != -1 indicamos que el index time(-1 porque no lo tiene, 0 porque tiene DIRECTAMENTE la lista ya seteada )
                    if (cotaElegida.idUtillajeNSerie != -1)
                    {
                        // Selects the position of the serial entry whose id matches the record's
                        // tooling serial id, so the picker shows the recorded choice.
                        cotaElegida.selectedIndex = cotaElegida.serieUtillaje.IndexOf((from x in cotaElegida.serieUtillaje.ToList() where x.id == cotaElegida.idUtillajeNSerie select x).ToList().Find(p => p.id == cotaElegida.idUtillajeNSerie));
                    }

                    //cota actual o normal
                    if(cotaElegida.idHistoricoOperaciones == maquinaActual.idHistoricoOperaciones)
                    {
                        // Records from the machine's current history operation are marked current
                        // and all others not current, overriding the value copied from the
                        // definition.
                        cotaElegida.EsCotaActual = true;
                    }
                    else
                    {
                        cotaElegida.EsCotaActual = false;
                    }

                    // Only each dimension's latest frequency is shown. Example: records at
                    // frequencies 1, 2 and 3 give dictAux[id] = 3, so only the frequency-3 record
                    // is added. The test reads the history record's own frequency, not the one
                    // rebuilt into cotaElegida.
                    if (dictAux.ContainsKey(cotaElegida.idOFs_Operaciones_Valor) && Convert.ToInt32(agrupado.frecuencia) == dictAux[cotaElegida.idOFs_Operaciones_Valor])
                    {
                        listaAMostrar.Add(cotaElegida);
                    }
                }

                //ordenamos por ordenoperacion y luego por orden
                var lista = listaAMostrar.OrderBy(p => p.ordenOperacion).ThenBy(p => p.orden).ToList();

                    // ListaTab1 is replaced with a new collection rather than changed in place.
                    ListaTab1 = new ObservableCollection<ValorCalidad>(lista);
                

                // IsBusy is cleared on the success path here and in the catch.
                IsBusy = false;

            }
            catch (Exception ex)
            {
                // Any exception, such as an unparseable frequency or number, ends the whole load
                // here. ListaTab1 keeps its previous contents, while TodasCotasSeleccionado stays
                // flipped.
                IsBusy = false;
            }

        }


    }
}
