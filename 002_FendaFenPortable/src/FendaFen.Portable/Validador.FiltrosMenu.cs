/*
 * Applies the values chosen in this page's edit controls to the selected rows of the validation
 * list, filters that list by process type for the grid, selects rows by a time-of-day window, and
 * opens other pages from the side drawer. actualizarJValidador edits the rows of
 * listaValidador.data whose numFila appears in selectedItems, clears every row's seleccionado
 * flag, then reruns the filter recorded in filtradoPor. Each Filtrar_ handler stores its code (1
 * to 7) in filtradoPor, rebuilds listaValidadorFiltrada.data from listaValidador.data and hands it
 * to gridValidador. The hours popup then marks rows inside that filtered list.
 */
using Nito.AsyncEx;
using Plugin.DeviceInfo;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using Telerik.XamarinForms.DataGrid;
using Telerik.XamarinForms.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FendaFen.Portable.Auxiliares;
using FendaFen.Portable.Idiomas;
using FendaFen.Portable.Models;
using FendaFen.Portable.Models.MaquinaModel;
using Newtonsoft.Json;

namespace FendaFen.Portable
{
	public partial class Validador : ContentPage
	{
		//#####################################################################
		//#######################   ACTUALIZAR   ##############################

		private void actualizarJValidador()
		{
			// lista holds the same List object as listaValidador.data, so edits made through it
			// are in place.
			List<ItemValidador> lista = listaValidador.data;
			for (int i = 0; i < lista.Count; i++)
            {
				ItemValidador itemVal = lista[i];
				// A row is edited only if some entry of selectedItems has the same numFila. Rows
				// with no match are left untouched. The search is linear for every row, so the
				// cost is rows × selected entries.
				ItemValidador itemSelec = selectedItems.Where(x => x.numFila == itemVal.numFila).FirstOrDefault();
				if (itemSelec != null)
                {
					var item = lista[i];

					// TIPO ##########################################
					if (visibleTipo)
					{

						// Precondition: comboTipo must have a selection whose Value parses as an
						// int. The numeric id is stored even when the switch below has no case for
						// it.
						Tipo t = (Tipo)comboTipo.SelectedItem;

						item.idProcesos_Tipo = int.Parse(t.Value);
						// Only codes 1, 2, 3, 4, 6 and 8 set a name and colour, and they match the
						// Filtrar_ handlers. For example, "2" gives procesos_Tipo "parada" and
						// colour #E7CB68, and the row then shows under Filtrar_Paradas. Any other
						// code keeps the row's previous name and colour.
						switch (t.Value)
						{
							case "1":
								item.procesos_Tipo = "ejecucion";
								item.backgroundColor = "#C0EADA";
								break;
							case "2":
								item.procesos_Tipo = "parada";
								item.backgroundColor = "#E7CB68";
								break;
							case "3":
								item.procesos_Tipo = "preparacion";
								item.backgroundColor = "#096844";
								break;
							case "4":
								item.procesos_Tipo = "mantenimiento";
								item.backgroundColor = "#99AFC6";
								break;
							case "6":
								item.procesos_Tipo = "alarma";
								item.backgroundColor = "#D33737";
								break;
							case "8":
								item.procesos_Tipo = "apagada";
								item.backgroundColor = "#424242";
								break;
							default:
								break;
						}

						//Perdida y observaciones
						MyCombo idperdida_sel = (MyCombo)comboPerdidas.SelectedItem;

						// Observation text is stored only together with a loss. With no loss
						// selected, all three fields are reset, so a typed observation is dropped.
						if (idperdida_sel != null)
						{
							item.idPerdida = idperdida_sel.value;
							item.perdida = idperdida_sel.text;
							item.observacion = edt_Observacion.Text;
						}
						else
						{
							item.idPerdida = 0;
							item.perdida = "";
							item.observacion = "";
						}
					}

					// PROYECTO, PIEZA, PARTE, PROGRAMA, NSERIES Y CANTIDAD ##########################################
					if (visibleProyecto)
					{
						MyComboPrograma prog_sel = (MyComboPrograma)comboProgramas.SelectedItem;

						// With no program selected, project, piece, part and program are all reset
						// to -1 or empty, and cantidadParte goes back to 1, whatever the other
						// combos show.
						if (prog_sel == null)
						{
							item.idCamprint_proyecto = -1;
							item.refOF = "";
							item.cliente = "";
							item.idCamprint_pieza = -1;
							item.pieza = "";
							item.idCamprint_parte = -1;
							item.parte = "";
							item.cantidadParte = 1;
							item.idCamprint_programa = -1;
							item.programa = "";
						}
						else
						{
							// Once a program is selected, the project, piece and part combos are
							// cast and read without null checks, so each of them must also have a
							// selection.
							MyComboProyecto proy = (MyComboProyecto)comboProyectos.SelectedItem;
							item.idCamprint_proyecto = proy.value;
							item.refOF = proy.text;
							item.cliente = proy.cliente;

							MyComboPieza pie = (MyComboPieza)comboPiezas.SelectedItem;
							item.idCamprint_pieza = pie.value;
							item.pieza = pie.text;

							MyComboParte par = (MyComboParte)comboPartes.SelectedItem;
							item.idCamprint_parte = par.value;
							item.parte = par.text;

							//programa
							item.idCamprint_programa = prog_sel.value;
							item.programa = prog_sel.text;
						}

						//cantidad
						item.cantidadLotesHistoricoOperacion = (int)num_CantidadLote.Value;

						//nuevo
						item.nuevoNserie = nuevoNserie;

						//nseries
						MyComboNseries serie = (MyComboNseries)comboNseries.SelectedItem;

						// With no serial chosen, both serial ids become 0 and the row's
						// numeroSerie takes the page's nuevoNserie value.
						if (serie == null)
						{
							item.idHPi = 0;
							item.idNserieParte = 0;
							item.nuevoNserie = nuevoNserie;
							item.numeroSerie = item.nuevoNserie;
						}
						else
						{
							item.idHPi = serie.idHP;
							item.idNserieParte = serie.idPans;
							// When the chosen serial entry has idHP 0, its nSerie also overwrites
							// the nuevoNserie assigned a few lines above. Otherwise the page value
							// stays.
							if (serie.idHP == 0)
							{
								item.nuevoNserie = serie.nSerie;
							}
							item.numeroSerie = serie.nSerie;
						}
					}

					// OPERARIO  ##########################################
					if (visibleOperario)
					{
						MyComboOperario oper = (MyComboOperario)comboOperario.SelectedItem;

						// Without an operator selection the row's operator is cleared to 0 and
						// empty, not left as it was.
						if (oper != null)
						{
							item.idOperario = oper.valor;
							item.operario = oper.text;
						}
						else
						{
							item.idOperario = 0;
							item.operario = "";
						}
					}

					//OBSERVACIONES/DESCRIPCIÓN  ##########################################	
					if (visibleObservaciones)
					{
						// The editor text is copied as is, so an empty or null description
						// replaces the row's previous one.
						item.descripcion = edt_Descripcion.Text;
					}
                }
            }

			//DESMARCA SELECCIONADOS
			for (int i = 0; i < lista.Count; i++)
			{
				// Clears the flag on every row, not only on those just edited.
				lista[i].seleccionado = false;
			}
			// Stores the same list back, then reruns the last filter with null sender and args so
			// the grid is re-sourced from the edited rows. If filtradoPor is outside 1 to 7, no
			// filter runs and the grid is not re-sourced here.
			listaValidador.data = lista;

			//Si estamos en filtrado actualizamos gandpData visible al actualizarlo
			if (filtradoPor == 1) Filtrar_Todas(null, null);
			if (filtradoPor == 2) Filtrar_Ejecuciones(null, null);
			if (filtradoPor == 3) Filtrar_Paradas(null, null);
			if (filtradoPor == 4) Filtrar_Preparaciones(null, null);
			if (filtradoPor == 5) Filtrar_Mantenimientos(null, null);
			if (filtradoPor == 6) Filtrar_Alarmas(null, null);
			if (filtradoPor == 7) Filtrar_Apagadas(null, null);
        }

