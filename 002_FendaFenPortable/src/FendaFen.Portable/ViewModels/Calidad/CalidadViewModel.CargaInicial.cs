/*
 * Builds the pending quality-check records for the current machine and fills the lists the quality
 * screen works from. It loads the configured quality values, their history and the tooling serial
 * numbers. From the history it decides whether first-piece checks are still owed. It then works
 * out which piece numbers need a record for each value, using staged sampling bands, an
 * operator-change window and a back-fill after an out-of-limits check. Missing rows are created
 * through _calidadService and added to listaHistoricoValores and listaUtillajes before
 * calcularDatosTabs runs. A failed creation calls volverAtras and pops the modal page; an
 * exception is only logged and clears IsBusy.
 */
using FendaFen.Portable.Models;
using FendaFen.Portable.Models.Calidad;
using FendaFen.Portable.Auxiliares;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FendaFen.Portable.Idiomas;
using EzSmb;
using Newtonsoft.Json.Linq;
using FendaFen.Portable.Services;
using Plugin.LocalNotifications;

namespace FendaFen.Portable.ViewModels.Calidad
{
    public partial class CalidadViewModel : BaseModel
    {
        /// <summary>
        /// Runs the whole load as one async sequence against _calidadService. Each
        /// Crear_ValoresCalidad call that returns -1 ends the method early with navigation back.
        /// Any exception thrown along the way, including parse and indexing errors on odd history
        /// data, lands in the catch at the end.
        /// </summary>
        private async Task cargarDatosIniciales()
        {
            try
            {
                // Resets per-load state so a repeated call starts clean: a new function-value
                // dictionary, no selected modal value, the operator id taken from the logged-in
                // user, and the container and buttons kept hidden and disabled while loading.
                dictValoresFuncion = new Dictionary<int, List<ValorCalidad>>();
                valorCalidadSeleccionadoModal = null;
                idOperario = GlobalObject.UserData.Id;
                datosInicialesCargados = false;
                BotonesEnable = false;
                ContenedorDatosVisible = false;
                AbrirPopUpFoto = false;

                // Set only in the normal sampling path when the lowest pending piece was left by
                // another operator, or when the machine flags a tool change; it turns on the
                // cambioOperario sampling window and chooses the delete-and-recreate path when
                // frequencies are reset.
                bool hayCambioOperario = false;
                // First piece number the sampling loop starts from; it stays 1 unless the
                // first-piece history or a reset from another operator moves it forward.
                int valorComienzoAuxiliar = 1;
                // -1 means no piece validated by another operator was found, and in that case the
                // start number is left as it was.
                int ultimaValidada = -1;

                IsBusy = true;

                // True while first-piece checks are still owed; it sends control to the final else
                // branch, which only creates first-piece records and skips band sampling entirely.
                bool seguirPidiendoCotas = false;

                // Length of the current run of validated frequencies with no out-of-limits value;
                // it is also reused later to work out how many first pieces remain.
                int cuantasValidadas = 0;

                listaValores = await _calidadService.CargarValoresCalidad(maquinaActual);

                // With no configured values, control goes to the else branch at the end, which
                // hides the data and offers the user a way back.
                if (listaValores.Count > 0)
                {
                    listaHistoricoValores = await _calidadService.CargarHistoricoValoresCalidad(maquinaActual);

                    // Builds a comma-separated list of distinct tooling ids and leaves out -1. For
                    // example, utillaje values 7, -1, 7, 9 give "7,9", which fetches the serial
                    // numbers for every value's tooling in one call.
                    string consumibleID = string.Join(",", (listaValores.ToList().FindAll(x => x.utillaje != -1)).Select(x => x.utillaje).Distinct().ToList());

                    listaUtillajesDB = await _calidadService.getdatosSerieUtillaje(consumibleID);

                    // Lowest piece number among unvalidated history records, and the start of the
                    // operator-change window; it stays -1 when nothing is pending.
                    int ultimaValidadaOperarioAnterior = -1;
                    listaUtillajes = new List<ListaNumSerieUtillajeParaAsociar>();

                    if (listaHistoricoValores.Count > 0)
                    {
                        // Groups validated records by frequency string in ascending numeric order;
                        // LINQ GroupBy keeps first-occurrence order, so the groups come out by
                        // piece number.
                        var listaHistoricoValoresAgrupada = listaHistoricoValores.ToList().FindAll(x => x.validada == true).OrderBy(x => int.Parse(x.frecuencia)).GroupBy(x => x.frecuencia);


                        cuantasValidadas = 0;
                        // Counts the run of in-limits frequencies that ends at the highest one,
                        // resetting to zero on any group with an out-of-limits value. For example,
                        // frequencies 1 ok, 2 out, 3 ok, 4 ok give 1, 0, 1, 2, so cuantasValidadas
                        // ends at 2.
                        foreach (var item in listaHistoricoValoresAgrupada)
                        {
                            if (item.ToList().Any(x => x.valorFueraLimites == true) == false)
                            {
                                cuantasValidadas++;
                            }
                            else if (item.ToList().Any(x => x.valorFueraLimites == true))
                            {
                                cuantasValidadas = 0;
                            }
                        }

                        // First-piece checks are still owed when a first-piece count is configured
                        // and the clean run is shorter than it; with 3 required and a run of 2,
                        // seguirPidiendoCotas becomes true.
                        if (numPrimerasPiezasOk > 0 && numPrimerasPiezasOk > cuantasValidadas)
                        {
                            seguirPidiendoCotas = true;
                        }
                        else
                        {
                            seguirPidiendoCotas = false;

                            // Once enough first pieces passed, sampling starts after the newest
                            // first-piece record by validation date; a frecuencia of "5" gives a
                            // start of 6. If no record has esPrimera set, indexing [0] throws and
                            // the outer catch ends the load.
                            if (numPrimerasPiezasOk > 0 && numPrimerasPiezasOk <= cuantasValidadas)
                            {
                                valorComienzoAuxiliar = int.Parse(listaHistoricoValores.ToList().FindAll(x => x.esPrimera == true).OrderByDescending(x => x.fechaValidacion).ToList()[0].frecuencia) + 1;
                            }

                            // Unvalidated records grouped in ascending numeric order, so the first
                            // record of the first group is the lowest piece still waiting for an
                            // answer.
                            var listaHistoricoValoresAgrupada2 = listaHistoricoValores.ToList().FindAll(x => x.validada == false).OrderBy(x => int.Parse(x.frecuencia)).GroupBy(x => x.frecuencia);

                            if (listaHistoricoValoresAgrupada2.ToList().Count > 0)
                            {
                                ultimaValidadaOperarioAnterior = int.Parse(listaHistoricoValoresAgrupada2.ToList()[0].ToList()[0].frecuencia);
                                // Validated records ordered by newest validation date first, so
                                // the first record of the first group is the latest validation.
                                var listaHistoricoValoresAgrupadaUltimasValidadas = listaHistoricoValores.ToList().FindAll(x => x.validada == true).OrderByDescending(x => x.fechaValidacion).GroupBy(x => x.frecuencia);

                                // && binds tighter than ||, so an operator change is detected
                                // either when the lowest pending piece belongs to another operator
                                // and the latest validation, if there is one, was not made by this
                                // operator, or whenever the machine reports a tool change.
                                if (listaHistoricoValoresAgrupada2.ToList()[0].ToList()[0].idOperario != idOperario && (listaHistoricoValoresAgrupadaUltimasValidadas.ToList().Count <= 0 || listaHistoricoValoresAgrupadaUltimasValidadas.ToList()[0].ToList()[0].idOperarioValidacion != idOperario) || maquinaActual.cambioDeHerramienta == true)
                                {
                                    hayCambioOperario = true;
                                }
                            }
                        }
                    }
                    else if (numPrimerasPiezasOk > 0)
                    {
                        // With no history at all but a first-piece count configured, the first
                        // pieces are still owed from piece 1.
                        seguirPidiendoCotas = true;
                    }

                    if (seguirPidiendoCotas == false)
                    {
                        // Collects every record the sampling steps decide should exist; it is
                        // compared with or written over the stored history further down.
                        List<ValorHistoricoCalidad> listaHistoricoCalidadAuxilia = new List<ValorHistoricoCalidad>();
                        // When frequencies are reset, numbering restarts after the latest piece
                        // validated by a different operator.
                        if (resetearFrecuencias == true)
                        {
                            var listaHistoricoValoresAgrupadaValidadasOtroOperario = listaHistoricoValores.ToList().FindAll(x => x.validada == true && x.idOperarioValidacion != idOperario).OrderByDescending(x => x.fechaValidacion).GroupBy(x => x.frecuencia);

                            if (listaHistoricoValoresAgrupadaValidadasOtroOperario.ToList().Count > 0)
                            {
                                ultimaValidada = int.Parse(listaHistoricoValoresAgrupadaValidadasOtroOperario.ToList()[0].ToList()[0].frecuencia);
                            }

                            if (ultimaValidada != -1)
                            {
                                // For example, a latest validation by another operator on piece 12
                                // makes sampling start at 13 and overrides any first-piece start
                                // set earlier.
                                valorComienzoAuxiliar = ultimaValidada + 1;
                            }

                            // Copies validated rows from other operators, or every validated row
                            // when the tool changed, into the list. When hayCambioOperario is also
                            // true, the delete-and-recreate branch below writes them back together
                            // with the new pending rows.
                            if (listaHistoricoValores.ToList().FindAll(x => x.validada == true && (x.idOperarioValidacion != idOperario || maquinaActual.cambioDeHerramienta == true)).Count > 0)
                            {
                                foreach (var item in listaHistoricoValores.ToList().FindAll(x => x.validada == true && (x.idOperarioValidacion != idOperario || maquinaActual.cambioDeHerramienta == true)))
                                {
                                    listaHistoricoCalidadAuxilia.Add(item);
                                }
                            }
                        }

                        //Crear en BD los registros que faltan sin respuesta por parte del usuario con el resultado Ok
                        foreach (ValorCalidad valor in listaValores)
                        {
                            // Start and end piece numbers for up to five staged sampling bands and
                            // a final rest band per value; a band left at -1..-1 cannot match the
                            // piece numbers the loop visits.
                            int valorComienzoCalFrec1 = -1, valorFinalCalFrec1 = -1, valorComienzoCalFrec2 = -1, valorFinalCalFrec2 = -1, valorComienzoCalFrec3 = -1, valorFinalCalFrec3 = -1, valorComienzoCalFrec4 = -1, valorFinalCalFrec4 = -1,
                               valorComienzoCalFrec5 = -1, valorFinalCalFrec5 = -1, valorComienzoCalResto = -1, valorFinalCalResto = -1;


                            ObservableCollection<numSerieUtillaje> utiLista = new ObservableCollection<numSerieUtillaje>();

                            // Adds one tooling entry per value that has tooling, holding that
                            // tool's serial numbers; two values sharing a tool give two entries
                            // with the same idConsumible.
                            if (valor.utillaje > 0)
                            {
                                utiLista = listaUtillajesDB.ToList().FindAll(x => x.idConsumible == valor.utillaje).ToObservableCollection();
                                var consumibleUtillaje = new ListaNumSerieUtillajeParaAsociar();
                                consumibleUtillaje.numSerieLista = utiLista;
                                consumibleUtillaje.idConsumible = valor.utillaje;
                                listaUtillajes.Add(consumibleUtillaje);
                            }

                            // Bands are chained back to back from the start number, and a band is
                            // only laid out if every earlier one has a count. For example, start
                            // 1, frequency1 count 5, frequency2 count 10 and no frequency3 give
                            // band 1 = 1..5, band 2 = 6..15 and rest = 16..cantidad. With
                            // frequency1_cant at 0 no band is set, and only the operator-change
                            // window can add records.
                            if (valor.frecuencia1_cant > 0)
                            {
                                valorComienzoCalFrec1 = valorComienzoAuxiliar;
                                valorFinalCalFrec1 = valorComienzoCalFrec1 + valor.frecuencia1_cant - 1;

                                if (valor.frecuencia2_cant > 0)
                                {
                                    valorComienzoCalFrec2 = valorFinalCalFrec1 + 1;
                                    valorFinalCalFrec2 = valorComienzoCalFrec2 + valor.frecuencia2_cant - 1;

                                    if (valor.frecuencia3_cant > 0)
                                    {
                                        valorComienzoCalFrec3 = valorFinalCalFrec2 + 1;
                                        valorFinalCalFrec3 = valorComienzoCalFrec3 + valor.frecuencia3_cant - 1;

                                        if (valor.frecuencia4_cant > 0)
                                        {
                                            valorComienzoCalFrec4 = valorFinalCalFrec3 + 1;
                                            valorFinalCalFrec4 = valorComienzoCalFrec4 + valor.frecuencia4_cant - 1;

                                            if (valor.frecuencia5_cant > 0)
                                            {
                                                valorComienzoCalFrec5 = valorFinalCalFrec4 + 1;
                                                valorFinalCalFrec5 = valorComienzoCalFrec5 + valor.frecuencia5_cant - 1;

                                                valorComienzoCalResto = valorFinalCalFrec5 + 1;
                                                valorFinalCalResto = valor.cantidad;
                                            }
                                            else
                                            {
                                                valorComienzoCalResto = valorFinalCalFrec4 + 1;
                                                valorFinalCalResto = valor.cantidad;
                                            }
                                        }
                                        else
                                        {
                                            valorComienzoCalResto = valorFinalCalFrec3 + 1;
                                            valorFinalCalResto = valor.cantidad;
                                        }
                                    }
                                    else
                                    {
                                        valorComienzoCalResto = valorFinalCalFrec2 + 1;
                                        valorFinalCalResto = valor.cantidad;
                                    }
                                }
                                else
                                {
                                    valorComienzoCalResto = valorFinalCalFrec1 + 1;
                                    valorFinalCalResto = valor.cantidad;
                                }
                            }

                            // Visits every piece number from the start up to cantidad inclusive;
                            // when the start is already past cantidad, no record is produced for
                            // this value.
                            for (int i = valorComienzoAuxiliar; i <= valor.cantidad; i++)
                            {
                                // The operator-change window runs from the lowest pending piece
                                // through cambioOperario_cant more pieces. Because it is tested
                                // first in the else-if chain, it overrides the bands inside that
                                // span. It applies only when frequencies are not being reset.
                                if (resetearFrecuencias == false && hayCambioOperario == true && i >= ultimaValidadaOperarioAnterior && i <= ultimaValidadaOperarioAnterior + valor.cambioOperario_cant)
                                {
                                    // Same sampling rule as the bands: a piece is taken when its
                                    // 1-based offset modulo porcen2 is below porcen1. With porcen1
                                    // 1, porcen2 3 and window start 10, pieces 10 and 11 give 1
                                    // and 2 and are skipped, while 12 gives 0 and is taken. A
                                    // porcen2 of 0 throws DivideByZeroException, which the outer
                                    // catch handles.
                                    if (((i - ultimaValidadaOperarioAnterior + 1) % valor.cambioOperario_porcen2) < valor.cambioOperario_porcen1)
                                    {
                                        // Every branch builds the record with the same constructor
                                        // arguments; only the source value and the piece number i,
                                        // stored as the frequency string, differ.
                                        var valoresCal2 = new ValorHistoricoCalidad(-1, maquinaActual.id, valor.idHistoricoOperaciones, valor.idOFs_Operaciones_Valor, null, "", false, "", "", DateTime.Now, -1, i.ToString(), -1, false, null, -1, inputarSoloDecimales, valor.tipoFrecuencia);
                                        listaHistoricoCalidadAuxilia.Add(valoresCal2);
                                    }
                                }

                                else if (i >= valorComienzoCalFrec1 && i <= valorFinalCalFrec1)
                                {
                                    // Within band 1 the offset counts from the band start. For
                                    // example, porcen1 2, porcen2 5 and band start 1 give
                                    // remainders 1,2,3,4,0 for pieces 1..5, so pieces 1 and 5 of
                                    // every five are taken.
                                    if (((i - valorComienzoCalFrec1 + 1) % valor.frecuencia1_porcen2) < valor.frecuencia1_porcen1)
                                    {
                                        var valoresCal = new ValorHistoricoCalidad(-1, maquinaActual.id, valor.idHistoricoOperaciones, valor.idOFs_Operaciones_Valor, null, "", false, "", "", DateTime.Now, -1, i.ToString(), -1, false, null, -1, inputarSoloDecimales, valor.tipoFrecuencia);
                                        listaHistoricoCalidadAuxilia.Add(valoresCal);
                                    }
                                }
                                else if (i >= valorComienzoCalFrec2 && i <= valorFinalCalFrec2)
                                {
                                    if (((i - valorComienzoCalFrec2 + 1) % valor.frecuencia2_porcen2) < valor.frecuencia2_porcen1)
                                    {
                                        var valoresCal3 = new ValorHistoricoCalidad(-1, maquinaActual.id, valor.idHistoricoOperaciones, valor.idOFs_Operaciones_Valor, null, "", false, "", "", DateTime.Now, -1, i.ToString(), -1, false, null, -1, inputarSoloDecimales, valor.tipoFrecuencia);
                                        listaHistoricoCalidadAuxilia.Add(valoresCal3);
                                    }
                                }
                                else if (i >= valorComienzoCalFrec3 && i <= valorFinalCalFrec3)
                                {
                                    if (((i - valorComienzoCalFrec3 + 1) % valor.frecuencia3_porcen2) < valor.frecuencia3_porcen1)
                                    {
                                        var valoresCal4 = new ValorHistoricoCalidad(-1, maquinaActual.id, valor.idHistoricoOperaciones, valor.idOFs_Operaciones_Valor, null, "", false, "", "", DateTime.Now, -1, i.ToString(), -1, false, null, -1, inputarSoloDecimales, valor.tipoFrecuencia);
                                        listaHistoricoCalidadAuxilia.Add(valoresCal4);
                                    }
                                }
                                else if (i >= valorComienzoCalFrec4 && i <= valorFinalCalFrec4)
                                {
                                    if (((i - valorComienzoCalFrec4 + 1) % valor.frecuencia4_porcen2) < valor.frecuencia4_porcen1)
                                    {
                                        var valoresCal5 = new ValorHistoricoCalidad(-1, maquinaActual.id, valor.idHistoricoOperaciones, valor.idOFs_Operaciones_Valor, null, "", false, "", "", DateTime.Now, -1, i.ToString(), -1, false, null, -1, inputarSoloDecimales, valor.tipoFrecuencia);
                                        listaHistoricoCalidadAuxilia.Add(valoresCal5);
                                    }
                                }
                                else if (i >= valorComienzoCalFrec5 && i <= valorFinalCalFrec5)
                                {
                                    if (((i - valorComienzoCalFrec5 + 1) % valor.frecuencia5_porcen2) < valor.frecuencia5_porcen1)
                                    {
                                        var valoresCal6 = new ValorHistoricoCalidad(-1, maquinaActual.id, valor.idHistoricoOperaciones, valor.idOFs_Operaciones_Valor, null, "", false, "", "", DateTime.Now, -1, i.ToString(), -1, false, null, -1, inputarSoloDecimales, valor.tipoFrecuencia);
                                        listaHistoricoCalidadAuxilia.Add(valoresCal6);
                                    }
                                }
                                else if (i >= valorComienzoCalResto && i <= valorFinalCalResto)
                                {
                                    // The rest band runs to cantidad and uses its own porcen pair,
                                    // so sampling continues past the staged bands until the order
                                    // quantity.
                                    if (((i - valorComienzoCalResto + 1) % valor.resto_porcen2) < valor.resto_porcen1)
                                    {

                                        var valoresCal7 = new ValorHistoricoCalidad(-1, maquinaActual.id, valor.idHistoricoOperaciones, valor.idOFs_Operaciones_Valor, null, "", false, "", "", DateTime.Now, -1, i.ToString(), -1, false, null, -1, inputarSoloDecimales, valor.tipoFrecuencia);
                                        listaHistoricoCalidadAuxilia.Add(valoresCal7);
                                    }
                                }
                            }

                        }


                        // Without an operator change, or with one but no reset, missing rows are
                        // added incrementally; only an operator change together with a reset takes
                        // the delete-and-recreate path.
                        if ((hayCambioOperario == false) || (hayCambioOperario == true && resetearFrecuencias == false))
                        {
                            // With no stored history, everything sampled is created at once, minus
                            // time-based values (tipoFrecuencia 2), which
                            // Crear_ValoresCalidad_Tiempo handles below. The filtered list then
                            // becomes the working history.
                            if (listaHistoricoValores.Count == 0)
                            {
                                listaHistoricoCalidadAuxilia = listaHistoricoCalidadAuxilia.Where(f => f.tipoFrecuencia != 2).ToList();

                                // The service reports failure as -1; the load stops and the page
                                // is closed rather than showing a partial plan.
                                if (await _calidadService.Crear_ValoresCalidad(listaHistoricoCalidadAuxilia) == -1)
                                {
                                    volverAtras();
                                    Application.Current.MainPage.Navigation.PopModalAsync();
                                    return;
                                }
                                else
                                {
                                    listaHistoricoValores = new ObservableCollection<ValorHistoricoCalidad>(listaHistoricoCalidadAuxilia);
                                }
                            }
                            else
                            {
                                // Reconciliation only runs when the stored and sampled counts
                                // differ; with equal counts nothing is added.
                                if (listaHistoricoValores.Count > 0 && listaHistoricoValores.Count != listaHistoricoCalidadAuxilia.Count)
                                {
                                    List<ValorHistoricoCalidad> listaAux = new List<ValorHistoricoCalidad>();

                                    foreach (var valorHisto in listaHistoricoCalidadAuxilia)
                                    {
                                        // A sampled row counts as missing when no stored row
                                        // shares its operation history id, value id and numeric
                                        // frequency; int.Parse makes "07" and "7" match. Missing
                                        // rows also go into listaHistoricoValores so the later
                                        // steps see them.
                                        if (listaHistoricoValores.Any(p => p.idHistorico_operaciones == valorHisto.idHistorico_operaciones && p.idOFs_Operaciones_Valor == valorHisto.idOFs_Operaciones_Valor && int.Parse(p.frecuencia) == int.Parse(valorHisto.frecuencia)) == false && valorHisto.tipoFrecuencia != 2)
                                        {
                                            listaAux.Add(valorHisto);
                                            listaHistoricoValores.Add(valorHisto);
                                        }
                                    }

                                    if (listaAux.Count > 0)
                                    {
                                        listaAux = new List<ValorHistoricoCalidad>(listaAux.Where(f => f.tipoFrecuencia != 2));

                                        if (await _calidadService.Crear_ValoresCalidad(listaAux) == -1)
                                        {
                                            volverAtras();
                                            Application.Current.MainPage.Navigation.PopModalAsync();
                                            return;
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            if (resetearFrecuencias)
                            {

                                // Wipes the machine's stored history before writing the recomputed
                                // list; if the delete reports zero or fewer rows, nothing is
                                // recreated and the history loaded earlier stays in use.
                                var result = await _calidadService.Eliminar_HistoricoValoresCalidad(maquinaActual);

                                if (result > 0)
                                {
                                    listaHistoricoCalidadAuxilia = listaHistoricoCalidadAuxilia.Where(f => f.tipoFrecuencia != 2).ToList();

                                    if (await _calidadService.Crear_ValoresCalidad(listaHistoricoCalidadAuxilia) == -1)
                                    {
                                        volverAtras();
                                        Application.Current.MainPage.Navigation.PopModalAsync();
                                        return;
                                    }
                                    else
                                    {
                                        listaHistoricoValores = new ObservableCollection<ValorHistoricoCalidad>(listaHistoricoCalidadAuxilia);
                                    }
                                }
                            }
                        }

                        //El funcionamiento por tiempo de Calidad
                        if (listaValores.Where(f => f.tipoFrecuencia == 2).Count() > 0)
                        {
                            // Time-based values are created on the service side from the machine's
                            // operation, serial, casting and batch data, so history is reloaded
                            // afterwards to pick up those rows.
                            var resultadoGuardadoDatosTiempoCalidad = await _calidadService.Crear_ValoresCalidad_Tiempo(maquinaActual.id, maquinaActual.idOperacion, maquinaActual.numeroSerieHP, maquinaActual.coladaHP, maquinaActual.loteHP);

                            listaHistoricoValores = await _calidadService.CargarHistoricoValoresCalidad(maquinaActual);
                        }

                        // Runs the back-fill unless both the critical and non-critical policies
                        // are 2. Only policies 1, 3 and 4 have branches below, so any other value
                        // creates nothing here.
                        if (idPiezaNoOkNoCriticas != 2 || idPiezaNoOkCriticas != 2)
                        {
                            List<ValorHistoricoCalidad> listaCalidadFrecuenciaSaltada = new List<ValorHistoricoCalidad>();

                            // Validated rows grouped by frequency with the newest validation
                            // first; the first group is the most recently validated piece.
                            var listaHistoricoValoresFrecuencia = listaHistoricoValores.ToList().FindAll(x => x.validada == true).OrderByDescending(x => x.fechaValidacion).GroupBy(x => x.frecuencia);
                            if (listaHistoricoValoresFrecuencia.ToList().Count > 0)
                            {
                                var listaUltimasFrecuencias = listaHistoricoValoresFrecuencia.ToList()[0].ToList();

                                // Back-fill is only needed when that latest piece had at least one
                                // value out of limits.
                                if (listaUltimasFrecuencias.Any(x => x.valorFueraLimites == true))
                                {
                                    var frecuenciaUltimasValidadas = int.Parse(listaUltimasFrecuencias[0].frecuencia);

                                    // Finds the highest-numbered validated piece other than the
                                    // latest one, or 0 if there is none; it is the lower bound for
                                    // back-filling. For example, latest 20 out of limits and
                                    // previous 15 lead to records for 19, 18, 17 and 16.
                                    var listaHistoricoValoresFrecuenciaActual = listaHistoricoValores.ToList().FindAll(x => x.validada == true && x.frecuencia != frecuenciaUltimasValidadas.ToString()).OrderByDescending(x => int.Parse(x.frecuencia)).GroupBy(x => x.frecuencia);

                                    int ultimaFrecuenciaActual = 0;

                                    if (listaHistoricoValoresFrecuenciaActual.ToList().Count > 0)
                                    {
                                        ultimaFrecuenciaActual = int.Parse(listaHistoricoValoresFrecuenciaActual.ToList()[0].Key);
                                    }

                                    bool hayDefectuoso = false;

                                    // If any value checked on the latest piece is marked critical,
                                    // the critical policy applies to the whole back-fill,
                                    // otherwise the non-critical one does. First throws when a
                                    // history row has no matching configured value, and the outer
                                    // catch ends the load.
                                    foreach (var item in listaUltimasFrecuencias)
                                    {

                                        var auxiliarIdValor = listaValores.First(x => x.idOFs_Operaciones_Valor == item.idOFs_Operaciones_Valor);

                                        if (auxiliarIdValor != null && auxiliarIdValor.critico == true)
                                        {
                                            hayDefectuoso = true;
                                            break;
                                        }
                                    }

                                    if (hayDefectuoso == true)
                                    {
                                        // Policy 1 back-fills every value that appears in the
                                        // latest validated piece.
                                        if (idPiezaNoOkCriticas == 1)
                                        {
                                            foreach (ValorCalidad val in listaValores)
                                            {
                                                if (listaUltimasFrecuencias.Any(x => x.idHistorico_operaciones == val.idHistoricoOperaciones && x.idOFs_Operaciones_Valor == val.idOFs_Operaciones_Valor))
                                                {
                                                    ObservableCollection<numSerieUtillaje> utiLista = new ObservableCollection<numSerieUtillaje>();

                                                    if (val.utillaje > 0)
                                                    {
                                                        utiLista = listaUtillajesDB.ToList().FindAll(x => x.idConsumible == val.utillaje).ToObservableCollection();
                                                        var consumibleUtillaje = new ListaNumSerieUtillajeParaAsociar();
                                                        consumibleUtillaje.numSerieLista = utiLista;
                                                        consumibleUtillaje.idConsumible = val.utillaje;
                                                        listaUtillajes.Add(consumibleUtillaje);
                                                    }

                                                    // Walks down from the piece before the failed one to
                                                    // just above the previous validated piece, adding
                                                    // only keys not already in history. Each new row
                                                    // goes into the local history, so repeated keys
                                                    // within this pass are not duplicated.
                                                    for (int i = frecuenciaUltimasValidadas - 1; i > ultimaFrecuenciaActual; i--)
                                                    {
                                                        if (listaHistoricoValores.Any(x => x.idHistorico_operaciones == val.idHistoricoOperaciones && x.idOFs_Operaciones_Valor == val.idOFs_Operaciones_Valor && x.frecuencia == i.ToString()) == false)
                                                        {
                                                            var valoresCal = new ValorHistoricoCalidad(-1, maquinaActual.id, val.idHistoricoOperaciones, val.idOFs_Operaciones_Valor, null, "", false, "", "", DateTime.Now, -1, i.ToString(), -1, false, null, -1, inputarSoloDecimales, val.tipoFrecuencia);
                                                            listaCalidadFrecuenciaSaltada.Add(valoresCal);
                                                            listaHistoricoValores.Add(valoresCal);
                                                        }
                                                    }
                                                }
                                            }

                                        }
                                        else if (idPiezaNoOkCriticas == 3)
                                        {
                                            // Policy 3 keeps a value when it appears in the latest
                                            // piece and is critical, or when it was out of limits
                                            // on that piece; every other value is skipped.
                                            foreach (ValorCalidad val in listaValores)
                                            {
                                                if (listaUltimasFrecuencias.Any(x => x.idHistorico_operaciones == val.idHistoricoOperaciones && x.idOFs_Operaciones_Valor == val.idOFs_Operaciones_Valor) == false || val.critico != true)
                                                {
                                                    if (listaUltimasFrecuencias.FindAll(x => x.valorFueraLimites == true).Any(x => x.idHistorico_operaciones == val.idHistoricoOperaciones && x.idOFs_Operaciones_Valor == val.idOFs_Operaciones_Valor) == false)
                                                    {
                                                        continue;
                                                    }
                                                }

                                                ObservableCollection<numSerieUtillaje> utiLista = new ObservableCollection<numSerieUtillaje>();

                                                if (val.utillaje > 0)
                                                {
                                                    utiLista = listaUtillajesDB.ToList().FindAll(x => x.idConsumible == val.utillaje).ToObservableCollection();
                                                    var consumibleUtillaje = new ListaNumSerieUtillajeParaAsociar();
                                                    consumibleUtillaje.numSerieLista = utiLista;
                                                    consumibleUtillaje.idConsumible = val.utillaje;
                                                    listaUtillajes.Add(consumibleUtillaje);
                                                }

                                                for (int i = frecuenciaUltimasValidadas - 1; i > ultimaFrecuenciaActual; i--)
                                                {
                                                    if (listaHistoricoValores.Any(x => x.idHistorico_operaciones == val.idHistoricoOperaciones && x.idOFs_Operaciones_Valor == val.idOFs_Operaciones_Valor && x.frecuencia == i.ToString()) == false)
                                                    {
                                                        var valoresCal = new ValorHistoricoCalidad(-1, maquinaActual.id, val.idHistoricoOperaciones, val.idOFs_Operaciones_Valor, null, "", false, "", "", DateTime.Now, -1, i.ToString(), -1, false, null, -1, inputarSoloDecimales, val.tipoFrecuencia);
                                                        listaCalidadFrecuenciaSaltada.Add(valoresCal);
                                                        listaHistoricoValores.Add(valoresCal);
                                                    }
                                                }
                                            }
                                        }
                                        else if (idPiezaNoOkCriticas == 4)
                                        {
                                            // Policy 4 back-fills only the values that were out of
                                            // limits on the latest validated piece.
                                            foreach (ValorCalidad val in listaValores)
                                            {
                                                if (listaUltimasFrecuencias.FindAll(x => x.valorFueraLimites == true).Any(x => x.idHistorico_operaciones == val.idHistoricoOperaciones && x.idOFs_Operaciones_Valor == val.idOFs_Operaciones_Valor) == true)
                                                {
                                                    ObservableCollection<numSerieUtillaje> utiLista = new ObservableCollection<numSerieUtillaje>();

                                                    if (val.utillaje > 0)
                                                    {
                                                        utiLista = listaUtillajesDB.ToList().FindAll(x => x.idConsumible == val.utillaje).ToObservableCollection();
                                                        var consumibleUtillaje = new ListaNumSerieUtillajeParaAsociar();
                                                        consumibleUtillaje.numSerieLista = utiLista;
                                                        consumibleUtillaje.idConsumible = val.utillaje;
                                                        listaUtillajes.Add(consumibleUtillaje);
                                                    }

                                                    for (int i = frecuenciaUltimasValidadas - 1; i > ultimaFrecuenciaActual; i--)
                                                    {
                                                        if (listaHistoricoValores.Any(x => x.idHistorico_operaciones == val.idHistoricoOperaciones && x.idOFs_Operaciones_Valor == val.idOFs_Operaciones_Valor && x.frecuencia == i.ToString()) == false)
                                                        {
                                                            var valoresCal = new ValorHistoricoCalidad(-1, maquinaActual.id, val.idHistoricoOperaciones, val.idOFs_Operaciones_Valor, null, "", false, "", "", DateTime.Now, -1, i.ToString(), -1, false, null, -1, inputarSoloDecimales, val.tipoFrecuencia);
                                                            listaCalidadFrecuenciaSaltada.Add(valoresCal);
                                                            listaHistoricoValores.Add(valoresCal);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Non-critical failures use the same three policies,
                                        // chosen by idPiezaNoOkNoCriticas, with the same per-value
                                        // filters as the critical branch.
                                        if (idPiezaNoOkNoCriticas == 1)
                                        {
                                            foreach (ValorCalidad val in listaValores)
                                            {
                                                if (listaUltimasFrecuencias.Any(x => x.idHistorico_operaciones == val.idHistoricoOperaciones && x.idOFs_Operaciones_Valor == val.idOFs_Operaciones_Valor))
                                                {
                                                    ObservableCollection<numSerieUtillaje> utiLista = new ObservableCollection<numSerieUtillaje>();

                                                    if (val.utillaje > 0)
                                                    {
                                                        utiLista = listaUtillajesDB.ToList().FindAll(x => x.idConsumible == val.utillaje).ToObservableCollection();
                                                        var consumibleUtillaje = new ListaNumSerieUtillajeParaAsociar();
                                                        consumibleUtillaje.numSerieLista = utiLista;
                                                        consumibleUtillaje.idConsumible = val.utillaje;
                                                        listaUtillajes.Add(consumibleUtillaje);
                                                    }

                                                    for (int i = frecuenciaUltimasValidadas - 1; i > ultimaFrecuenciaActual; i--)
                                                    {
                                                        if (listaHistoricoValores.Any(x => x.idHistorico_operaciones == val.idHistoricoOperaciones && x.idOFs_Operaciones_Valor == val.idOFs_Operaciones_Valor && x.frecuencia == i.ToString()) == false)
                                                        {
                                                            var valoresCal = new ValorHistoricoCalidad(-1, maquinaActual.id, val.idHistoricoOperaciones, val.idOFs_Operaciones_Valor, null, "", false, "", "", DateTime.Now, -1, i.ToString(), -1, false, null, -1, inputarSoloDecimales, val.tipoFrecuencia);
                                                            listaCalidadFrecuenciaSaltada.Add(valoresCal);
                                                            listaHistoricoValores.Add(valoresCal);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        else if (idPiezaNoOkNoCriticas == 3)
                                        {
                                            foreach (ValorCalidad val in listaValores)
                                            {
                                                if (listaUltimasFrecuencias.Any(x => x.idHistorico_operaciones == val.idHistoricoOperaciones && x.idOFs_Operaciones_Valor == val.idOFs_Operaciones_Valor) == false || val.critico != true)
                                                {
                                                    if (listaUltimasFrecuencias.FindAll(x => x.valorFueraLimites == true).Any(x => x.idHistorico_operaciones == val.idHistoricoOperaciones && x.idOFs_Operaciones_Valor == val.idOFs_Operaciones_Valor) == false)
                                                    {
                                                        continue;
                                                    }
                                                }

                                                ObservableCollection<numSerieUtillaje> utiLista = new ObservableCollection<numSerieUtillaje>();

                                                if (val.utillaje > 0)
                                                {
                                                    utiLista = listaUtillajesDB.ToList().FindAll(x => x.idConsumible == val.utillaje).ToObservableCollection();
                                                    var consumibleUtillaje = new ListaNumSerieUtillajeParaAsociar();
                                                    consumibleUtillaje.numSerieLista = utiLista;
                                                    consumibleUtillaje.idConsumible = val.utillaje;
                                                    listaUtillajes.Add(consumibleUtillaje);
                                                }

                                                for (int i = frecuenciaUltimasValidadas - 1; i > ultimaFrecuenciaActual; i--)
                                                {
                                                    if (listaHistoricoValores.Any(x => x.idHistorico_operaciones == val.idHistoricoOperaciones && x.idOFs_Operaciones_Valor == val.idOFs_Operaciones_Valor && x.frecuencia == i.ToString()) == false)
                                                    {
                                                        var valoresCal = new ValorHistoricoCalidad(-1, maquinaActual.id, val.idHistoricoOperaciones, val.idOFs_Operaciones_Valor, null, "", false, "", "", DateTime.Now, -1, i.ToString(), -1, false, null, -1, inputarSoloDecimales, val.tipoFrecuencia);
                                                        listaCalidadFrecuenciaSaltada.Add(valoresCal);
                                                        listaHistoricoValores.Add(valoresCal);
                                                    }
                                                }
                                            }
                                        }
                                        else if (idPiezaNoOkNoCriticas == 4)
                                        {
                                            foreach (ValorCalidad val in listaValores)
                                            {
                                                if (listaUltimasFrecuencias.FindAll(x => x.valorFueraLimites == true).Any(x => x.idHistorico_operaciones == val.idHistoricoOperaciones && x.idOFs_Operaciones_Valor == val.idOFs_Operaciones_Valor) == true)
                                                {
                                                    ObservableCollection<numSerieUtillaje> utiLista = new ObservableCollection<numSerieUtillaje>();

                                                    if (val.utillaje > 0)
                                                    {
                                                        utiLista = listaUtillajesDB.ToList().FindAll(x => x.idConsumible == val.utillaje).ToObservableCollection();
                                                        var consumibleUtillaje = new ListaNumSerieUtillajeParaAsociar();
                                                        consumibleUtillaje.numSerieLista = utiLista;
                                                        consumibleUtillaje.idConsumible = val.utillaje;
                                                        listaUtillajes.Add(consumibleUtillaje);
                                                    }

                                                    for (int i = frecuenciaUltimasValidadas - 1; i > ultimaFrecuenciaActual; i--)
                                                    {
                                                        if (listaHistoricoValores.Any(x => x.idHistorico_operaciones == val.idHistoricoOperaciones && x.idOFs_Operaciones_Valor == val.idOFs_Operaciones_Valor && x.frecuencia == i.ToString()) == false)
                                                        {
                                                            var valoresCal = new ValorHistoricoCalidad(-1, maquinaActual.id, val.idHistoricoOperaciones, val.idOFs_Operaciones_Valor, null, "", false, "", "", DateTime.Now, -1, i.ToString(), -1, false, null, -1, inputarSoloDecimales, val.tipoFrecuencia);
                                                            listaCalidadFrecuenciaSaltada.Add(valoresCal);
                                                            listaHistoricoValores.Add(valoresCal);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    // Stores the back-filled rows, leaving time-based values out,
                                    // and closes the page if the service returns -1.
                                    if (listaCalidadFrecuenciaSaltada.Count > 0)
                                    {
                                        listaCalidadFrecuenciaSaltada = new List<ValorHistoricoCalidad>(listaCalidadFrecuenciaSaltada.Where(f => f.tipoFrecuencia != 2));

                                        if (await _calidadService.Crear_ValoresCalidad(listaCalidadFrecuenciaSaltada) == -1)
                                        {
                                            volverAtras();
                                            Application.Current.MainPage.Navigation.PopModalAsync();
                                            return;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        //ESTE ES EL QUE HACE LAS ÚLTIMAS PRIMERAS PIEZAS
                        int ultimaFrecuenciaValidada = 1;
                        // First-piece path: numbering continues after the highest validated piece
                        // number, or starts at 1 when nothing is validated.
                        if (listaHistoricoValores.Count > 0)
                        {
                            var listaHistoricoValoresFrecuenciaActual = listaHistoricoValores.ToList().FindAll(x => x.validada == true);
                            if (listaHistoricoValoresFrecuenciaActual.Count > 0)
                            {
                                ultimaFrecuenciaValidada = int.Parse(listaHistoricoValoresFrecuenciaActual.OrderByDescending(x => int.Parse(x.frecuencia)).GroupBy(x => x.frecuencia).ToList()[0].ToList()[0].frecuencia)+1;


                            }
                        }

                        // Number of first pieces still needed. For example, 3 required with a
                        // clean run of 1 and highest validated piece 4 creates pieces 5 and 6 for
                        // each value. With no history the run is 0, so all required first pieces
                        // start at 1.
                        int piezasMasParaProcesar = numPrimerasPiezasOk - cuantasValidadas;

                        var listaHistoricoCalidadAuxilia2 = new List<ValorHistoricoCalidad>();


                        //Crear en BD los registros que faltan sin respuesta por parte del usuario con el resultado Ok
                        foreach (ValorCalidad valorCa in listaValores)
                        {
                            ObservableCollection<numSerieUtillaje> utiLista = new ObservableCollection<numSerieUtillaje>();

                            if (valorCa.utillaje > 0)
                            {
                                utiLista = listaUtillajesDB.ToList().FindAll(x => x.idConsumible == valorCa.utillaje).ToObservableCollection();
                                var consumibleUtillaje = new ListaNumSerieUtillajeParaAsociar();
                                consumibleUtillaje.numSerieLista = utiLista;
                                consumibleUtillaje.idConsumible = valorCa.utillaje;
                                listaUtillajes.Add(consumibleUtillaje);
                            }

                            for (int i = ultimaFrecuenciaValidada; i < piezasMasParaProcesar + ultimaFrecuenciaValidada; i++)
                            {
                                var valoresCal2 = new ValorHistoricoCalidad(-1, maquinaActual.id, valorCa.idHistoricoOperaciones, valorCa.idOFs_Operaciones_Valor, null, "", false, "", "", DateTime.Now, -1, i.ToString(), -1, false, null, -1, inputarSoloDecimales, valorCa.tipoFrecuencia);
                                // Skips any piece already in history for this value, comparing the
                                // frequency as a string, and adds the new rows to the local
                                // history as well as the insert list.
                                if (listaHistoricoValores.Any(x => x.frecuencia == i.ToString() && x.idOFs_Operaciones_Valor == valorCa.idOFs_Operaciones_Valor && x.idHistorico_operaciones == valorCa.idHistoricoOperaciones) == false)
                                {
                                    listaHistoricoCalidadAuxilia2.Add(valoresCal2);
                                    listaHistoricoValores.Add(valoresCal2);
                                }
                            }
                        }

                        if (listaHistoricoCalidadAuxilia2.Count > 0)
                        {
                            listaHistoricoCalidadAuxilia2 = new List<ValorHistoricoCalidad>(listaHistoricoCalidadAuxilia2.Where(f => f.tipoFrecuencia != 2));

                            // Time-based values are left out of the insert, and a -1 result closes
                            // the page as in the other paths.
                            if (await _calidadService.Crear_ValoresCalidad(listaHistoricoCalidadAuxilia2) == -1)
                            {
                                volverAtras();
                                Application.Current.MainPage.Navigation.PopModalAsync();
                                return;
                            }
                        }
                    }

                    // Reached after every path that did not return early, so the tabs are built
                    // from the final listaHistoricoValores and listaUtillajes.
                    calcularDatosTabs();
                }
                else
                {
                    ContenedorDatosVisible = false;
                    // The alert's accept text is empty and its cancel button is Cancelar;
                    // DisplayAlert returns false for cancel, which takes the user back and closes
                    // the modal page.
                    if (!await Application.Current.MainPage.DisplayAlert("", LangFile.noCotasCalidad, "", LangFile.Cancelar))
                    {
                        volverAtras();
                        Application.Current.MainPage.Navigation.PopModalAsync();
                    }

                    IsBusy = false;
                }
            }
            catch (Exception ex)
            {
                // Only logs and clears IsBusy; the reset flags and any lists filled before the
                // failure keep the values they had at that point.
                Console.WriteLine("ERROR [cargarDatosIniciales]: " + ex.ToString());
                IsBusy = false;
            }
        }
    }
}
