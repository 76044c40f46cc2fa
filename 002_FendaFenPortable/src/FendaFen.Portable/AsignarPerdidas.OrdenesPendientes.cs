/*
 * Shows the operator the pending records that still have losses to assign, and lets them choose,
 * for a selected row, the operation that caused the losses. OnAppearing fetches the list from
 * Serviciorest, translates it and stores it in OperacionPendiente, which the grid, the hand-made
 * search in CargarDatagrid and the cell-edit callback all share. Selecting a row fills a popup
 * grid with candidate operations. Aceptar passes both campoID values to SeparateRow, which reloads
 * the list, or leaves the page once nothing is pending. Errors are logged through
 * Serviciorest.ExcepcionLog and shown with GeneralWindowM when it is supported, otherwise with
 * GeneralWindow.
 */
using FendaFen.Portable.Clases;
using FendaFen.Portable.ConexionSMB;
using FendaFen.Portable.Dialogs;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using Telerik.XamarinForms.DataGrid;
using Telerik.XamarinForms.Input;
using Xamarin.Forms;
using FendaFen.Portable.Idiomas;
using Debug = System.Diagnostics.Debug;
using FendaFen.Portable.Enumerados;

namespace FendaFen.Portable
{
	public partial class AsignarPerdidas : ContentPage
	{
		//Declaración de las columnas del DataGrid
		DataGridTextColumn numeroOF = new DataGridTextColumn();
		DataGridTextColumn nombreCliente = new DataGridTextColumn();
		DataGridTextColumn nombrePieza = new DataGridTextColumn();
		DataGridTextColumn nombreParte = new DataGridTextColumn();
		DataGridTextColumn nombreOperacion = new DataGridTextColumn();

		string jsonCabecera;

		/// <summary>
		/// Set inside the background task in OnAppearing when the first query returns data, then
		/// read on the UI side to decide whether to build the grid. It is reset once the grid is
		/// bound or when the second query comes back empty.
		/// </summary>
		bool recibido;

