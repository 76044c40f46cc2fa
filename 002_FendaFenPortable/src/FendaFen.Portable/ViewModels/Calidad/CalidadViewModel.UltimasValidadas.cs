/*
 * Builds the list of previously recorded quality values for the selected frequency, and handles
 * the taps that change a value's tool selection or its yes/no answer.
 * cargarDatosInicialesUltimasValidadas joins the history rows loaded for maquinaActual with the
 * current value definitions. It rebuilds each row as a new ValorCalidad, evaluates '=' formulas
 * against other recorded measurements, and publishes the result in ListaVistaUltimasValidadas.
 * Along the way it fills dictValoresFuncion, which maps a measurement's orden to the formula
 * values that reference it. actualizarCombos, actualizarSi and actualizarNo use idLista to pick
 * one of the four tab lists, or ListaVistaUltimasValidadas for 5, and edit the matching item in
 * place.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using FendaFen.Portable.Auxiliares;
using FendaFen.Portable.Models;
using FendaFen.Portable.Models.Calidad;
using System.Text.RegularExpressions;
using FendaFen.Portable.Services;
using FendaFen.Portable.Idiomas;
using Xamarin.Forms;
using System.Globalization;

namespace FendaFen.Portable.ViewModels.Calidad
{
    public partial class CalidadViewModel : BaseModel
    {
        /// <summary>
        /// Loads and rebuilds the last-validated view. The shared fields read later (listaValores,
        /// listaHistoricoValores, dictValoresFuncion) are reset or reloaded here first.
        /// BotonesEnable stays false until the end, so the buttons cannot act on half-built lists.
        /// When no quality values exist, the user is alerted and, on cancel, taken back instead.
        /// </summary>
        private async Task cargarDatosInicialesUltimasValidadas()
        {
            ListaVistaUltimasValidadas = new ObservableCollection<ValorCalidad>();
            idOperario = GlobalObject.UserData.Id;
            // Cleared before loading and set to true only after ListaVistaUltimasValidadas is
            // assigned, so it stays false when the no-values branch is taken.
            datosInicialesCargados = false;
            // A new dictionary on each load. Keys are added below only for non-formula values, so
            // dependencies from an earlier load do not carry over.
            dictValoresFuncion = new Dictionary<int, List<ValorCalidad>>();
            BotonesEnable = false;
            IsBusy = true;
            listaValores = await _calidadService.CargarValoresCalidad(maquinaActual);
            // An empty definition list skips the whole join and goes straight to the alert branch;
            // the history is not even loaded.
            if (listaValores.Count > 0)
            {
                listaHistoricoValores = await _calidadService.CargarHistoricoValoresCalidad(maquinaActual);
                listaUtillajes = new List<ListaNumSerieUtillajeParaAsociar>();
                // Keeps only history rows whose frecuencia text equals the selected frequency's
                // string form. For example, a selected 3 keeps rows with "3" and drops "03".
                listaHistoricoValores = listaHistoricoValores.ToList().FindAll(x => { return x.frecuencia == frecuenciaSeleccionada.ToString(); }).ToObservableCollection();
                // Sorts numerically by frecuencia and groups by it. After the filter above this
                // yields at most one group. Int32.Parse throws on any non-numeric frecuencia.
                var listaAM = (from x in listaHistoricoValores orderby Int32.Parse(x.frecuencia) select x).GroupBy(x => x.frecuencia);
                var listaAux = new ObservableCollection<ValorCalidad>();
                foreach (var grupoAgrupado in listaAM)
                {
                    foreach (var agrupado in grupoAgrupado)
                    {
                        // A history row is matched to its definition on both the value id and the
                        // history-operation id. Rows with no definition are skipped.
                        var elegido = listaValores.ToList().Find(p => p.idOFs_Operaciones_Valor == agrupado.idOFs_Operaciones_Valor && p.idHistoricoOperaciones == agrupado.idHistorico_operaciones);
                        if (elegido == null)
                        {
                            continue;
                        }
                        if (elegido != null && elegido.utillaje > 0 && listaUtillajes.Count > 0)
                        {
                            elegido.serieUtillaje = (listaUtillajes.Find(x => { return x.idConsumible == elegido.utillaje; })).numSerieLista;
                            elegido.mostrarUtillaje = true;
                        }
                        // Limits default to the definition's current values, but any non-empty
                        // nominal, minimum or maximum stored with the history row takes
                        // precedence. Decimal commas are turned into dots before parsing with the
                        // invariant culture, so "12,5" becomes 12.5.
                        var valorEnCuestion = elegido.valorNominal;
                        var minimoEnCuestion = elegido.toleranciaMin;
                        var maximoEnCuestion = elegido.toleranciaMax;
                        if (!string.IsNullOrEmpty(agrupado.vnominal))
                        {
                            valorEnCuestion = double.Parse(agrupado.vnominal.Replace(',', '.'), CultureInfo.InvariantCulture);
                        }
                        if (!string.IsNullOrEmpty(agrupado.minimo))
                        {
                            minimoEnCuestion = double.Parse(agrupado.minimo.Replace(',', '.'), CultureInfo.InvariantCulture);
                        }
                        if (!string.IsNullOrEmpty(agrupado.maximo))
                        {
                            maximoEnCuestion = double.Parse(agrupado.maximo.Replace(',', '.'), CultureInfo.InvariantCulture);
                        }
                        // Creates a new object. Definition fields (order, names, icons, tolerance
                        // and frequency rules) come from elegido. The recorded fields (valor, tool
                        // serial id, out-of-limits flag, operator, photo, frequency, row id) come
                        // from the history row. The limits are the ones picked above.
                        var valorAuxiliar = new ValorCalidad(-1, agrupado.idOFs_Operaciones_Valor, -1, agrupado.idHistorico_operaciones, elegido.orden, elegido.valor, elegido.nombreControl, elegido.nombreTolerancia, elegido.icono, elegido.icono64, valorEnCuestion, minimoEnCuestion, maximoEnCuestion, elegido.unidades, elegido.critico, elegido.esFuncion, elegido.funcion, elegido.dejaImagen, elegido.ruta, elegido.utillaje, elegido.utillajeNombre, elegido.frecuencia1_cant, elegido.frecuencia1_porcen1, elegido.frecuencia1_porcen2, elegido.frecuencia2_cant, elegido.frecuencia2_porcen1, elegido.frecuencia2_porcen2, elegido.frecuencia3_cant, elegido.frecuencia3_porcen1, elegido.frecuencia3_porcen2, elegido.frecuencia4_cant, elegido.frecuencia4_porcen1, elegido.frecuencia4_porcen2, elegido.frecuencia5_cant, elegido.frecuencia5_porcen1, elegido.frecuencia5_porcen2, elegido.resto_cant, elegido.resto_porcen1, elegido.resto_porcen2, elegido.cambioOperario_cant, elegido.cambioOperario_porcen1, elegido.cambioOperario_porcen2, agrupado.valor, agrupado.idUtillajeNSerie, agrupado.valorFueraLimites, elegido.tipoValor, elegido.cantidad, agrupado.idOperario, agrupado.foto, agrupado.foto, agrupado.foto64, agrupado.inputarSoloDecimales, elegido.EsCotaActual, agrupado.frecuencia, elegido.tipoFrecuencia, elegido.cantPiezasRevisar, elegido.importanciaCaracteristica, elegido.desdeMaquina, elegido.idVariableMaquina, elegido.valorVariable, agrupado.id, elegido.ordenOperacion);
                        // A value read from the machine and not yet validated shows the machine
                        // variable as its measurement, with any comma turned into a dot.
                        if (valorAuxiliar.desdeMaquina && !valorAuxiliar.validada)
                        {
                            valorAuxiliar.Medicion = valorAuxiliar.valorVariable.Replace(',', '.');
                        }
                        // Formula values get their measurement computed here. Anything else is
                        // registered as a possible formula operand in the else branch.
                        if (valorAuxiliar.esFuncion)
                        {
                            // Only formulas starting with '=' are evaluated; any other formula
                            // text leaves Medicion null.
                            if (valorAuxiliar.funcion.Length > 0 && valorAuxiliar.funcion[0] == '=')
                            {
                                try
                                {
                                    var resultado = 0.0;
                                    //Analizamos la funcion
                                    List<string> parsedString = new List<string>();
                                    // Splits the formula after '=' into tokens made of operator
                                    // characters followed by digits. For example, "#1+#2*3" gives
                                    // "#1", "+#2" and "*3". The pattern also yields empty matches,
                                    // which are dropped below.
                                    string regex = @"([+#-\/\*]*)(\d*)";
                                    MatchCollection matchStrings = Regex.Matches(valorAuxiliar.funcion.Substring(1), regex);
                                    foreach (Match mtch in matchStrings)
                                    {
                                        if (!string.IsNullOrEmpty(mtch.Value))
                                        {
                                            parsedString.Add(mtch.Value);
                                        }
                                    }
                                    // Evaluates strictly left to right, with no operator
                                    // precedence. The first token sets resultado, and each later
                                    // token applies its leading operator. With #1 = 2 and #2 = 4,
                                    // "#1+#2*3" gives (2+4)*3 = 18, not 14.
                                    for (int i = 0; i < parsedString.Count; i++)
                                    {
                                        if (i == 0)
                                        {
                                            var arg = parsedString[i];
                                            //caso cota
                                            if (arg[0] == '#')
                                            {
                                                // A leading '#' names another measurement by its
                                                // orden, so "#1" refers to orden 1.
                                                var cotaCompleto = arg.ToString().Substring(1);
                                                var cota1ABuscarN = Int32.Parse(cotaCompleto.ToString());
                                                try
                                                {
                                                    // Records this formula value as depending on that
                                                    // orden. This happens only when the orden already
                                                    // has a key, that is, when a non-formula value with
                                                    // that orden was processed earlier in this loop.
                                                    // Contains keeps the value from being listed twice.
                                                    if (dictValoresFuncion.ContainsKey(cota1ABuscarN) && !dictValoresFuncion[cota1ABuscarN].Contains(valorAuxiliar))
                                                    {
                                                        dictValoresFuncion[cota1ABuscarN].Add(valorAuxiliar);
                                                    }
                                                }
                                                catch (Exception)
                                                {
                                                    System.Console.WriteLine("Encontramos el fallo1");
                                                }
                                                // Resolves the orden to its definition, then to the
                                                // history row with the same value and the same
                                                // frecuencia as the row being built. An empty stored
                                                // measurement counts as 0. If either lookup finds
                                                // nothing, the null access throws and the outer
                                                // catch sets Medicion to null.
                                                var valor = listaValores.ToList().Find(p => p.orden == cota1ABuscarN);
                                                var preValor1 = listaHistoricoValores.ToList().Find(x => { return x.idHistorico_operaciones == valor.idHistoricoOperaciones && x.idOFs_Operaciones_Valor == valor.idOFs_Operaciones_Valor && x.frecuencia == agrupado.frecuencia; });
                                                if (!string.IsNullOrEmpty(preValor1.valor))
                                                {
                                                    resultado = double.Parse(preValor1.valor.Replace(',', '.'), CultureInfo.InvariantCulture);
                                                }
                                                else
                                                {
                                                    resultado = 0;
                                                }
                                            }
                                            else
                                            {
                                                // A first token without '#' is read as a literal
                                                // number.
                                                resultado = Double.Parse(arg.Replace(',', '.'), CultureInfo.InvariantCulture);
                                            }
                                        }
                                        else//quitamos el signo
                                        {
                                            var arg = parsedString[i];
                                            // Later tokens start with their operator; the rest is
                                            // either "#orden" or a literal. For example, "+#2"
                                            // gives signo '+' and cuerpo "#2".
                                            Char signo = arg[0];
                                            var cuerpo = arg.ToString().Substring(1);
                                            var cota1ABuscarN = 0;
                                            var valor2 = 0.0;
                                            //caso cota
                                            if (cuerpo[0] == '#')
                                            {
                                                cota1ABuscarN = Int32.Parse(cuerpo.ToString().Substring(1));
                                                var valor = listaValores.ToList().Find(p => p.orden == cota1ABuscarN);
                                                var cota = listaHistoricoValores.ToList().Find(x => { return x.idHistorico_operaciones == valor.idHistoricoOperaciones && x.idOFs_Operaciones_Valor == valor.idOFs_Operaciones_Valor && x.frecuencia == agrupado.frecuencia; });
                                                if (string.IsNullOrEmpty(cota.valor))
                                                {
                                                    valor2 = 0;
                                                }
                                                else
                                                {
                                                    valor2 = Double.Parse(cota.valor.Replace(',', '.'), CultureInfo.InvariantCulture);
                                                }
                                            }
                                            else//caso valor
                                            {
                                                // -1 marks a literal, so no dependency is recorded
                                                // for it.
                                                cota1ABuscarN = -1;
                                                valor2 = Double.Parse(cuerpo.Replace(',', '.'), CultureInfo.InvariantCulture);
                                            }
                                            try
                                            {
                                                if (cota1ABuscarN != -1 && dictValoresFuncion.ContainsKey(cota1ABuscarN) && !dictValoresFuncion[cota1ABuscarN].Contains(valorAuxiliar))
                                                {
                                                    dictValoresFuncion[cota1ABuscarN].Add(valorAuxiliar);
                                                }
                                            }
                                            catch (Exception)
                                            {
                                                System.Console.WriteLine("Encontramos el fallo2");
                                            }
                                            //resultado segun signo

                                            switch (signo)
                                            {
                                                case '-':
                                                    resultado -= valor2;
                                                    break;
                                                case '+':
                                                    resultado += valor2;
                                                    break;
                                                case '*':
                                                    resultado *= valor2;
                                                    break;
                                                // Dividing by 0 yields infinity or NaN in double
                                                // arithmetic, not an exception.
                                                case '/':
                                                    resultado /= valor2;
                                                    break;
                                                // Any other leading character leaves resultado
                                                // unchanged.
                                                default:
                                                    break;
                                            }
                                        }
                                    }
                                    // resultado.ToString() uses the current culture, so a decimal
                                    // comma is turned into a dot to match the format of the other
                                    // measurements.
                                    valorAuxiliar.Medicion = resultado.ToString().Replace(',', '.');
                                }
                                catch (Exception)
                                {
                                    // A parse or lookup failure anywhere in the formula leaves the
                                    // measurement empty instead of stopping the load.
                                    valorAuxiliar.Medicion = null;
                                }
                            }
                            else
                            {
                                valorAuxiliar.Medicion = null;
                            }
                        }
                        else
                        {
                            try
                            {
                                // Each non-formula value gets a dependency list keyed by its
                                // orden, which later formula rows in the loop add themselves to. A
                                // repeated orden keeps the first list.
                                if (!dictValoresFuncion.ContainsKey(valorAuxiliar.orden))
                                {
                                    dictValoresFuncion.Add(valorAuxiliar.orden, new List<ValorCalidad>());
                                }
                            }
                            catch (Exception)
                            {
                                System.Console.WriteLine("Encontramos el fallo 8");
                            }
                        }
                        // Tool serials and their visibility are carried over from the definition
                        // row.
                        valorAuxiliar.serieUtillaje = elegido.serieUtillaje;
                        if (elegido.mostrarUtillaje)
                        {
                            valorAuxiliar.mostrarUtillaje = true;
                        }
                        // -1 means no tool serial was stored. Otherwise selectedIndex is set to
                        // the position in serieUtillaje of the serial with that id, so the picker
                        // shows it.
                        if (valorAuxiliar.idUtillajeNSerie != -1)
                        {
                            valorAuxiliar.selectedIndex = valorAuxiliar.serieUtillaje.IndexOf(valorAuxiliar.serieUtillaje.ToList().Find(p => { return p.id == valorAuxiliar.idUtillajeNSerie; }));
                        }
                        listaAux.Add(valorAuxiliar);
                        // Rewritten for every row, so the title ends up with the last row's
                        // frecuencia and cantidad. For example, frequency 3 with cantidad 10 ends
                        // in "3/10".
                        PrimerTabTitulo = LangFile.piezaSeleccionada + ": " + LangFile.Pieza + " " + agrupado.frecuencia + "/" + elegido.cantidad.ToString();
                    }
                }
                // The final order is by idOFs_Operaciones_Valor, not the order in which the rows
                // were read.
                listaAux = listaAux.OrderBy(p => p.idOFs_Operaciones_Valor).ToObservableCollection();
                ListaVistaUltimasValidadas = listaAux;
                datosInicialesCargados = true;
                ContenedorDatosVisible = true;
            }
            else
            {
                ContenedorDatosVisible = false;
                // The alert has an empty accept text and Cancelar as its cancel button. A false
                // result first calls volverAtras, so iOS subscribers are notified, then closes the
                // modal without awaiting it.
                bool answer = await Application.Current.MainPage.DisplayAlert("", LangFile.noCotasCalidad, "", LangFile.Cancelar);
                if (!answer)
                {
                    volverAtras();
                    Application.Current.MainPage.Navigation.PopModalAsync();
                }
            }
            // Reached on both branches, so the busy indicator is cleared and the buttons
            // re-enabled even after the no-values alert.
            IsBusy = false;
            BotonesEnable = true;
        }

        /// <summary>
        /// Applies a tool-serial choice from a picker. idLista 1 to 4 selects ListaTab1 to
        /// ListaTab4, 5 selects ListaVistaUltimasValidadas, and any other id changes nothing. The
        /// target is the first item whose valor equals valorEnLista, and it must exist, since Find
        /// returns null otherwise. The current user is stamped as its operator. The stored
        /// selectedIndex is turned into idUtillajeNSerie when the values are saved or validated.
        /// </summary>
        private void actualizarCombos(modeloEnvioDatosCombosUtillaje modelo)
        {
            IsBusy = true;
            switch (modelo.idLista)
            {
                case 1:
                    var cota1Aux = ListaTab1.ToList().Find(x => { return x.valor == modelo.valorEnLista; });
                    cota1Aux.idOperario = GlobalObject.UserData.Id;
                    cota1Aux.selectedIndex = modelo.idSeleccionadoUtillaje;
                    break;
                case 2:
                    var cota2Aux = ListaTab2.ToList().Find(x => { return x.valor == modelo.valorEnLista; });
                    cota2Aux.idOperario = GlobalObject.UserData.Id;
                    cota2Aux.selectedIndex = modelo.idSeleccionadoUtillaje;
                    break;
                case 3:
                    var cota3Aux = ListaTab3.ToList().Find(x => { return x.valor == modelo.valorEnLista; });
                    cota3Aux.idOperario = GlobalObject.UserData.Id;
                    cota3Aux.selectedIndex = modelo.idSeleccionadoUtillaje;
                    break;
                case 4:
                    var cota4Aux = ListaTab4.ToList().Find(x => { return x.valor == modelo.valorEnLista; });
                    cota4Aux.idOperario = GlobalObject.UserData.Id;
                    cota4Aux.selectedIndex = modelo.idSeleccionadoUtillaje;
                    break;
                case 5:
                    var cota5Aux = ListaVistaUltimasValidadas.ToList().Find(x => { return x.valor == modelo.valorEnLista; });
                    cota5Aux.idOperario = GlobalObject.UserData.Id;
                    cota5Aux.selectedIndex = modelo.idSeleccionadoUtillaje;
                    break;
                default:
                    break;
            }
            IsBusy = false;
        }

        /// <summary>
        /// Toggles the yes answer of the chosen item, picked the same way as in actualizarCombos.
        /// True becomes null (unanswered), and false or null becomes true. A true answer is later
        /// sent as Medicion "1" within limits.
        /// </summary>
        private void actualizarSi(modeloEnvioDatosBotonesSiNo modelo)
        {
            IsBusy = true;
            switch (modelo.idLista)
            {
                case 1:
                    var cota1Aux = ListaTab1.ToList().Find(x => { return x.valor == modelo.valorEnLista; });
                    cota1Aux.idOperario = GlobalObject.UserData.Id;
                    if (cota1Aux.checkeado == true)
                    {
                        cota1Aux.checkeado = null;
                    }
                    else
                    {
                        cota1Aux.checkeado = true;
                    }
                    break;
                case 2:
                    var cota2Aux = ListaTab2.ToList().Find(x => { return x.valor == modelo.valorEnLista; });
                    cota2Aux.idOperario = GlobalObject.UserData.Id;
                    if (cota2Aux.checkeado == true)
                    {
                        cota2Aux.checkeado = null;
                    }
                    else
                    {
                        cota2Aux.checkeado = true;
                    }
                    break;
                case 3:
                    var cota3Aux = ListaTab3.ToList().Find(x => { return x.valor == modelo.valorEnLista; });
                    cota3Aux.idOperario = GlobalObject.UserData.Id;
                    if (cota3Aux.checkeado == true)
                    {
                        cota3Aux.checkeado = null;
                    }
                    else
                    {
                        cota3Aux.checkeado = true;
                    }
                    break;
                case 4:
                    var cota4Aux = ListaTab4.ToList().Find(x => { return x.valor == modelo.valorEnLista; });
                    cota4Aux.idOperario = GlobalObject.UserData.Id;
                    if (cota4Aux.checkeado == true)
                    {
                        cota4Aux.checkeado = null;
                    }
                    else
                    {
                        cota4Aux.checkeado = true;
                    }
                    break;
                case 5:
                    var cota5Aux = ListaVistaUltimasValidadas.ToList().Find(x => { return x.valor == modelo.valorEnLista; });
                    cota5Aux.idOperario = GlobalObject.UserData.Id;
                    if (cota5Aux.checkeado == true)
                    {
                        cota5Aux.checkeado = null;
                    }
                    else
                    {
                        cota5Aux.checkeado = true;
                    }
                    break;
                default:
                    break;
            }
            IsBusy = false;
        }

        /// <summary>
        /// The counterpart of actualizarSi for the no answer. False becomes null, and true or null
        /// becomes false. A false answer is later sent as "0" and counted as out of limits.
        /// </summary>
        private void actualizarNo(modeloEnvioDatosBotonesSiNo modelo)
        {
            IsBusy = true;
            switch (modelo.idLista)
            {
                case 1:
                    var cota1Aux = ListaTab1.ToList().Find(x => { return x.valor == modelo.valorEnLista; });
                    cota1Aux.idOperario = GlobalObject.UserData.Id;
                    if (cota1Aux.checkeado == false)
                    {
                        cota1Aux.checkeado = null;
                    }
                    else
                    {
                        cota1Aux.checkeado = false;
                    }
                    break;
                case 2:
                    var cota2Aux = ListaTab2.ToList().Find(x => { return x.valor == modelo.valorEnLista; });
                    cota2Aux.idOperario = GlobalObject.UserData.Id;
                    if (cota2Aux.checkeado == false)
                    {
                        cota2Aux.checkeado = null;
                    }
                    else
                    {
                        cota2Aux.checkeado = false;
                    }
                    break;
                case 3:
                    var cota3Aux = ListaTab3.ToList().Find(x => { return x.valor == modelo.valorEnLista; });
                    cota3Aux.idOperario = GlobalObject.UserData.Id;
                    if (cota3Aux.checkeado == false)
                    {
                        cota3Aux.checkeado = null;
                    }
                    else
                    {
                        cota3Aux.checkeado = false;
                    }
                    break;
                case 4:
                    var cota4Aux = ListaTab4.ToList().Find(x => { return x.valor == modelo.valorEnLista; });
                    cota4Aux.idOperario = GlobalObject.UserData.Id;
                    if (cota4Aux.checkeado == false)
                    {
                        cota4Aux.checkeado = null;
                    }
                    else
                    {
                        cota4Aux.checkeado = false;
                    }
                    break;
                case 5:
                    var cotaAux = ListaVistaUltimasValidadas.ToList().Find(x => { return x.valor == modelo.valorEnLista; });
                    cotaAux.idOperario = GlobalObject.UserData.Id;
                    if (cotaAux.checkeado == false)
                    {
                        cotaAux.checkeado = null;
                    }
                    else
                    {
                        cotaAux.checkeado = false;
                    }
                    break;
                default:
                    break;
            }
            IsBusy = false;
        }
    }
}
