/*
 * Builds the quality-inspection schedule for the current machine when the view first loads, then
 * shows the tabs. It loads the quality values and existing history through _calidadService, and
 * works out from which frequency (piece number) the new schedule starts. It then generates one
 * pending history record for each piece that each value's sampling ratio selects, and saves only
 * the records not already stored, or replaces the whole history when resetearFrecuencias is set.
 * Pending records for the pieces after a failed validation are then regenerated according to
 * idPiezaNoOkCriticas or idPiezaNoOkNoCriticas, and calcularDatosTabs runs last. On a save
 * failure, or when there are no values, it navigates back instead.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Telerik.XamarinForms.DataGrid;
using FendaFen.Portable.Models;
using FendaFen.Portable.Models.Calidad;
using FendaFen.Portable.Auxiliares;
using Xamarin.Forms;
using System.Timers;
using Xamarin.Essentials;
using Telerik.XamarinForms.Input;
using EzSmb;
using Telerik.XamarinForms.PdfViewer;
using Telerik.XamarinForms.DataVisualization;
using FendaFen.Portable.Idiomas;

namespace FendaFen.Portable.ViewModels.Calidad
{
    public partial class CalidadTiempoViewModel : BaseModel
    {
		/// <summary>
		/// Rebuilds the in-memory state and the stored history for maquinaActual, reading fields
		/// such as resetearFrecuencias, numPrimerasPiezasOk and inputarSoloDecimales that must
		/// already be set. Every save failure ends by calling volverAtras, popping the modal and
		/// returning before the tabs are calculated.
		/// </summary>
		private async System.Threading.Tasks.Task cargarDatosIniciales()
		{
			#region constructor
			
			// Any exception thrown below, including a failed int.Parse of a frecuencia string,
			// lands in the catch at the end, which only logs it and clears IsBusy.
			try
			{
				// Clears the per-load state so that a second call starts from scratch instead of
				// mixing in the previous load's selections.
				dictValoresFuncion = new Dictionary<int, List<ValorCalidad>>();
				valorCalidadSeleccionadoModal = null;
				// The current user's id is what later decides whether an operator change happened
				// and which validations count as someone else's.
				idOperario = GlobalObject.UserData.Id;
				datosInicialesCargados = false;
				BotonesEnable = false;
				ContenedorDatosVisible = false;
				AbrirPopUpFoto = false;
				bool hayCambioOperario = false;

				// First piece number that new records are generated from. It stays 1 unless the
				// first-pieces rule or the reset rule below moves it past pieces that were already
				// validated.
				int valorComienzoAuxiliar = 1;
				// Frequency of the last validation by another operator. It is only used when
				// resetting, and -1 means none was found.
				int ultimaValidada = -1;

				IsBusy = true;

				List<IGrouping<string, ValorHistoricoCalidad>> listaPendientesAux;
				#endregion

				// With no quality values there is nothing to schedule, and control goes to the
				// alert after the if block.
				listaValores = await _calidadService.CargarValoresCalidad(maquinaActual);

				if (listaValores.Count > 0)
				{
					// Loaded existing history, which every later step compares against to avoid
					// creating duplicate records.
					listaHistoricoValores = await _calidadService.CargarHistoricoValoresCalidad(maquinaActual);
                    #region Obtenemos la lista de utillajes

                    // Builds a comma-separated list of the distinct tool ids, skipping -1. For
                    // example, tools 3, 7, 3 and -1 give "3,7", which the service uses to fetch
                    // their serial numbers in a single query.
                    string modeloParaQueryWhereIn = string.Join(",", listaValores.ToList().FindAll(x => x.utillaje != -1).Select(x => x.utillaje).Distinct());
					listaUtillajesDB = await _calidadService.getdatosSerieUtillaje(modeloParaQueryWhereIn);

					#endregion
					// Lowest frequency that still has a pending record. It stays -1 unless the
					// operator-change check below sets it.
					int frecuenciaMayorValidada = -1;
					listaUtillajes = new List<ListaNumSerieUtillajeParaAsociar>();

					#region Comprobamos si hay cambio de operario respecto a las validadas

					// With no history there is no earlier operator or validation to compare with,
					// so the start stays at 1 and no operator change is detected.
					if (listaHistoricoValores.Count > 0)
					{
						#region Tomamos las validadas ordenadas por frecuencia
						// Validated records grouped by piece number in ascending numeric order.
						// GroupBy keeps that order, so the loop below walks the pieces from first
						// to last.
						var listaValidadas = listaHistoricoValores.ToList().FindAll(x => x.validada).OrderBy(x => int.Parse(x.frecuencia)).GroupBy(x => x.frecuencia).ToList();
						#endregion

						#region Buscamos el futuro valor de comienzo
						int numValidadasPrimerasPiezasNok = 0;


						// Counts the length of the trailing run of validated pieces with no
						// out-of-limits value, because a piece with a defect sets the count back
						// to 0. For example, pieces 1 OK, 2 defective, 3 OK and 4 OK give 2.
						foreach (var histo in listaValidadas)
						{
							bool hayDefectoAux = histo.ToList().Any(x => x.valorFueraLimites);
							if (!hayDefectoAux)
							{
								numValidadasPrimerasPiezasNok = numValidadasPrimerasPiezasNok + 1;
							}
							else
							{
								if (histo.ToList().Any(x => x.valorFueraLimites))
									numValidadasPrimerasPiezasNok = 0;
							}
						}


                        // This part runs only when no first-pieces requirement is configured, or
                        // when the trailing run of good pieces already meets it. Otherwise the
                        // start stays where it was and no operator change is looked for.
                        if (numPrimerasPiezasOk <= 0 || numPrimerasPiezasOk <= numValidadasPrimerasPiezasNok)
                        {
							// Once enough first pieces are OK, generation continues just after the
							// most recently validated piece flagged esPrimera. For example, if
							// that piece is 5, the start becomes 6.
							if (numPrimerasPiezasOk > 0 && numPrimerasPiezasOk <= numValidadasPrimerasPiezasNok)
							{
								valorComienzoAuxiliar = int.Parse(listaHistoricoValores.ToList().FindAll(x => x.esPrimera == true).OrderByDescending(x => x.fechaValidacion).ToList()[0].frecuencia) + 1;
							}

							#region Buscamos las últimas validadas para el cambio de operario
							// Despite its name, this holds the non-validated (pending) records,
							// grouped by piece in ascending order, so the first group is the
							// lowest pending piece.
							var listaValidadasPorFrecuenciaMayor = listaHistoricoValores.ToList().FindAll(x => !x.validada).OrderBy(x => int.Parse(x.frecuencia)).GroupBy(x => x.frecuencia).ToList();


							if (listaValidadasPorFrecuenciaMayor.ToList().Count > 0)
							{
								// The lowest pending piece anchors the operator-change sampling
								// window used in the generation loop.
								frecuenciaMayorValidada = int.Parse(listaValidadasPorFrecuenciaMayor.ToList()[0].ToList()[0].frecuencia);
								// Ordering by validation date before grouping makes the first
								// group the piece that holds the most recent validation.
								var listaUltimasValidadas = listaHistoricoValores.ToList().FindAll(x => x.validada).OrderByDescending(x => x.fechaValidacion).GroupBy(x => x.frecuencia).ToList();
								// An operator change is flagged when the pending work belongs to
								// another operator and the latest validation was not made by the
								// current one, or in every case when the machine reports a tool
								// change.
								if ((listaValidadasPorFrecuenciaMayor.ToList()[0].ToList()[0].idOperario != idOperario && (listaUltimasValidadas.ToList().Count <= 0 || listaUltimasValidadas.ToList()[0].ToList()[0].idOperarioValidacion != idOperario)) || maquinaActual.cambioDeHerramienta == true)
									hayCambioOperario = true;
							}


							#endregion
						}

						#endregion

					}
					#endregion

					#region Generamos los valores para la nueva pieza

					// Accumulates the records to save. In reset mode it also holds copies of the
					// validations that are kept, so they are saved again after the delete below.
					List<ValorHistoricoCalidad> listaValoresHistoricoGenerados = new List<ValorHistoricoCalidad>();

					#region Buscamos desde donde tenemos que borrar las frecuencias
					// A reset restarts the schedule right after the last piece validated by
					// someone other than the current operator, so that operator's own later
					// validations are dropped.
					if (resetearFrecuencias == true)
					{
						//buscamos la última validada de otro operario, a partir de aquí se resetea
						var listaValidadasPorFrecuenciaMayor = listaHistoricoValores.ToList().FindAll(x => x.validada == true && x.idOperarioValidacion != idOperario).OrderByDescending(x => x.fechaValidacion).GroupBy(x => x.frecuencia).ToList();
						// If another operator validated pieces 4 and 9, with 9 being the most
						// recent, ultimaValidada becomes 9 and generation starts at 10.
						if (listaValidadasPorFrecuenciaMayor.ToList().Count > 0)

							ultimaValidada = int.Parse(listaValidadasPorFrecuenciaMayor.ToList()[0].ToList()[0].frecuencia);
						if (ultimaValidada != -1)
							valorComienzoAuxiliar = ultimaValidada + 1;

						#region Buscamos en la lista incial

						// Carries over every validation made by another operator, or every
						// validation when there was a tool change, so the delete-and-recreate step
						// below keeps them.
						if (listaHistoricoValores.ToList().FindAll(x => x.validada && (x.idOperarioValidacion != idOperario || maquinaActual.cambioDeHerramienta)).Count > 0)
						{
							foreach (var ook in listaHistoricoValores.ToList().FindAll(x => x.validada && (x.idOperarioValidacion != idOperario || maquinaActual.cambioDeHerramienta)))
							{
								listaValoresHistoricoGenerados.Add(ook);
							}
						}

						#endregion
					}
					#endregion

					// Each quality value gets its own schedule over pieces valorComienzoAuxiliar
					// to valor.cantidad, so one piece can end up with several records, one for
					// each value.
					foreach (ValorCalidad valor in listaValores)
					{
						#region Buscamos el nº de serie del utillaje que relacionaremos  
						var listaUtillajesAuxiliar = new ObservableCollection<numSerieUtillaje>();
                        // Tool ids of 0 or less have no serial numbers. Each value with a tool
                        // adds its own entry to listaUtillajes, even when another value uses the
                        // same tool.
                        if (valor.utillaje > 0)
                        {
                            listaUtillajesAuxiliar = Conversiones.ToObservableCollection(listaUtillajesDB.ToList().FindAll(x => x.idConsumible == valor.utillaje));
                            var utillajeAux = new ListaNumSerieUtillajeParaAsociar();
                            utillajeAux.numSerieLista = listaUtillajesAuxiliar;
                            utillajeAux.idConsumible = valor.utillaje;
                            listaUtillajes.Add(utillajeAux);
                        }
                        // -1 marks a band as unused. The range checks in the loop never match a
                        // band whose start and end are both -1, because i starts at 1 or later.
                        int frecuenciaInicio1 = -1;
						int frecuenciaFin1 = -1;
						int frecuenciaInicio2 = -1;
						int frecuenciaFin2 = -1;
						int frecuenciaInicio3 = -1;
						int frecuenciaFin3 = -1;
						int frecuenciaInicio4 = -1;
						int frecuenciaFin4 = -1;
						int frecuenciaInicio5 = -1;
						int frecuenciaFin5 = -1;
						int frecuenciaInicioResto = -1;
						int frecuenciaFinResto = frecuenciaInicioResto;
						#endregion
						if (valor.frecuencia1_cant != -1) // es != -1 porque si primera y última, no hay ninguna para la frecuencia 1 -> habría que cumplir que todas las fiecuencias estén a -1, en cuyo caso, si, si es frecuencia 1, sería el -1
						{
							// Bands are laid end to end from the start piece. For example, with a
							// start of 1, frecuencia1_cant 5, frecuencia2_cant 3 and the rest
							// unset, band 1 covers 1 to 5, band 2 covers 6 to 8, and the remaining
							// band covers 9 up to valor.cantidad.
							frecuenciaInicio1 = valorComienzoAuxiliar;
							frecuenciaFin1 = frecuenciaInicio1 + valor.frecuencia1_cant - 1;
							if (valor.frecuencia2_cant != -1)
							{
								frecuenciaInicio2 = frecuenciaFin1 + 1;
								frecuenciaFin2 = frecuenciaInicio2 + valor.frecuencia2_cant - 1;
								if (valor.frecuencia3_cant != -1)
								{
									frecuenciaInicio3 = frecuenciaFin2 + 1;
									frecuenciaFin3 = frecuenciaInicio3 + valor.frecuencia3_cant - 1;
									if (valor.frecuencia4_cant != -1)
									{
										frecuenciaInicio4 = frecuenciaFin3 + 1;
										frecuenciaFin4 = frecuenciaInicio4 + valor.frecuencia4_cant - 1;
										if (valor.frecuencia5_cant != -1)
										{
											frecuenciaInicio5 = frecuenciaFin4 + 1;
											frecuenciaFin5 = frecuenciaInicio5 + valor.frecuencia5_cant - 1;
											// Whatever is left after the last configured band, up
											// to the total quantity, is sampled with the resto
											// ratio.
											frecuenciaInicioResto = frecuenciaFin5 + 1;
											frecuenciaFinResto = valor.cantidad;
										}
										else
										{
											frecuenciaInicioResto = frecuenciaFin4 + 1;
											frecuenciaFinResto = valor.cantidad;
										}
									}
									else
									{
										frecuenciaInicioResto = frecuenciaFin3 + 1;
										frecuenciaFinResto = valor.cantidad;
									}
								}
								else
								{
									frecuenciaInicioResto = frecuenciaFin2 + 1;
									frecuenciaFinResto = valor.cantidad;
								}
							}
							else
							{
								frecuenciaInicioResto = frecuenciaFin1 + 1;
								frecuenciaFinResto = valor.cantidad;
							}
						}

						// The branches are checked in order, so the operator-change window takes
						// precedence over the normal bands for any piece it covers.
						for (int i = valorComienzoAuxiliar; i <= valor.cantidad; i++)
						{
						    // The window covers cambioOperario_cant + 1 pieces, starting at the
						    // lowest pending piece. For example, with pending piece 10 and a count
						    // of 4, it covers pieces 10 to 14. It applies only when not resetting.
						    if (resetearFrecuencias == false && hayCambioOperario == true && i >= frecuenciaMayorValidada && i <= frecuenciaMayorValidada + valor.cambioOperario_cant)
							{

								// Selects porcen1 pieces out of every porcen2, counted from the
								// window start. For example, with porcen1 1 and porcen2 3, the
								// positions 1, 2, 3, 4 give remainders 1, 2, 0, 1, so only the
								// 3rd, 6th and later multiples of 3 are generated. A porcen2 of 0
								// throws and ends in the catch.
								if (((i - frecuenciaMayorValidada) + 1) % valor.cambioOperario_porcen2 < valor.cambioOperario_porcen1)
								{
									ValorHistoricoCalidad valorHistorico = new ValorHistoricoCalidad(-1, maquinaActual.id,
										valor.idHistoricoOperaciones, valor.idOFs_Operaciones_Valor, null, "", false, "", ""
										, DateTime.Now, -1, i.ToString(), -1, false, null, -1, inputarSoloDecimales, valor.tipoFrecuencia);
									listaValoresHistoricoGenerados.Add(valorHistorico);

								}
							}
							else if (i >= frecuenciaInicio1 && i <= frecuenciaFin1)
							{

								// Same sampling rule, applied from the start of band 1. Bands 2 to
								// 5 below repeat it with their own ratios and starts.
								if (((i - frecuenciaInicio1) + 1) % valor.frecuencia1_porcen2 < valor.frecuencia1_porcen1)
								{

									ValorHistoricoCalidad valorHistorico = new ValorHistoricoCalidad(-1, maquinaActual.id,
										valor.idHistoricoOperaciones, valor.idOFs_Operaciones_Valor, null, "", false, "", ""
										, DateTime.Now, -1, i.ToString(), -1, false, null, -1, inputarSoloDecimales, valor.tipoFrecuencia);


							        listaValoresHistoricoGenerados.Add(valorHistorico);
							    }
							}
							else if (i >= frecuenciaInicio2 && i <= frecuenciaFin2)
							{
								if (((i - frecuenciaInicio2) + 1) % valor.frecuencia2_porcen2 < valor.frecuencia2_porcen1)
								{
									ValorHistoricoCalidad valorHistorico = new ValorHistoricoCalidad(-1, maquinaActual.id,
										valor.idHistoricoOperaciones, valor.idOFs_Operaciones_Valor, null, "", false, "", ""
										, DateTime.Now, -1, i.ToString(), -1, false, null, -1, inputarSoloDecimales, valor.tipoFrecuencia);


                                       listaValoresHistoricoGenerados.Add(valorHistorico);
                                    }
							}
							else if (i >= frecuenciaInicio3 && i <= frecuenciaFin3)
							{
								if (((i - frecuenciaInicio3) + 1) % valor.frecuencia3_porcen2 < valor.frecuencia3_porcen1)
								{
									ValorHistoricoCalidad valorHistorico = new ValorHistoricoCalidad(-1, maquinaActual.id,
										valor.idHistoricoOperaciones, valor.idOFs_Operaciones_Valor, null, "", false, "", ""
										, DateTime.Now, -1, i.ToString(), -1, false, null, -1, inputarSoloDecimales, valor.tipoFrecuencia);


                                      listaValoresHistoricoGenerados.Add(valorHistorico);
                                   }
							}
							else if (i >= frecuenciaInicio4 && i <= frecuenciaFin4)
							{
								if (((i - frecuenciaInicio4) + 1) % valor.frecuencia4_porcen2 < valor.frecuencia4_porcen1)
								{
									ValorHistoricoCalidad valorHistorico = new ValorHistoricoCalidad(-1, maquinaActual.id,
										valor.idHistoricoOperaciones, valor.idOFs_Operaciones_Valor, null, "", false, "", ""
										, DateTime.Now, -1, i.ToString(), -1, false, null, -1, inputarSoloDecimales, valor.tipoFrecuencia);


                                        listaValoresHistoricoGenerados.Add(valorHistorico);
									}
							}
							else if (i >= frecuenciaInicio5 && i <= frecuenciaFin5)
							{
								if (((i - frecuenciaInicio5) + 1) % valor.frecuencia5_porcen2 < valor.frecuencia5_porcen1)
								{
									ValorHistoricoCalidad valorHistorico = new ValorHistoricoCalidad(-1, maquinaActual.id,
										valor.idHistoricoOperaciones, valor.idOFs_Operaciones_Valor, null, "", false, "", ""
										, DateTime.Now, -1, i.ToString(), -1, false, null, -1, inputarSoloDecimales, valor.tipoFrecuencia);


                                      listaValoresHistoricoGenerados.Add(valorHistorico);
                                  }
							}
							else if (i >= frecuenciaInicioResto && i <= frecuenciaFinResto)
							{
							    // The remaining band uses resto_porcen1 out of every resto_porcen2
							    // pieces, counted from the piece after the last band.
							    if (((i - frecuenciaInicioResto) + 1) % valor.resto_porcen2 < valor.resto_porcen1)
							    {

							            ValorHistoricoCalidad valorHistorico = new ValorHistoricoCalidad(-1, maquinaActual.id,
							                valor.idHistoricoOperaciones, valor.idOFs_Operaciones_Valor, null, "", false, "", ""
							                , DateTime.Now, -1, i.ToString(), -1, false, null, -1, inputarSoloDecimales, valor.tipoFrecuencia);


							            listaValoresHistoricoGenerados.Add(valorHistorico);

							    }
							}
						}
					}
					#endregion

					#region guardamos los nuevos elementos si han cumplido las condiciones
					// This branch runs unless both an operator change and a reset apply. Only that
					// combination reaches the delete-and-recreate path.
					if (hayCambioOperario == false || resetearFrecuencias == false)
					{
						// A first load saves the whole generated schedule.
						if (listaHistoricoValores.Count == 0)
						{
							// Records with tipoFrecuencia 2 are never saved from here. They are
							// created by the time-based service call further down.
							listaValoresHistoricoGenerados = new List<ValorHistoricoCalidad>(listaValoresHistoricoGenerados.Where(f => f.tipoFrecuencia != 2).ToList());

							// A result of -1 from the service means the insert failed, and the
							// view is abandoned before the tabs are calculated.
							if (await _calidadService.Crear_ValoresCalidad(listaValoresHistoricoGenerados) == -1)
							{
								volverAtras();
								// The modal pop is started without being awaited, and the method
								// returns straight away.
								Application.Current.MainPage.Navigation.PopModalAsync();
								return;
							}
							listaHistoricoValores = new ObservableCollection<ValorHistoricoCalidad>(listaValoresHistoricoGenerados);
						}
						else if (listaHistoricoValores.Count > 0 && listaHistoricoValores.Count != listaValoresHistoricoGenerados.Count)
						{
							#region Generamos un array con las nuevas a añadir
							var nuevasInsert = new List<ValorHistoricoCalidad>();

							// Equal counts skip this step. Otherwise each generated record is
							// compared with the stored ones by operation, value and numeric piece
							// number, and only the missing ones are inserted, so reloading does
							// not duplicate pieces that already exist.
							foreach (var valorHisto in listaValoresHistoricoGenerados)
							{
								// Comparing the parsed numbers means that "07" and "7" count as
								// the same piece.
								if (!listaHistoricoValores.Any(p => p.idHistorico_operaciones == valorHisto.idHistorico_operaciones
								 && p.idOFs_Operaciones_Valor == valorHisto.idOFs_Operaciones_Valor
								 && int.Parse(p.frecuencia) == int.Parse(valorHisto.frecuencia))
								  && valorHisto.tipoFrecuencia != 2)
								{
									nuevasInsert.Add(valorHisto);
									// The new record is also added to the in-memory history, so
									// the tabs show it without reloading.
									listaHistoricoValores.Add(valorHisto);
								}
							}
							#endregion
							// Nothing is sent to the service when every generated record already
							// exists.
							if (nuevasInsert.Count > 0)
							{
								nuevasInsert = new List<ValorHistoricoCalidad>(nuevasInsert.Where(f => f.tipoFrecuencia != 2).ToList());
								if (await _calidadService.Crear_ValoresCalidad(nuevasInsert) == -1)
								{
									volverAtras();
									Application.Current.MainPage.Navigation.PopModalAsync();
									return;
								}
							}
						}
					}
					else if (resetearFrecuencias == true)
					{
						//Eliminamos todas las frecuencias y le damos a boton resetear
						if (await _calidadService.Eliminar_HistoricoValoresCalidad(maquinaActual) > 0)
						{
							// Saving again only happens if the delete reported removed rows.
							// Otherwise the old history is kept and nothing is created.
							listaValoresHistoricoGenerados = new List<ValorHistoricoCalidad>(listaValoresHistoricoGenerados.Where(f => f.tipoFrecuencia != 2).ToList());
							if (await _calidadService.Crear_ValoresCalidad(listaValoresHistoricoGenerados) == -1)
							{
								volverAtras();
								Application.Current.MainPage.Navigation.PopModalAsync();
								return;
							}
							// The in-memory history is replaced by exactly what was saved, which
							// includes the carried-over validations from the reset step.
							listaHistoricoValores = new ObservableCollection<ValorHistoricoCalidad>(listaValoresHistoricoGenerados);
						}
					}

					#region obtenemos el tiempo
					// Only runs when at least one value is time-based (tipoFrecuencia 2), because
					// those records come from the service rather than from the sampling loop.
					if (listaValores.Where(f => f.tipoFrecuencia == 2).Count() > 0)
					{
						await _calidadService.Crear_ValoresCalidad_Tiempo(maquinaActual.id, maquinaActual.idOperacion,
							maquinaActual.numeroSerieHP, maquinaActual.coladaHP, maquinaActual.loteHP
							);
						// The history is reloaded so that it includes the time-based records the
						// service just created.
						listaHistoricoValores = await _calidadService.CargarHistoricoValoresCalidad(maquinaActual);
					}
					#endregion
					#endregion

					#region Generamos los valores que estaban mal y tenían que rehacerse
					// Rework generation is skipped only when both the critical and the
					// non-critical rework settings equal 2.
					if (idPiezaNoOkNoCriticas != 2 || idPiezaNoOkCriticas != 2)
					{
						List<ValorHistoricoCalidad> insertarValoresRelacion = new List<ValorHistoricoCalidad>();
						// Validated records grouped by piece, with the group that holds the most
						// recent validation first.
						listaPendientesAux = listaHistoricoValores.ToList().FindAll(x => x.validada == true).OrderByDescending(x => x.fechaValidacion).GroupBy(x => x.frecuencia).ToList(); 
						//a partir de la 1 pieza que este mal --> cogemos la desde las validadas, del siguiente a la última validada.

						if (listaPendientesAux.ToList().Count > 0)
						{
							// Only the most recently validated piece is examined. Rework is needed
							// only if that piece has an out-of-limits value.
							var valoresEnBasedatos = listaPendientesAux.ToList()[0].ToList();
							// pendiente is true when the latest validated piece failed any
							// measurement.
							bool pendiente = valoresEnBasedatos.Any(x => x.valorFueraLimites);
							if (pendiente)
							{
								//Cómo hay alguno malo en la lista de valores es porque ha sido una de las últimas validadas, y la siguiente no ha podido validarse porque estaba mal
								//por lo que consideramos que hay que resetear el resto de frecuencias 
								#region Obtenemos los registros que no se han podido generar 
								int frecuenciaUltimasValidadas = int.Parse(valoresEnBasedatos[0].frecuencia);

								// Highest validated piece other than the failing one. It marks the
								// lower bound of the gap that gets refilled.
								var vc = listaHistoricoValores.ToList().FindAll(x => x.validada == true && x.frecuencia != frecuenciaUltimasValidadas.ToString()).OrderByDescending(x => int.Parse(x.frecuencia)).GroupBy(x => x.frecuencia).ToList();



								int valorGrupoMayor = 0;
								if (vc.ToList().Count > 0)
								{
									// With no other validated piece, valorGrupoMayor stays 0, so
									// refilling goes down to piece 1.
									valorGrupoMayor = int.Parse(vc.ToList()[0].Key);
								}

								// The rework mode is taken from the critical setting if any value
								// measured on the failing piece is marked critical, and from the
								// non-critical setting otherwise.
								bool ultimoFueCritico = false;
								foreach (ValorHistoricoCalidad valorHistoricosCalidad in valoresEnBasedatos)
								{
									// First throws if the value is not in listaValores, which ends
									// in the catch.
									var valorAux = listaValores.First(x => x.idOFs_Operaciones_Valor == valorHistoricosCalidad.idOFs_Operaciones_Valor);
									if (valorAux != null)
									{
										if (valorAux.critico == true)
										{
											ultimoFueCritico = true;
											break;
										}
									}
								}
                                ObservableCollection<numSerieUtillaje> listaUtillajesAuxiliarInterna = new ObservableCollection<numSerieUtillaje>();
                                #region si son criticas
                                // Mode 1 generates nothing here. Modes 3 and 4 differ only in
                                // which values get regenerated.
                                if (ultimoFueCritico == true)
								{

									if (idPiezaNoOkCriticas == 1)
									{

									}
									else if (idPiezaNoOkCriticas == 3)
									{
										//Creamos valores a 0 - todos no críticos - Hasta i+1, debió de ser la misma la que se creó vacía
										foreach (ValorCalidad valor in listaValores)
										{
											// Mode 3 regenerates a value if it was measured on the
											// failing piece and is critical, or if it was itself
											// out of limits. Every other value is skipped.
											if (!valoresEnBasedatos.Any(x => x.idHistorico_operaciones == valor.idHistoricoOperaciones && x.idOFs_Operaciones_Valor == valor.idOFs_Operaciones_Valor)
												|| valor.critico == false)
											{
												if (!valoresEnBasedatos.ToList().FindAll(x => x.valorFueraLimites).Any(x => x.idHistorico_operaciones == valor.idHistoricoOperaciones && x.idOFs_Operaciones_Valor == valor.idOFs_Operaciones_Valor))
												{
													continue;
												}
											}
                                            #region Buscamos el nº de serie del utillaje que relacionaremos 
                                            listaUtillajesAuxiliarInterna = new ObservableCollection<numSerieUtillaje>();
                                            if (valor.utillaje > 0)
                                            {
                                                // As in the main loop, each regenerated value with a
                                                // tool adds another serial-number entry to
                                                // listaUtillajes.
                                                listaUtillajesAuxiliarInterna = Conversiones.ToObservableCollection(listaUtillajesDB.ToList().FindAll(x => x.idConsumible == valor.utillaje));
                                                var utillajeAux = new ListaNumSerieUtillajeParaAsociar();
                                                utillajeAux.numSerieLista = listaUtillajesAuxiliarInterna;
                                                utillajeAux.idConsumible = valor.utillaje;
                                                listaUtillajes.Add(utillajeAux);
                                            }
                                            #endregion
                                            // Refills the pieces strictly between the last other
                                            // validation and the failing piece. For example, with
                                            // a failing piece of 8 and a highest other validation
                                            // of 5, pieces 7 and 6 are generated if they are
                                            // missing.
                                            for (int k = (frecuenciaUltimasValidadas -1); k > valorGrupoMayor; k--) //-1 es para que la anterior a la última validada no se vuelva a generar
											{
												// A piece is created only if this value has no
												// record for it yet, so running the load again does
												// not add duplicates.
												if (!listaHistoricoValores.Any(x => x.idHistorico_operaciones == valor.idHistoricoOperaciones && x.idOFs_Operaciones_Valor == valor.idOFs_Operaciones_Valor && x.frecuencia == k.ToString()))
                                                {
													//Generamos nueva frecuencia
													ValorHistoricoCalidad valorHistorico = new ValorHistoricoCalidad(-1, maquinaActual.id,
															valor.idHistoricoOperaciones, valor.idOFs_Operaciones_Valor, null, "", false, "", ""
															, DateTime.Now, -1, k.ToString(), -1, false, null, -1, inputarSoloDecimales, valor.tipoFrecuencia);
													insertarValoresRelacion.Add(valorHistorico);
													listaHistoricoValores.Add(valorHistorico);
												}
											}
										}
									}
									else if (idPiezaNoOkCriticas == 4)
									{
										//No tendremos en cuenta las frecuencias pendientes, ya que si ha entrado aquí, es que son todas las críticas

										//Creamos hasta i+1
										foreach (ValorCalidad valor in listaValores)
										{
											// Mode 4 regenerates only the values that were out of
											// limits on the failing piece.
											if (!valoresEnBasedatos.ToList().FindAll(x => x.valorFueraLimites).Any(x => x.idHistorico_operaciones == valor.idHistoricoOperaciones && x.idOFs_Operaciones_Valor == valor.idOFs_Operaciones_Valor))
											{
												continue;
											}
                                            #region Buscamos el nº de serie del utillaje que relacionaremos  
                                            listaUtillajesAuxiliarInterna = new ObservableCollection<numSerieUtillaje>();
                                            if (valor.utillaje > 0)
                                            {
                                                listaUtillajesAuxiliarInterna = Conversiones.ToObservableCollection(listaUtillajesDB.ToList().FindAll(x => x.idConsumible == valor.utillaje));
                                                var utillajeAux = new ListaNumSerieUtillajeParaAsociar();
                                                utillajeAux.numSerieLista = listaUtillajesAuxiliarInterna;
                                                utillajeAux.idConsumible = valor.utillaje;
                                                listaUtillajes.Add(utillajeAux);
                                            }
                                            #endregion
                                            // Uses the same descending range as mode 3, and
                                            // records are added both to the insert batch and to
                                            // the in-memory history.
                                            for (int k = (frecuenciaUltimasValidadas - 1) ; k > valorGrupoMayor; k--)//-1 es para que la anterior a la última validada no se vuelva a generar
                                            {
												if (!listaHistoricoValores.Any(x => x.idHistorico_operaciones == valor.idHistoricoOperaciones && x.idOFs_Operaciones_Valor == valor.idOFs_Operaciones_Valor && x.frecuencia == k.ToString()))
                                                {
													ValorHistoricoCalidad valorHistorico = new ValorHistoricoCalidad(-1, maquinaActual.id,
																		valor.idHistoricoOperaciones, valor.idOFs_Operaciones_Valor, null, "", false, "", ""
																		, DateTime.Now, -1, k.ToString(), -1, false, null, -1, inputarSoloDecimales, valor.tipoFrecuencia);

																	insertarValoresRelacion.Add(valorHistorico);
													listaHistoricoValores.Add(valorHistorico);
                                                }
                                            }
                                        }
									}
								}
								#endregion
								#region si no son criticas
								else
								{
									// Non-critical failures follow the same three modes, but are
									// driven by idPiezaNoOkNoCriticas.
									if (idPiezaNoOkNoCriticas == 1)
									{

									}
									else if (idPiezaNoOkNoCriticas == 3)
									{
										//Creamos valores a 0 - todos no críticos - Hasta i+1, debió de ser la misma la que se creó vacía
										foreach (ValorCalidad valor in listaValores)
										{
											// Uses the same selection rule as critical mode 3:
											// critical values measured on the piece, plus any
											// value that was out of limits.
											if (!valoresEnBasedatos.Any(x => x.idHistorico_operaciones == valor.idHistoricoOperaciones && x.idOFs_Operaciones_Valor == valor.idOFs_Operaciones_Valor)
												|| valor.critico == false)
											{
												if (!valoresEnBasedatos.ToList().FindAll(x => x.valorFueraLimites).Any(x => x.idHistorico_operaciones == valor.idHistoricoOperaciones && x.idOFs_Operaciones_Valor == valor.idOFs_Operaciones_Valor))
												{
													continue;
												}
											}
                                            #region Buscamos el nº de serie del utillaje que relacionaremos 
                                            listaUtillajesAuxiliarInterna = new ObservableCollection<numSerieUtillaje>();
                                            if (valor.utillaje > 0)
                                            {
                                                listaUtillajesAuxiliarInterna = Conversiones.ToObservableCollection(listaUtillajesDB.ToList().FindAll(x => x.idConsumible == valor.utillaje));
                                                var utillajeAux = new ListaNumSerieUtillajeParaAsociar();
                                                utillajeAux.numSerieLista = listaUtillajesAuxiliarInterna;
                                                utillajeAux.idConsumible = valor.utillaje;
                                                listaUtillajes.Add(utillajeAux);
                                            }
                                            #endregion
                                            for (int k = (frecuenciaUltimasValidadas - 1); k > valorGrupoMayor; k--)//-1 es para que la anterior a la última validada no se vuelva a generar
                                            {													
                                                if (!listaHistoricoValores.Any(x => x.idHistorico_operaciones == valor.idHistoricoOperaciones && x.idOFs_Operaciones_Valor == valor.idOFs_Operaciones_Valor && x.frecuencia == k.ToString()))
                                                {
												//Generamos nueva frecuencia
												ValorHistoricoCalidad valorHistorico = new ValorHistoricoCalidad(-1, maquinaActual.id,
																							valor.idHistoricoOperaciones, valor.idOFs_Operaciones_Valor, null, "", false, "", ""
																							, DateTime.Now, -1, ((k)).ToString(), -1, false, null, -1, inputarSoloDecimales, valor.tipoFrecuencia);
												insertarValoresRelacion.Add(valorHistorico);
													listaHistoricoValores.Add(valorHistorico);
												}
											}

										}

                                    }
									

									else if (idPiezaNoOkNoCriticas == 4)
									{
										//No tendremos en cuenta las frecuencias pendientes, ya que si ha entrado aquí, es que son todas las críticas
										//Creamos hasta i+1
										foreach (ValorCalidad valor in listaValores)
										{
											// Uses the same rule as critical mode 4: only values
											// that were out of limits on the failing piece.
											if (!valoresEnBasedatos.ToList().FindAll(x => x.valorFueraLimites).Any(x => x.idHistorico_operaciones == valor.idHistoricoOperaciones && x.idOFs_Operaciones_Valor == valor.idOFs_Operaciones_Valor))
											{
												continue;
											}
                                            #region Buscamos el nº de serie del utillaje que relacionaremos  
                                            listaUtillajesAuxiliarInterna = new ObservableCollection<numSerieUtillaje>();
                                            if (valor.utillaje > 0)
                                            {
                                                listaUtillajesAuxiliarInterna = Conversiones.ToObservableCollection(listaUtillajesDB.ToList().FindAll(x => x.idConsumible == valor.utillaje));
                                                var utillajeAux = new ListaNumSerieUtillajeParaAsociar();
                                                utillajeAux.numSerieLista = listaUtillajesAuxiliarInterna;
                                                utillajeAux.idConsumible = valor.utillaje;
                                                listaUtillajes.Add(utillajeAux);
                                            }
                                            #endregion
                                            for (int k = (frecuenciaUltimasValidadas - 1); k > valorGrupoMayor; k--)
											{
												if (!listaHistoricoValores.Any(x => x.idHistorico_operaciones == valor.idHistoricoOperaciones && x.idOFs_Operaciones_Valor == valor.idOFs_Operaciones_Valor && x.frecuencia == k.ToString()))
                                                {
											    	//Generamos nueva frecuencia
											    ValorHistoricoCalidad valorHistorico = new ValorHistoricoCalidad(-1, maquinaActual.id,
																		valor.idHistoricoOperaciones, valor.idOFs_Operaciones_Valor, null, "", false, "", ""
																		, DateTime.Now, -1, ((k)).ToString(), -1, false, null, -1, inputarSoloDecimales, valor.tipoFrecuencia);
																	insertarValoresRelacion.Add(valorHistorico);
											    	listaHistoricoValores.Add(valorHistorico);
                                                }
                                            }
                                        }
									}
								}
								#endregion
								#endregion
							}
						}

						// Every rework record from any branch is inserted in one batch.
						if (insertarValoresRelacion.Count > 0)
						{
							// Time-based records are again left out, since the service creates
							// those separately.
							insertarValoresRelacion = new List<ValorHistoricoCalidad>(insertarValoresRelacion.Where(f => f.tipoFrecuencia != 2).ToList());

							if (await _calidadService.Crear_ValoresCalidad(insertarValoresRelacion) == -1)
							{
								volverAtras();
								Application.Current.MainPage.Navigation.PopModalAsync();
								return;
							}
						}
					}
					#endregion

					// The tabs are built only after every save above has succeeded.
					calcularDatosTabs();
					return;
				}
				// Reached only when the machine has no quality values.
				ContenedorDatosVisible = false;

				// The alert's accept text is empty and its cancel text is LangFile.Cancelar. A
				// false result, meaning the cancel button, sends the user back.
				if (!await Application.Current.MainPage.DisplayAlert("", LangFile.noCotasCalidad, "", LangFile.Cancelar))
				{
					volverAtras();
					Application.Current.MainPage.Navigation.PopModalAsync();
				}
				// The busy flag is cleared only on this path and in the catch. The success path
				// returns before reaching it.
				IsBusy = false;
			}
			catch (Exception error)
			{
				// The error is only logged. Any state already assigned, and records already saved,
				// are left as they are.
				Console.WriteLine("ERROR [cargarDatosIniciales]: " + error);
				IsBusy = false;
			}
		}
	}
}