		public AsignarPerdidas()
		{
			InitializeComponent();
		}
		protected async override void OnAppearing()
		{
			try
			{
				//Asignación de las variables de cada columna del DataGrid
				numeroOF.PropertyName = Traduccion.GetTraduccion(IdiomaManager.CurrentCulture.TwoLetterISOLanguageName.ToUpper(), LangFile.OF);
				nombreCliente.PropertyName = Traduccion.GetTraduccion(IdiomaManager.CurrentCulture.TwoLetterISOLanguageName.ToUpper(), LangFile.Cliente);
				nombrePieza.PropertyName = Traduccion.GetTraduccion(IdiomaManager.CurrentCulture.TwoLetterISOLanguageName.ToUpper(), LangFile.Pieza);
				nombreParte.PropertyName = Traduccion.GetTraduccion(IdiomaManager.CurrentCulture.TwoLetterISOLanguageName.ToUpper(), LangFile.Parte);
				nombreOperacion.PropertyName = Traduccion.GetTraduccion(IdiomaManager.CurrentCulture.TwoLetterISOLanguageName.ToUpper(), LangFile.Operacion);

				// The header reuses the same translated string as PropertyName, so each header
				// matches the key that CargarDatagrid compares against CurrentColumn.PropertyName.
				numeroOF.HeaderText = Traduccion.GetTraduccion(IdiomaManager.CurrentCulture.TwoLetterISOLanguageName.ToUpper(), LangFile.OF);
				nombreCliente.HeaderText = Traduccion.GetTraduccion(IdiomaManager.CurrentCulture.TwoLetterISOLanguageName.ToUpper(), LangFile.Cliente);
				nombrePieza.HeaderText = Traduccion.GetTraduccion(IdiomaManager.CurrentCulture.TwoLetterISOLanguageName.ToUpper(), LangFile.Pieza);
				nombreParte.HeaderText = Traduccion.GetTraduccion(IdiomaManager.CurrentCulture.TwoLetterISOLanguageName.ToUpper(), LangFile.Parte);
				nombreOperacion.HeaderText = Traduccion.GetTraduccion(IdiomaManager.CurrentCulture.TwoLetterISOLanguageName.ToUpper(), LangFile.Operacion);

				Btn_Aceptar.Text = Traduccion.GetTraduccion(IdiomaManager.CurrentCulture.TwoLetterISOLanguageName.ToUpper(), LangFile.Aceptar);
				Btn_Cancelar.Text = Traduccion.GetTraduccion(IdiomaManager.CurrentCulture.TwoLetterISOLanguageName.ToUpper(), LangFile.Cancelar);

				NombreOperario.Text = App._global.NombreOperario;

				// The loading overlay starts hidden. StartLoading and StopLoading fade it in and
				// out later.
				PopUpCargaStack.FadeTo(0, 1);
				PopUpCarga.IsOpen = false;

				//Ponemos en verde la cabecera si el usuario está logueado.
				if (App._global.UsuarioLogeado == true)
				{
					cabecera.BackgroundColor = Color.FromHex("#2d8e80");
				}

				// The first query runs on a thread-pool thread, so the "no pending" message has to
				// be marshalled to the UI through Dispatcher. Awaiting the task keeps the rest of
				// OnAppearing from running until recibido is settled.
				await System.Threading.Tasks.Task.Run(async () =>
				{
					var resultOperacion = Serviciorest.GetAsignarPerdidas();

					// The reply is compared as raw text: exactly "[]" is an empty JSON array and
					// means nothing is pending.
					if (resultOperacion != "[]")
					{
						recibido = true;
					}
					else
					{
						await Dispatcher.InvokeAsync(() =>
						{
							if (GeneralWindowM.IsSupported) GeneralWindowM.Show(Traduccion.GetTraduccion(IdiomaManager.CurrentCulture.TwoLetterISOLanguageName.ToUpper(), LangFile.No_Pendientes), () => { });
							else GeneralWindow.Show(Traduccion.GetTraduccion(IdiomaManager.CurrentCulture.TwoLetterISOLanguageName.ToUpper(), LangFile.No_Pendientes), () => { });
							return System.Threading.Tasks.Task.FromResult(true);
						});
					}
				});

				if (recibido)
				{
					//Proceso de carga del datagrid
					gridTipoPerdidas.Columns.Add(numeroOF);
					gridTipoPerdidas.Columns.Add(nombreCliente);
					gridTipoPerdidas.Columns.Add(nombrePieza);
					gridTipoPerdidas.Columns.Add(nombreParte);
					gridTipoPerdidas.Columns.Add(nombreOperacion);

					// The list is fetched a second time, here on the UI thread. If this second
					// reply is "[]", it is treated as a query error and the user is sent back to
					// Login.
					var resultOperacion = Serviciorest.GetAsignarPerdidas();

					if (resultOperacion != "[]")
					{
						OperacionPendiente = JsonConvert.DeserializeObject<List<NOFComoPeticion>>(resultOperacion);

						try
						{
							// JSonArray keeps the reply as re-formatted by Json.NET. Translation
							// then rewrites the typed list in place before it is bound, so the
							// grid shows translated text.
							JSonArray = JsonConvert.DeserializeObject(resultOperacion).ToString();
							TraducirJSONSetEjecucion();
							gridTipoPerdidas.ItemsSource = OperacionPendiente;
							recibido = false;
						}
						catch
						{
							// Any failure while re-formatting, translating or binding is reported
							// as "no pending" and is not logged.
							if (GeneralWindowM.IsSupported) GeneralWindowM.Show(Traduccion.GetTraduccion(IdiomaManager.CurrentCulture.TwoLetterISOLanguageName.ToUpper(), LangFile.No_Pendientes), () => { });
							else GeneralWindow.Show(Traduccion.GetTraduccion(IdiomaManager.CurrentCulture.TwoLetterISOLanguageName.ToUpper(), LangFile.No_Pendientes), () => { });
						}
					}
					else
					{
						recibido = false;
						await Dispatcher.InvokeAsync(() =>
						{
							if (GeneralWindowM.IsSupported) GeneralWindowM.Show(Traduccion.GetTraduccion(IdiomaManager.CurrentCulture.TwoLetterISOLanguageName.ToUpper(), LangFile.Errorconsultar), () => { App.Current.MainPage = new NavigationPage(new Login()); });
							else GeneralWindow.Show(Traduccion.GetTraduccion(IdiomaManager.CurrentCulture.TwoLetterISOLanguageName.ToUpper(), LangFile.Errorconsultar), () => { App.Current.MainPage = new NavigationPage(new Login()); });
							return System.Threading.Tasks.Task.FromResult(true);
						});
					}

					// When a cell is edited, the new value is written back as a string into the
					// property whose name equals the column's PropertyName. Only the list element
					// that is the same object as the edited item is changed, and a column whose
					// PropertyName matches no property leaves every element untouched.
					gridTipoPerdidas.ParseValueFunc = (item, dataGridBoundColumn, value) =>
					{
						for (int i = 0; i < OperacionPendiente.Count; i++)
						{
							var propInfo = OperacionPendiente[i].GetType().GetProperty(dataGridBoundColumn.PropertyName);
							if (propInfo != null && ReferenceEquals(OperacionPendiente[i], item))
								propInfo.SetValue(OperacionPendiente[i], value.ToString());
						}
						return System.Threading.Tasks.Task.FromResult(true);
					};

					// After loading, every NOFComoPeticion row in the local database is deleted,
					// with one Delete call per row.
					var resultquery = CosesVarieslocal.database.Query<NOFComoPeticion>("Select * from NOFComoPeticion");

					if (!resultquery.Count.Equals(0))
					{
						foreach (NOFComoPeticion eventos in resultquery)
							CosesVarieslocal.database.Delete(eventos);
					}
				}
			}
			catch (Exception ex)
			{
				// Exceptions here are only logged, so a failure leaves the page with no grid and
				// no message.
				Serviciorest.ExcepcionLog(ex.StackTrace.ToString(), ex.Message, "AsignarPerdidas-OnAppearing");
			}
		}

