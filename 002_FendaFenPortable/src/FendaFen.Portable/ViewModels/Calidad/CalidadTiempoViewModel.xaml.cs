/*
 * Rebuilds the list of quality measurements last recorded for the current machine at the selected
 * frequency, and handles the tool-selection and yes/no actions on the rows of three lists. The
 * loader joins each history row with its current definition in listaValores, taking the recorded
 * reading and any stored nominal and limit overrides from the history row. It also evaluates
 * formula-type values from other readings. While loading it fills dictValoresFuncion, which maps
 * the orden of each plain value to the formula values that reference it. The three handlers pick
 * their target collection by idLista, find the row by its valor and stamp it with the current
 * user's Id.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using FendaFen.Portable.Auxiliares;
using FendaFen.Portable.Idiomas;
using FendaFen.Portable.Models;
using FendaFen.Portable.Models.Calidad;
using FendaFen.Portable.Services;
using Xamarin.Forms;

namespace FendaFen.Portable.ViewModels.Calidad
{
	public partial class CalidadTiempoViewModel :BaseModel
	{
		#region Metodos

        /// <summary>
        /// Resets the shared state, loads the definitions and history for maquinaActual, and
        /// publishes the rebuilt rows to ListaVistaUltimasValidadas. IsBusy and BotonesEnable
        /// bracket the whole load.
        /// </summary>
        private async Task cargarDatosInicialesUltimasValidadas() {
            ListaVistaUltimasValidadas = new ObservableCollection<ValorCalidad>();
            idOperario = GlobalObject.UserData.Id;
            // dictValoresFuncion is recreated on every load, so links between formulas and values
            // from an earlier machine or frequency do not carry over.
            datosInicialesCargados = false;
            dictValoresFuncion = new Dictionary<int, List<ValorCalidad>>();
            BotonesEnable = false;
            IsBusy = true;
            // listaValores holds the current definitions. The formula code below also looks up its
            // operands here by orden.
            listaValores = await _calidadService.CargarValoresCalidad(maquinaActual);
            // With no definitions for the machine there is nothing to show, so the else branch
            // hides the container and offers to leave the page.
            if (listaValores.Count > 0)
            {
                listaHistoricoValores = await _calidadService.CargarHistoricoValoresCalidad(maquinaActual);
                listaUtillajes = new List<ListaNumSerieUtillajeParaAsociar>();
                // Only history rows whose frecuencia string equals
                // frecuenciaSeleccionada.ToString() are kept. The formula lookups later search
                // this filtered list.
                listaHistoricoValores = (listaHistoricoValores.ToList().FindAll(x => x.frecuencia == frecuenciaSeleccionada.ToString())).ToObservableCollection();
                // After the filter every row shares one frecuencia string, so the grouping yields
                // at most one group. int.Parse throws if that string is not an integer.
                var historicoAgrupado = listaHistoricoValores.OrderBy(x => int.Parse(x.frecuencia)).GroupBy(x => x.frecuencia);
                var listaEnlazada = new ObservableCollection<ValorCalidad>();
                foreach (var grupo in historicoAgrupado)
                {
                    foreach (var agrupado in grupo)
                    {
                        // A history row is paired with the definition that has the same
                        // idOFs_Operaciones_Valor and history-operation id. Rows with no such
                        // definition are skipped and produce no output item.
                        var elegido = listaValores.ToList().Find(p => p.idOFs_Operaciones_Valor == agrupado.idOFs_Operaciones_Valor && p.idHistoricoOperaciones == agrupado.idHistorico_operaciones);
                        if (elegido == null)
                        {
                            continue;
                        }

                        if (elegido != null && elegido.utillaje > 0 && listaUtillajes.Count > 0)
                        {
                            elegido.serieUtillaje = listaUtillajes.Find(x => x.idConsumible == elegido.utillaje).numSerieLista;
                            elegido.mostrarUtillaje = true;
                        }

                       

                        // The definition's nominal and tolerances are the defaults. Any non-empty
                        // value stored on the history row replaces them.
                        var valorNominal = elegido.valorNominal;
                        var tmin = elegido.toleranciaMin;
                        var tmax = elegido.toleranciaMax;

                        // Commas become dots before parsing with the invariant culture, so "12,5"
                        // and "12.5" both give 12.5 on any device locale.
                        if (!string.IsNullOrEmpty(agrupado.vnominal))
                        {
                            valorNominal = double.Parse(agrupado.vnominal.Replace(',', '.'), CultureInfo.InvariantCulture);
                        }
                        if (!string.IsNullOrEmpty(agrupado.minimo))
                        {
                            tmin = double.Parse(agrupado.minimo.Replace(',', '.'), CultureInfo.InvariantCulture);
                        }
                        if (!string.IsNullOrEmpty(agrupado.maximo))
                        {
                            tmax = double.Parse(agrupado.maximo.Replace(',', '.'), CultureInfo.InvariantCulture);
                        }
                        // The new item takes its configuration (order, names, tolerances,
                        // frequency settings, tool data) from the definition. The recorded data
                        // comes from the history row: the reading, the tool serial id, the
                        // out-of-limits flag, the operator, the photo fields, the frequency and
                        // the row id.
                        var auxiliar = new ValorCalidad(-1,
                            agrupado.idOFs_Operaciones_Valor,
                            -1,
                            agrupado.idHistorico_operaciones,
                            elegido.orden, 
                            elegido.valor,
                            elegido.nombreControl,
                            elegido.nombreTolerancia,
                            elegido.icono,
                            elegido.icono64,
                            valorNominal,
                            tmin,
                            tmax,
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

                        // For values read from the machine that are not yet validated, the
                        // displayed measurement comes from valorVariable, with its decimal comma
                        // changed to a dot.
                        if(auxiliar.desdeMaquina && !auxiliar.validada) {
                            auxiliar.Medicion = auxiliar.valorVariable.Replace(',', '.');
                        }
                        // A formula value gets its Medicion computed from other readings in the
                        // same frequency. A plain value instead registers itself as a key that
                        // formulas can reference.
                        if (auxiliar.esFuncion)
                        {
                            // Only formulas beginning with '=' are evaluated. Any other text
                            // leaves Medicion null.
                            if (auxiliar.funcion.Length > 0 && auxiliar.funcion[0] == '=')
                            {
                                try
                                {
                                    var resultado = 0.0;

                                    var listaSignoNumeroFuncion = new List<string>();

                                    // After the '=' is removed, each match is a run of operator or
                                    // '#' characters followed by digits, and empty matches are
                                    // dropped. For example, "#1+#2*2" yields the tokens "#1",
                                    // "+#2" and "*2".
                                    string expresionRegular = @"([+#-\/\*]*)(\d*)";
                                    MatchCollection coincidencias = Regex.Matches(auxiliar.funcion.Substring(1), expresionRegular);

                                    foreach (Match h in coincidencias)
                                    {
                                        if (!string.IsNullOrEmpty(h.Value)) {
                                            listaSignoNumeroFuncion.Add(h.Value);
                                        }
                                        
                                    }

                                    // Tokens are applied strictly from left to right, with no
                                    // operator precedence. If value 1 holds "3,5" and value 2
                                    // holds "1,5", then "#1+#2*2" gives (3.5 + 1.5) * 2 = 10.
                                    for (int i = 0; i < listaSignoNumeroFuncion.Count; i++)
                                    {
                                        if (i == 0)
                                        {
                                            var item = listaSignoNumeroFuncion[i];

                                            // A leading '#' means the number after it is the orden
                                            // of another value, whose recorded reading becomes the
                                            // starting result.
                                            if (item[0] == '#')
                                            {
                                                var variable = item.ToString().Substring(1);
                                                var cota1ABuscar = int.Parse(variable.ToString());
                                                try {
                                                    // The formula is added to the referenced value's
                                                    // list only if that key already exists. A plain
                                                    // value therefore has to be processed earlier in the
                                                    // loop for the link to be recorded. Duplicates are
                                                    // avoided with Contains.
                                                    if (dictValoresFuncion.ContainsKey(cota1ABuscar) && !dictValoresFuncion[cota1ABuscar].Contains(auxiliar)) {
                                                        dictValoresFuncion[cota1ABuscar].Add(auxiliar);
                                                    }
                                                }
                                                catch (Exception e) {
                                                    Console.WriteLine("Encontramos el fallo1");
                                                }
                                                // If no definition or no history row matches the
                                                // orden, the lookup returns null and the property
                                                // access throws. The outer catch then leaves
                                                // Medicion null.
                                                var cota1Aux = listaValores.ToList().Find(p => p.orden == cota1ABuscar);

                                                var cota1AuxHistorico = listaHistoricoValores.ToList().Find(x =>
                                                x.idHistorico_operaciones == cota1Aux.idHistoricoOperaciones &&
                                                x.idOFs_Operaciones_Valor == cota1Aux.idOFs_Operaciones_Valor &&
                                                x.frecuencia == agrupado.frecuencia);

                                                // A referenced value with no reading yet counts as
                                                // 0.
                                                if(!string.IsNullOrEmpty(cota1AuxHistorico.valor)) {
                                                    resultado = double.Parse(cota1AuxHistorico.valor.ToString().Replace(',', '.'),
                                                    CultureInfo.InvariantCulture);
                                                }
                                                else {
                                                    resultado = 0;
                                                }
                                            }
                                            else
                                            {
                                                // A first token without '#' is parsed as a number,
                                                // so a formula like "=10-#2" starts from 10.
                                                resultado = double.Parse(item.Replace(',', '.'), CultureInfo.InvariantCulture);
                                            }
                                        }
                                        else
                                        {
                                            var item = listaSignoNumeroFuncion[i];
                                            // In every later token the first character is the
                                            // operator. The rest is either "#" plus an orden or a
                                            // literal number.
                                            var signo = item[0];
                                            var otroItem = item.ToString().Substring(1);
                                            var cota1ABuscar = 0;
                                            double valor1;

                                            if (otroItem[0] == '#')
                                            {

                                                cota1ABuscar = int.Parse(otroItem.ToString().Substring(1));
                                                var cota1Aux = listaValores.ToList().Find(p => p.orden == cota1ABuscar);

                                                var cota1AuxHistorico = listaHistoricoValores.ToList().Find(x =>
                                                x.idHistorico_operaciones == cota1Aux.idHistoricoOperaciones &&
                                                x.idOFs_Operaciones_Valor == cota1Aux.idOFs_Operaciones_Valor &&
                                                x.frecuencia == agrupado.frecuencia);

                                                if(string.IsNullOrEmpty(cota1AuxHistorico.valor)) {
                                                    valor1 = 0;
                                                }
                                                else {
                                                    valor1 = double.Parse(cota1AuxHistorico.valor.ToString().Replace(',', '.'),
                                                    CultureInfo.InvariantCulture);
                                                }
                                            }
                                            else
                                            {
                                                // -1 marks a literal operand, so the registration
                                                // step below is skipped for it.
                                                cota1ABuscar = -1;
                                                valor1 = double.Parse(otroItem.Replace(',', '.'),
                                                    CultureInfo.InvariantCulture);
                                            }


                                            try {
                                                if (cota1ABuscar != -1 && dictValoresFuncion.ContainsKey(cota1ABuscar) && !dictValoresFuncion[cota1ABuscar].Contains(auxiliar)) {
                                                    dictValoresFuncion[cota1ABuscar].Add(auxiliar);
                                                }
                                            }
                                            catch (Exception e) {
                                                Console.WriteLine("Encontramos el fallo2");
                                            }

                                            // Operators other than the four handled leave the
                                            // result unchanged. Division uses double, so dividing
                                            // by 0 gives infinity or NaN instead of throwing.
                                            switch (signo)
                                            {
                                                case '-':
                                                    {
                                                        resultado -= valor1;
                                                        break;
                                                    }
                                                case '+':
                                                    resultado += valor1;
                                                    break;

                                                case '*':
                                                    resultado *= valor1;
                                                    break;

                                                case '/':
                                                    resultado /= valor1;
                                                    break;
                                            }
                                        }
                                    }
                                    // ToString formats with the current culture, and a decimal
                                    // comma is then turned into a dot so the text matches the
                                    // parse format used elsewhere.
                                    auxiliar.Medicion = resultado.ToString().Replace(',', '.');
                                }
                                catch (Exception)
                                {
                                    // Any parse or lookup failure in the formula leaves the
                                    // measurement empty, and the item is still added.
                                    auxiliar.Medicion = null;
                                }
                            }
                            else
                            {
                                auxiliar.Medicion = null;
                            }
                        }
                        else {
                            try {
                                // A plain value's orden becomes a key with an empty list. Formulas
                                // processed later in the loop add themselves to that list.
                                if (!dictValoresFuncion.ContainsKey(auxiliar.orden)) {
                                    dictValoresFuncion.Add(auxiliar.orden, new List<ValorCalidad>());
                                }
                            }
                            catch (Exception e) {
                                Console.WriteLine("Encontramos el fallo 8");
                            }
                        }
                        //Cargamos los utillajes
                        auxiliar.serieUtillaje = elegido.serieUtillaje;
                        // The flag is only ever set to true here, never cleared.
                        if (elegido.mostrarUtillaje)
                        {
                            auxiliar.mostrarUtillaje = true;
                        }

                        // -1 means no tool serial was recorded. Otherwise the picker index is the
                        // position of the serial entry whose id matches.
                        if (auxiliar.idUtillajeNSerie != -1)
                        {
                            auxiliar.selectedIndex = auxiliar.serieUtillaje.IndexOf(auxiliar.serieUtillaje.ToList().Find(p => p.id == auxiliar.idUtillajeNSerie));
                        }
                        listaEnlazada.Add(auxiliar);
                    }
                }

                // The list is assigned in one step after the loop, so the view gets the finished
                // collection and never a partially built one.
                ListaVistaUltimasValidadas = listaEnlazada;
                datosInicialesCargados = true;
                ContenedorDatosVisible = true;

            }
            else
            {
                ContenedorDatosVisible = false;
                // DisplayAlert returns false when the Cancel button is pressed. In that case the
                // page goes back and the modal is popped without being awaited.
                if (!await App.Current.MainPage.DisplayAlert("", LangFile.noCotasCalidad, "", LangFile.Cancelar))
                {
                    this.volverAtras();
                    Application.Current.MainPage.Navigation.PopModalAsync();
                }
            }
            // Both branches reach this point, so the busy indicator is cleared and the buttons are
            // re-enabled whether or not data was found.
            IsBusy = false;
            BotonesEnable = true;
        }

        /// <summary>
        /// Stores the tool index chosen in a picker on the matching row and records the current
        /// user as its operator.
        /// </summary>
        private void actualizarCombos(modeloEnvioDatosCombosUtillaje modelo) {
            IsBusy = true;
            // idLista picks the collection: 1 is ListaTab1, 4 is ListaTab4 and 5 is
            // ListaVistaUltimasValidadas. Any other id changes nothing.
            switch (modelo.idLista)
            {
                case 1:
                    {
                        // The row is found by its valor, and only the first match is updated. If
                        // no row matches, Find returns null and the assignment throws.
                        var valor = ListaTab1.ToList().Find(x => x.valor == modelo.valorEnLista);
                        valor.idOperario = GlobalObject.UserData.Id;
                        valor.selectedIndex = modelo.idSeleccionadoUtillaje;
                        break;
                    }
                case 4:
                    {
                        var valor = ListaTab4.ToList().Find(x => x.valor == modelo.valorEnLista);
                        valor.idOperario = GlobalObject.UserData.Id;
                        valor.selectedIndex = modelo.idSeleccionadoUtillaje;
                        break;
                    }
                case 5:
                    {
                        var valor = ListaVistaUltimasValidadas.ToList().Find(x => x.valor == modelo.valorEnLista);
                        valor.idOperario = GlobalObject.UserData.Id;
                        valor.selectedIndex = modelo.idSeleccionadoUtillaje;
                        break;
                    }
            }
            IsBusy = false;
        }
        /// <summary>
        /// Handles the "yes" button on a three-state check. If the row is already true it becomes
        /// null; if it is null or false it becomes true.
        /// </summary>
        private void actualizarSi(modeloEnvioDatosBotonesSiNo modelo)
        {
            IsBusy = true;
            switch (modelo.idLista)
            {
                case 1:
                    {
                        var valor = ListaTab1.ToList().Find(x => x.valor == modelo.valorEnLista);
                        valor.idOperario = GlobalObject.UserData.Id;
                        // ?? false treats an unset (null) check as not yes, so pressing yes on it
                        // sets true.
                        if (valor.checkeado ?? false)
                        {
                            valor.checkeado = null;
                        }
                        else
                        {
                            valor.checkeado = true;
                        }
                        break;
                    }
                case 4:
                    {
                        var valor = ListaTab4.ToList().Find(x => x.valor == modelo.valorEnLista);
                        valor.idOperario = GlobalObject.UserData.Id;
                        if (valor.checkeado ?? false)
                        {
                            valor.checkeado = null;
                        }
                        else
                        {
                            valor.checkeado = true;
                        }
                        break;
                    }
                case 5:
                    {
                        var valor = ListaVistaUltimasValidadas.ToList().Find(x => x.valor == modelo.valorEnLista);
                        valor.idOperario = GlobalObject.UserData.Id;
                        if (valor.checkeado ?? false)
                        {
                            valor.checkeado = null;
                        }
                        else
                        {
                            valor.checkeado = true;
                        }
                        break;
                    }
            }
            IsBusy = false;
        }

        /// <summary>
        /// Mirrors actualizarSi for the "no" button. If the row is already false it becomes null;
        /// if it is null or true it becomes false.
        /// </summary>
        private void actualizarNo(modeloEnvioDatosBotonesSiNo modelo) {
            IsBusy = true;
            switch (modelo.idLista)
            {
                case 1:
                    {
                        var valor = ListaTab1.ToList().Find(x => x.valor == modelo.valorEnLista);
                        valor.idOperario = GlobalObject.UserData.Id;
                        // The comparison on the nullable is true only when the value is exactly
                        // false, so a null row moves to false rather than back to null.
                        if (valor.checkeado == false)
                        {
                            valor.checkeado = null;
                        }
                        else
                        {
                            valor.checkeado = false;
                        }
                        break;
                    }
                case 4:
                    {
                        var valor = ListaTab4.ToList().Find(x => x.valor == modelo.valorEnLista);
                        valor.idOperario = GlobalObject.UserData.Id;
                        if (valor.checkeado == false)
                        {
                            valor.checkeado = null;
                        }
                        else
                        {
                            valor.checkeado = false;
                        }
                        break;
                    }
                case 5:
                    {
                        var valor = ListaVistaUltimasValidadas.ToList().Find(x => x.valor == modelo.valorEnLista);
                        valor.idOperario = GlobalObject.UserData.Id;
                        if (valor.checkeado == false)
                        {
                            valor.checkeado = null;
                        }
                        else
                        {
                            valor.checkeado = false;
                        }
                        break;
                    }
            }
            IsBusy = false;
        }

        #endregion
    }
}