		//#####################################################################
		//#######################   FILTROS   ##############################
		public void Filtrar_Todas(object sender, EventArgs e)
		{
			// actualizarJValidador reads this code to rerun the same filter after an update.
			filtradoPor = 1;
			// A new list is built on every call, so the grid always receives a fresh ItemsSource
			// reference.
			listaValidadorFiltrada.data = new List<ItemValidador>();
			for (int i = 0; i < listaValidador.data.Count; i++)
			{
				listaValidadorFiltrada.data.Add(listaValidador.data[i]);
			}
			// Every shown row starts unselected after filtering.
			for (int i = 0; i < listaValidadorFiltrada.data.Count; i++)
			{
				listaValidadorFiltrada.data[i].seleccionado = false;
			}
			gridValidador.ItemsSource = listaValidadorFiltrada.data;
		}

		/// <summary>
		/// Keeps rows whose idProcesos_Tipo is 1, the "ejecucion" code set in actualizarJValidador.
		/// Filter code 2.
		/// </summary>
		public void Filtrar_Ejecuciones(object sender, EventArgs e)
		{
			filtradoPor = 2;
			listaValidadorFiltrada.data = new List<ItemValidador>();
			for (int i = 0; i < listaValidador.data.Count; i++)
			{
				if (listaValidador.data[i].idProcesos_Tipo == 1)
				{
					listaValidadorFiltrada.data.Add(listaValidador.data[i]);
				}
			}
			for (int i = 0; i < listaValidadorFiltrada.data.Count; i++)
			{
				listaValidadorFiltrada.data[i].seleccionado = false;
			}
			gridValidador.ItemsSource = listaValidadorFiltrada.data;
		}
		/// <summary>
		/// Keeps rows with type 2 ("parada"). Filter code 3.
		/// </summary>
		public void Filtrar_Paradas(object sender, EventArgs e)
		{
			filtradoPor = 3;
			listaValidadorFiltrada.data = new List<ItemValidador>();
			for (int i = 0; i < listaValidador.data.Count; i++)
			{
				if (listaValidador.data[i].idProcesos_Tipo == 2)
				{
					listaValidadorFiltrada.data.Add(listaValidador.data[i]);
				}
			}
			for (int i = 0; i < listaValidadorFiltrada.data.Count; i++)
			{
				listaValidadorFiltrada.data[i].seleccionado = false;
			}
			gridValidador.ItemsSource = listaValidadorFiltrada.data;
		}
		/// <summary>
		/// Keeps rows with type 3 ("preparacion"). Filter code 4.
		/// </summary>
		public void Filtrar_Preparaciones(object sender, EventArgs e)
		{
			filtradoPor = 4;
			listaValidadorFiltrada.data = new List<ItemValidador>();
			for (int i = 0; i < listaValidador.data.Count; i++)
			{
				if (listaValidador.data[i].idProcesos_Tipo == 3)
				{
					listaValidadorFiltrada.data.Add(listaValidador.data[i]);
				}
			}
			for (int i = 0; i < listaValidadorFiltrada.data.Count; i++)
			{
				listaValidadorFiltrada.data[i].seleccionado = false;
			}
			gridValidador.ItemsSource = listaValidadorFiltrada.data;
		}
		/// <summary>
		/// Keeps rows with type 4 ("mantenimiento"). Filter code 5.
		/// </summary>
		public void Filtrar_Mantenimientos(object sender, EventArgs e)
		{
			filtradoPor = 5;
			listaValidadorFiltrada.data = new List<ItemValidador>();
			for (int i = 0; i < listaValidador.data.Count; i++)
			{
				if (listaValidador.data[i].idProcesos_Tipo == 4)
				{
					listaValidadorFiltrada.data.Add(listaValidador.data[i]);
				}
			}
			for (int i = 0; i < listaValidadorFiltrada.data.Count; i++)
			{
				listaValidadorFiltrada.data[i].seleccionado = false;
			}
			gridValidador.ItemsSource = listaValidadorFiltrada.data;
		}
		/// <summary>
		/// Keeps rows with type 6 ("alarma"). Filter code 6.
		/// </summary>
		public void Filtrar_Alarmas(object sender, EventArgs e)
		{
			filtradoPor = 6;
			listaValidadorFiltrada.data = new List<ItemValidador>();
			for (int i = 0; i < listaValidador.data.Count; i++)
			{
				if (listaValidador.data[i].idProcesos_Tipo == 6)
				{
					listaValidadorFiltrada.data.Add(listaValidador.data[i]);
				}
			}
			for (int i = 0; i < listaValidadorFiltrada.data.Count; i++)
			{
				listaValidadorFiltrada.data[i].seleccionado = false;
			}
			gridValidador.ItemsSource = listaValidadorFiltrada.data;
		}
		/// <summary>
		/// Keeps rows with type 8 ("apagada") under filter code 7, so here the filter code and the
		/// type code differ. Rows of any type outside these six appear only under Filtrar_Todas.
		/// </summary>
		public void Filtrar_Apagadas(object sender, EventArgs e)
		{
			filtradoPor = 7;
			listaValidadorFiltrada.data = new List<ItemValidador>();
			for (int i = 0; i < listaValidador.data.Count; i++)
			{
				if (listaValidador.data[i].idProcesos_Tipo == 8)
				{
					listaValidadorFiltrada.data.Add(listaValidador.data[i]);
				}
			}
			for (int i = 0; i < listaValidadorFiltrada.data.Count; i++)
			{
				listaValidadorFiltrada.data[i].seleccionado = false;
			}
			gridValidador.ItemsSource = listaValidadorFiltrada.data;
		}