		/// <summary>
		/// Fades the loading overlay in and opens it on the UI thread. Because the method is async
		/// void, callers carry on without waiting for the fade.
		/// </summary>
		public async void StartLoading()
		{
			try
			{
				await Dispatcher.InvokeAsync(async () =>
				{
					await PopUpCargaStack.FadeTo(1, 1);
					PopUpCarga.IsOpen = true;
					return System.Threading.Tasks.Task.FromResult(true);
				});
			}
			catch (Exception ex)
			{
				Serviciorest.ExcepcionLog(ex.StackTrace.ToString(), ex.Message, "AsignarPerdidas-StartLoading");
			}
		}

		/// <summary>
		/// Counterpart of StartLoading. It is called when SeparateRow ends, from its outer catch,
		/// and after a selection fills the candidate grid.
		/// </summary>
		public async void StopLoading()
		{
			try
			{
				await Dispatcher.InvokeAsync(async () =>
				{
					await PopUpCargaStack.FadeTo(0, 1);
					PopUpCarga.IsOpen = false;
					return System.Threading.Tasks.Task.FromResult(true);
				});
			}
			catch (Exception ex)
			{
				Serviciorest.ExcepcionLog(ex.StackTrace.ToString(), ex.Message, "AsignarPerdidas-StopLoading");
			}
		}

		/// <summary>
		/// Convierte la cadena JSON obtenida de datos en traducciones para
		/// poder ser cargada en la vista correspondiente
		/// </summary>
		void TraducirJSONSetEjecucion()
		{
			// Each of the five text fields goes through Traduccion with the current two-letter
			// culture code and is replaced in place. This must run after OperacionPendiente is
			// deserialized and before it is bound to the grid.
			for (int i = 0; i < OperacionPendiente.Count; i++)
			{
				OperacionPendiente[i].numeroOF = Traduccion.GetTraduccion(IdiomaManager.CurrentCulture.TwoLetterISOLanguageName.ToUpper(), OperacionPendiente[i].numeroOF);
				OperacionPendiente[i].nombreCliente = Traduccion.GetTraduccion(IdiomaManager.CurrentCulture.TwoLetterISOLanguageName.ToUpper(), OperacionPendiente[i].nombreCliente);
				OperacionPendiente[i].nombrePieza = Traduccion.GetTraduccion(IdiomaManager.CurrentCulture.TwoLetterISOLanguageName.ToUpper(), OperacionPendiente[i].nombrePieza);
				OperacionPendiente[i].nombreParte = Traduccion.GetTraduccion(IdiomaManager.CurrentCulture.TwoLetterISOLanguageName.ToUpper(), OperacionPendiente[i].nombreParte);
				OperacionPendiente[i].nombreOperacion = Traduccion.GetTraduccion(IdiomaManager.CurrentCulture.TwoLetterISOLanguageName.ToUpper(), OperacionPendiente[i].nombreOperacion);
			}
		}

		/// <summary>
		/// Captura el texto añadido en el Entry del filtro y carga el datagrid
		/// </summary>
		void CargarDatagrid()
		{
			if (BusquedaEntry.Text != null)
			{
				// Setting and then clearing CurrentFilter leaves the grid with no Telerik filter.
				// The matching below is done by hand over OperacionPendiente.
				gridTipoPerdidas.CurrentFilter = new DataGridFilterDescriptor(gridTipoPerdidas.CurrentColumn, BusquedaEntry.Text);

				gridTipoPerdidas.CurrentFilter = null;

				if (BusquedaEntry.Text != String.Empty)
				{
					List<NOFComoPeticion> cells = new List<NOFComoPeticion>();

					foreach (var item in OperacionPendiente)
					{
						// Picks the item's value for the grid's current column, matched by
						// PropertyName. If there is no current column, or it matches none of the
						// five, the result is an empty string, which contains no non-empty search
						// text.
						string GetProperty()
						{
							switch (gridTipoPerdidas.CurrentColumn)
							{
								case null:
									return String.Empty;

								case var _ when gridTipoPerdidas.CurrentColumn.PropertyName == numeroOF.PropertyName:
									return item.numeroOF;

								case var _ when gridTipoPerdidas.CurrentColumn.PropertyName == nombreCliente.PropertyName:
									return item.nombreCliente;

								case var _ when gridTipoPerdidas.CurrentColumn.PropertyName == nombrePieza.PropertyName:
									return item.nombrePieza;

								case var _ when gridTipoPerdidas.CurrentColumn.PropertyName == nombreParte.PropertyName:
									return item.nombreParte;

								case var _ when gridTipoPerdidas.CurrentColumn.PropertyName == nombreOperacion.PropertyName:
									return item.nombreOperacion;

								default:
									return String.Empty;
							}
						}

						var cell = GetProperty();

						// Rows whose field is null are skipped so that ToUpper is never called on
						// null.
						if (cell == null) continue;

						// The match is a case-insensitive substring test. For example, searching
						// "ab" against "Abc" compares "ABC" with "AB", so the row is kept.
						if (cell.ToUpper().Contains(BusquedaEntry.Text.ToUpper()))
							cells.Add(item);
					}

					// Only the grid's source is narrowed. OperacionPendiente keeps every row, so
					// clearing the search can restore the full list.
					gridTipoPerdidas.ItemsSource = cells;
					gridTipoPerdidas.ItemsLayout = new Telerik.XamarinForms.Primitives.DataTemplateLayout();

					JSonArray = JsonConvert.SerializeObject(OperacionPendiente);
				}
				else
				{
					JSonArray = JsonConvert.SerializeObject(OperacionPendiente);
					gridTipoPerdidas.ItemsSource = JSonArray;
				}
			}
		}