		//#####################################################################
		//#################  POPUP SELECCIONAR HORAS  #########################
		private void Abrir_Popup_Horas(object sender, EventArgs e)
		{
			
			// Both pickers get the same calendar day, from 00:00:00 to 23:59:59, so only the time
			// of day varies. Seleccionar_Popup_Horas_Clicked compares TimeOfDay alone.
			PopUpSeleccionarEntreFechas.IsOpen = true;
			DateTime hInicio = new DateTime(2021, 1, 1, 0, 0, 0);
			DateTime hFin = new DateTime(2021, 1, 1, 23, 59, 59);
			timePicker_Ini.Date = hInicio;
			timePicker_Ini.MinimumDate = hInicio;
			timePicker_Ini.MaximumDate = hFin;
			timePicker_Fin.Date = hFin;
			timePicker_Fin.MinimumDate = hInicio;
			timePicker_Fin.MaximumDate = hFin;
		}

		private void timePicker_Ini_SelectionChanged(object sender, EventArgs e)
		{
			// Raising the end picker's minimum to the chosen start keeps the window's end at or
			// after its start.
			timePicker_Fin.MinimumDate = (DateTime)timePicker_Ini.Date;
		}

		private void timePicker_Fin_SelectionChanged(object sender, EventArgs e)
		{
			// This is the mirror rule: the start can't be moved past the chosen end.
			timePicker_Ini.MaximumDate = (DateTime)timePicker_Fin.Date;
		}