		/// <summary>
		/// Cambia el valor cada vez que se añade un caracter en el entry,
		/// siempre y cuando el mismo no sea nulo o esté vacío
		/// </summary>
		public void BusquedaEntry_TextChanged(object sender, TextChangedEventArgs e)
		{
			//Dispara la carga del datagrid
			if (!string.IsNullOrEmpty(e.NewTextValue))
				CargarDatagrid();
			else
			{
				// An emptied search box rebinds the full list. If the grid's current item is a
				// record, its campoID is stored in App.idparte.idParte.
				gridTipoPerdidas.ItemsSource = OperacionPendiente;
				if (gridTipoPerdidas.CurrentItem is NOFComoPeticion actual)
					App.idparte.idParte = Convert.ToInt32(actual.campoID);
			}

			return;
		}

		/// <summary>
		/// Separa la fila que el usuario desea marcar para asignar las perdidas
		/// </summary>
		public async void SeparateRow(int result, int Fila)
		{
			// result is the campoID of the chosen causing operation and Fila is the campoID of the
			// pending row. A zero result is rejected before any service call is made.
			try
			{
				StartLoading();
				if (!result.Equals(0))
				{
					var resultados = Serviciorest.AsignarPerder(result, Fila);

					// A reply equal to "0" from AsignarPerder is treated as a failed assignment.
					if (!resultados.Equals("0"))
					{
						// After a successful assignment the pending list is fetched and
						// deserialized again, so the grid shows the list as the service now
						// returns it.
						var resultOperacion = Serviciorest.GetAsignarPerdidas();

						OperacionPendiente = JsonConvert.DeserializeObject<List<NOFComoPeticion>>(resultOperacion);

						try
						{
							if (OperacionPendiente.Count.Equals(0))
							{
								// When nothing remains pending, dismissing the success message
								// pops this page without animation.
								if (GeneralWindowM.IsSupported) GeneralWindowM.Show(Traduccion.GetTraduccion(IdiomaManager.CurrentCulture.TwoLetterISOLanguageName.ToUpper(), LangFile.Proceso_Exito), () => { Navigation.PopAsync(false); });
								else GeneralWindow.Show(Traduccion.GetTraduccion(IdiomaManager.CurrentCulture.TwoLetterISOLanguageName.ToUpper(), LangFile.Proceso_Exito), () => { Navigation.PopAsync(false); });
							}
							else
							{
								JSonArray = JsonConvert.DeserializeObject(resultOperacion).ToString();
								TraducirJSONSetEjecucion();
								gridTipoPerdidas.ItemsSource = OperacionPendiente;
							}
						}
						catch (Exception)
						{
							// If the reloaded reply cannot be used, for example because a null
							// list makes Count throw, AsignarPerder has already answered with
							// something other than "0". The success message is therefore still
							// shown and the page is popped.
							await Dispatcher.InvokeAsync(() =>
							{
								if (GeneralWindowM.IsSupported) GeneralWindowM.Show(Traduccion.GetTraduccion(IdiomaManager.CurrentCulture.TwoLetterISOLanguageName.ToUpper(), LangFile.Proceso_Exito), () => { Navigation.PopAsync(false); });
								else GeneralWindow.Show(Traduccion.GetTraduccion(IdiomaManager.CurrentCulture.TwoLetterISOLanguageName.ToUpper(), LangFile.Proceso_Exito), () => { Navigation.PopAsync(false); });
								return System.Threading.Tasks.Task.FromResult(true);
							});
						}
					}
					else
					{
						await Dispatcher.InvokeAsync(() =>
						{
							if (GeneralWindowM.IsSupported) GeneralWindowM.Show(Traduccion.GetTraduccion(IdiomaManager.CurrentCulture.TwoLetterISOLanguageName.ToUpper(), LangFile.Errrorasignarperdidas), () => { });
							else GeneralWindow.Show(Traduccion.GetTraduccion(IdiomaManager.CurrentCulture.TwoLetterISOLanguageName.ToUpper(), LangFile.Errrorasignarperdidas), () => { });
							return System.Threading.Tasks.Task.FromResult(true);
						});
					}
				}
				else
				{
					await Dispatcher.InvokeAsync(() =>
					{
						if (GeneralWindowM.IsSupported) GeneralWindowM.Show(Traduccion.GetTraduccion(IdiomaManager.CurrentCulture.TwoLetterISOLanguageName.ToUpper(), LangFile.Error_No_Separable), () => { });
						else GeneralWindow.Show(Traduccion.GetTraduccion(IdiomaManager.CurrentCulture.TwoLetterISOLanguageName.ToUpper(), LangFile.Error_No_Separable), () => { });
						return System.Threading.Tasks.Task.FromResult(true);
					});
				}

				// This line is reached on every path that does not throw. The outer catch calls
				// StopLoading itself.
				StopLoading();
			}

			catch (Exception ex)
			{
				Serviciorest.ExcepcionLog(ex.StackTrace.ToString(), ex.Message, "AsignarPerdidas-SeparateRow");
				StopLoading();
				if (GeneralWindowM.IsSupported) GeneralWindowM.Show(Traduccion.GetTraduccion(IdiomaManager.CurrentCulture.TwoLetterISOLanguageName.ToUpper(), LangFile.Errrorasignarperdidas), () => { });
				else GeneralWindow.Show(Traduccion.GetTraduccion(IdiomaManager.CurrentCulture.TwoLetterISOLanguageName.ToUpper(), LangFile.Errrorasignarperdidas), () => { });
			}
		}

		async void Btn_Aceptar_Clicked(object sender, EventArgs e)
		{
			try
			{
				// The candidate grid and the popup are both kept in heavy loading while the
				// selections are read and the assignment is started. They are released afterwards,
				// and then the popup is hidden.
				posiblesOperacionesCausantesGrid.BeginHeavyLoading();
				popupOperacionCausante.BeginHeavyLoading();

				try
				{
					// Se obtiene el registro seleccionado de la grid de tipo pérdidas
					var RegistroasignarperdidasEleccion = (NOFComoPeticion)gridTipoPerdidas.CurrentItem;
					// If no row is selected in a grid, its cast gives null and reading campoID
					// throws. The inner catch turns that into the not-separable message.
					var Registroasignarperdidas = (NOFComoPeticion)posiblesOperacionesCausantesGrid.CurrentItem;

					//Se guarda el código del registro seleccionado de la grid de posibles causantes
					int codigoSeparar = Convert.ToInt32(Registroasignarperdidas.campoID);

					//Si tiene separar lo realizamos si no mensaje de error.
					if (codigoSeparar != 0)
						SeparateRow(codigoSeparar, Convert.ToInt32(RegistroasignarperdidasEleccion.campoID));
					else
					{
						if(GeneralWindowM.IsSupported) GeneralWindowM.Show(Traduccion.GetTraduccion(IdiomaManager.CurrentCulture.TwoLetterISOLanguageName.ToUpper(), LangFile.Error_No_Separable), () => { });
						else GeneralWindow.Show(Traduccion.GetTraduccion(IdiomaManager.CurrentCulture.TwoLetterISOLanguageName.ToUpper(), LangFile.Error_No_Separable), () => { });
					}
				}
				catch (Exception ex)
				{
					await Dispatcher.InvokeAsync(() =>
					{
						Serviciorest.ExcepcionLog(ex.StackTrace.ToString(), ex.Message, "AsignarPerdidas-Btn_Aceptar_Clicked");
						if (GeneralWindowM.IsSupported) GeneralWindowM.Show(Traduccion.GetTraduccion(IdiomaManager.CurrentCulture.TwoLetterISOLanguageName.ToUpper(), LangFile.Error_No_Separable), () => { });
						else GeneralWindow.Show(Traduccion.GetTraduccion(IdiomaManager.CurrentCulture.TwoLetterISOLanguageName.ToUpper(), LangFile.Error_No_Separable), () => { });
						return System.Threading.Tasks.Task.FromResult(true);
					});
				}
				// SeparateRow is async void and is not awaited, so closing the popup here does not
				// wait for its dialogs or depend on how the assignment ended.
				posiblesOperacionesCausantesGrid.EndHeavyLoading();
				popupOperacionCausante.EndHeavyLoading();
				popupOperacionCausante.IsVisible = false;
			}
			catch (Exception ex)
			{
				Serviciorest.ExcepcionLog(ex.StackTrace.ToString(), ex.Message, "AsignarPerdidas-Btn_Aceptar_Clicked");
			}
		}