		private void Seleccionar_Popup_Horas_Clicked(object sender, EventArgs e)
		{
			// If either picker has no value, nothing happens and the popup stays open.
			if (timePicker_Ini.Date.HasValue)
			{
				if (timePicker_Fin.Date.HasValue)
				{
					DateTime hInicio = (DateTime)timePicker_Ini.Date;
					DateTime hFin = (DateTime)timePicker_Fin.Date;

					//Deselecciona los seleccionados
					for (int i = 0; i < listaValidadorFiltrada.data.Count; i++)
					{
						// Any earlier selection is cleared first, so only rows inside the new
						// window end up selected.
						listaValidadorFiltrada.data[i].seleccionado = false;
					}

					// A row is selected when its start time is at or after the window start and
					// its end time is at or before the window end. Dates are ignored. With the
					// window 08:00–14:00, a row from 09:15 to 13:40 is selected, but one from
					// 13:00 to 14:30 is not.
					for (int i = 0; i < listaValidadorFiltrada.data.Count; i++)
					{
						DateTime a = listaValidadorFiltrada.data[i].fechaini;
						DateTime b = listaValidadorFiltrada.data[i].fechafin;
						if (TimeSpan.Compare(a.TimeOfDay, hInicio.TimeOfDay)>=0 && TimeSpan.Compare(b.TimeOfDay, hFin.TimeOfDay)<=0)
						{ 
							listaValidadorFiltrada.data[i].seleccionado = true;
						}
					}
					// Setting an empty list first makes the grid take the filtered list as a new
					// source, so the changed selection flags are shown.
					gridValidador.ItemsSource = new List<ItemValidador>();
					gridValidador.ItemsSource = listaValidadorFiltrada.data;
					PopUpSeleccionarEntreFechas.IsOpen = false;
				}
			}
		}

		private void Cancelar_Popup_Horas_Clicked(object sender, EventArgs e)
		{
			PopUpSeleccionarEntreFechas.IsOpen = false;
		}

		//#####################################################################
		//#######################   PAGE NAVIGATION   #########################
		public void Back(object sender, EventArgs args)
		{
			// Closes the topmost modal page. The returned task is not awaited.
			Application.Current.MainPage.Navigation.PopModalAsync();
		}

		private void HamburgetBtnPressed(object sender, EventArgs e)
        {
			Drawer.IsOpen = true;
		}

		private void test_clicked(object sender, EventArgs e)
		{
			// Unlike the other drawer entries, this one pushes onto the normal navigation stack,
			// not a modal one.
			Drawer.IsOpen = false;
			CotasCalidad page = new CotasCalidad(maquinaActual);
			NavigationPage.SetHasNavigationBar(page, true);
			Navigation.PushAsync(page);
		}

		private void Maquina_clicked(object sender, EventArgs e)
		{

			var data = maquinaActual;
			Drawer.IsOpen = false;
			// The "Interface" key must exist in Application.Current.Properties, or the indexer
			// throws.
			string userInterface = Application.Current.Properties["Interface"].ToString();
			// idMaquinasL and permisosMaquinasL are read as parallel lists: the position of the
			// machine id picks its permission entry.
			int maquinaIndex = GlobalObject.UserData.idMaquinasL.IndexOf(data.id);
			// User types "0" and "1" always get the Maquina page. Others get it only in "Write"
			// mode with an active fichaje on this machine and RealizadorYCodigos permission;
			// everyone else gets HMI. Because && short-circuits, the permission entry is read only
			// when the first two conditions hold.
			if (GlobalObject.UserData.Usuarios_TiposId.Equals("0") || GlobalObject.UserData.Usuarios_TiposId.Equals("1"))
			{
				Maquina page = new Maquina(data);
				NavigationPage.SetHasNavigationBar(page, false);
				Navigation.PushModalAsync(page);
			}
			else if (userInterface.Equals("Write") && GlobalObject.ListaFichajes.activo(data) && GlobalObject.UserData.permisosMaquinasL[maquinaIndex] == (int)TipoPermisoOperario.RealizadorYCodigos)
			{
				Maquina page = new Maquina(data);
				NavigationPage.SetHasNavigationBar(page, false);
				Navigation.PushModalAsync(page);
			}
			else
			{
				HMI page = new HMI(data);
				NavigationPage.SetHasNavigationBar(page, false);
				Navigation.PushModalAsync(page);
			}
		}

		/// <summary>
		/// Like the other drawer entries, this closes the drawer before pushing its page modally.
		/// </summary>
		private void Ajustes_Clicked(object sender, EventArgs e)
		{
			Drawer.IsOpen = false;
			Ajustes page = new Ajustes();
			NavigationPage.SetHasNavigationBar(page, false);
			Navigation.PushModalAsync(page);
		}

		private void LecturaEscritura_Clicked(object sender, EventArgs e)
		{
			Drawer.IsOpen = false;
			ReadWrite page = new ReadWrite();
			NavigationPage.SetHasNavigationBar(page, false);
			Navigation.PushModalAsync(page);
		}

		private void MaquinasActivas_clicked(object sender, EventArgs e)
		{
			Drawer.IsOpen = false;
			MaquinasActivas page = new MaquinasActivas();
			// Unlike most drawer pages, this one and Turnos are shown with a navigation bar.
			NavigationPage.SetHasNavigationBar(page, true);
			Navigation.PushModalAsync(page);
		}

		private void Manuales_clicked(object sender, EventArgs e)
		{
			Drawer.IsOpen = false;
			Manuales page = new Manuales(new DatosMaquina(maquinaActual));
			NavigationPage.SetHasNavigationBar(page, false);
			Navigation.PushModalAsync(page);
		}

		private void Alarmas_clicked(object sender, EventArgs e)
		{
			Drawer.IsOpen = false;
			Alarmas page = new Alarmas(maquinaActual);
			NavigationPage.SetHasNavigationBar(page, false);
			Navigation.PushModalAsync(page);
		}

		private void HProcesos_clicked(object sender, EventArgs e)
		{
			Drawer.IsOpen = false;
			HistoricoProcesos page = new HistoricoProcesos(maquinaActual);
			NavigationPage.SetHasNavigationBar(page, false);
			Navigation.PushModalAsync(page);
		}

		private void Notas_clicked(object sender, EventArgs e)
		{
			Drawer.IsOpen = false;
			Notas page = new Notas(maquinaActual);
			NavigationPage.SetHasNavigationBar(page, false);
			Navigation.PushModalAsync(page);
		}