		async void Btn_Cancelar_Clicked(object sender, EventArgs e)
		{
			try
			{
				// Hides the popup without touching the pending list or calling the service, using
				// the same heavy-loading bracket as Btn_Aceptar_Clicked.
				posiblesOperacionesCausantesGrid.BeginHeavyLoading();
				popupOperacionCausante.BeginHeavyLoading();
				popupOperacionCausante.IsVisible = false;
				posiblesOperacionesCausantesGrid.EndHeavyLoading();
				popupOperacionCausante.EndHeavyLoading();
			}
			catch (Exception ex)
			{
				Serviciorest.ExcepcionLog(ex.StackTrace.ToString(), ex.Message, "AsignarPerdidas-Btn_Cancelar_Clicked");
			}
		}

		/// <summary>
		/// Muestra la pantalla de posibles operaciones causantes con el registro
		/// seleccionado del datagrid de tipo pérdida
		/// </summary>
		void gridTipoPerdidas_SelectionChanged(object sender, DataGridSelectionChangedEventArgs e)
		{
			try
			{
				// A cleared selection does nothing. Only a non-null selection triggers the query.
				if (gridTipoPerdidas.SelectedItem != null)
				{
					// The candidate operations for the selected row's campoID are bound to the
					// popup grid exactly as the service returns them, without the translation step
					// used for the main list.
					var resultOperacion = Serviciorest.getPosiblesOperacionesCausantes(Convert.ToInt32(((NOFComoPeticion)gridTipoPerdidas.SelectedItem).campoID));

					posiblesOperacionesCausantesGrid.ItemsSource = resultOperacion;

					popupOperacionCausante.IsVisible = true;

					StopLoading();
				}
			}
			catch (Exception ex)
			{
				// The dispatcher call is not awaited because this handler is synchronous.
				// Dismissing the message sends the user back to Login.
				Dispatcher.InvokeAsync(() =>
				{
					Serviciorest.ExcepcionLog(ex.StackTrace.ToString(), ex.Message, "AsignarPerdidas-gridTipoPerdidas_SelectionChanged");
					if (GeneralWindowM.IsSupported) GeneralWindowM.Show(Traduccion.GetTraduccion(IdiomaManager.CurrentCulture.TwoLetterISOLanguageName.ToUpper(), LangFile.Errorconsultar), () => { App.Current.MainPage = new NavigationPage(new Login()); });
					else GeneralWindow.Show(Traduccion.GetTraduccion(IdiomaManager.CurrentCulture.TwoLetterISOLanguageName.ToUpper(), LangFile.Errorconsultar), () => { App.Current.MainPage = new NavigationPage(new Login()); });
					return System.Threading.Tasks.Task.FromResult(true);
				});
			}
		}
	}
}