		private void Turnos_clicked(object sender, EventArgs e)
		{
			Drawer.IsOpen = false;
			Turnos page = new Turnos(false, false);
			NavigationPage.SetHasNavigationBar(page, true);
			Navigation.PushModalAsync(page);
		}

		private void CerrarSesion_Clicked(object sender, EventArgs e)
		{
			// Logout is handed to the shared Maquinas page's handler with the same sender and
			// arguments.
			GlobalObject.Maquinas.CerrarSesion_Clicked(sender, e);
		}

		private void Mantenimiento_clicked(object sender, EventArgs e)
		{
			Drawer.IsOpen = false;
			Mantenimientos page = new Mantenimientos(maquinaActual);
			NavigationPage.SetHasNavigationBar(page, false);
			Navigation.PushModalAsync(page);
		}

		private void FueraTaller_clicked(object sender, EventArgs e)
		{
			Drawer.IsOpen = false;
			FueraTaller page = new FueraTaller(maquinaActual);
			NavigationPage.SetHasNavigationBar(page, false);
			Navigation.PushModalAsync(page);
		}

		/// <summary>
		/// An async void method, so callers can't await it or catch its exceptions. The only
		/// visible result is the modal page being closed on success.
		/// </summary>
		public async void FinalizarOperacion(MaquinaModel.MaquinaData maq)
		{
			// Offline posts send the operation and the process id to a separate endpoint, and
			// clear the local offline post only after the server accepts the request.
			if (maq.puestoOffline)
			{
				//Requiere mandar mensaje al server para eliminar puesto offline
				string loginUrl = GlobalObject.UserData.mainPath + "XamarinApp/finalizarAsignacionOffline";

				var respuesta = maq.idProceso.ToString();
				var respuestaJson = JsonConvert.SerializeObject(new OFRequestClass(maq.Operacion.ToString(), respuesta));
				HttpContent x = new StringContent(respuestaJson);
				x.Headers.ContentType = new MediaTypeHeaderValue("application/json");
				HttpResponseMessage Sesion_sessionResponse = await GlobalObject.BypassPostAsync(loginUrl, x);
				if (Sesion_sessionResponse.IsSuccessStatusCode)
				{
					GlobalObject.MaquinaOffline.limpiarPuesto();
					Application.Current.MainPage.Navigation.PopModalAsync();
				}
				else
				{
					// Only an "Unauthorized" reply followed by a successful token refresh triggers
					// a retry, by running the whole method again inside a Nito AsyncContext. Each
					// retry repeats the same check, with no counter. Any other failure leaves the
					// page open with nothing shown.
					if (Sesion_sessionResponse.ReasonPhrase.Equals("Unauthorized") && GlobalObject.GestionUsuarios.RefreshAccess())
					{
						AsyncContext.Run(() => FinalizarOperacion(maq));
					}
				}
			}
			else
			{
				// The online path sends only the process id, wrapped in idMaquinaClass, and has no
				// local state to clear.
				string loginUrl = GlobalObject.UserData.mainPath + "Perdidas/finalizarAsignacion";
				HttpContent x = new StringContent(JsonConvert.SerializeObject(new idMaquinaClass(maq.idProceso.ToString())));
				x.Headers.ContentType = new MediaTypeHeaderValue("application/json");
				HttpResponseMessage Sesion_sessionResponse = await GlobalObject.BypassPostAsync(loginUrl, x);
				if (Sesion_sessionResponse.IsSuccessStatusCode)
				{
					Application.Current.MainPage.Navigation.PopModalAsync();
				}
				else
				{
					if (Sesion_sessionResponse.ReasonPhrase.Equals("Unauthorized") && GlobalObject.GestionUsuarios.RefreshAccess())
					{
						AsyncContext.Run(() => FinalizarOperacion(maq));
					}
				}
			}
		}


		/// <summary>
		/// Does nothing when GlobalObject.estoyEnBonos is set. Otherwise it opens Perdidas modally
		/// for the current machine.
		/// </summary>
		private void AbrirPerdidas(object sender, EventArgs e)
		{
			//Para que si están en un bono no avance a perdidas
			if (!GlobalObject.estoyEnBonos)
			{
				var page = new Perdidas(new DatosMaquina(maquinaActual), false, false, false, false);
				NavigationPage.SetHasNavigationBar(page, false);
				Navigation.PushModalAsync(page);
			}
		}
	}

}
