/*
 * Closes machine shifts for the Turnos page. The callbacks from the finishing and loss dialogs
 * look up the matching entry in GlobalObject.ListaFichajes.data, mark it inactive, reset estado to
 * "ini", send the list through UpdateFichajes using objGlobal, and hide the PopUpCarga overlays.
 * AceptarTerminarTurnos handles a shift button that either starts or finishes a shift. When
 * finishing, it checks for unjustified losses and pending operations and hands those cases to
 * ACCIONJustificar; otherwise it flips the entry and sends the update. alertaTurnoOccupado asks
 * whether to close a shift held by someone else, posts that close, and then re-enters the start
 * flow.
 */
using FendaFen.Portable.Idiomas;
using FendaFen.Portable.Models;
using FendaFen.Portable.Models.MaquinaModels;
using FendaFen.Portable.Models.PerdidasModel;
using FendaFen.Portable.Services.MaquinasService;
using FendaFen.Portable.ViewModels;
using Newtonsoft.Json;
using Plugin.Media.Abstractions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Telerik.XamarinForms.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FendaFen.Portable
{
	public partial class Turnos : ContentPage
	{
		private void Handle_FinalizarOperacionPausa(FinalizarPararOperacion sender, int idMaquina)
		{
			//El turno ya está finalizado y se pasa a inactivo
			int fichajePos = GlobalObject.ListaFichajes.data.FindIndex(x => x.idMaquina == idMaquina);

			GlobalObject.ListaFichajes.data[fichajePos].activo = false;
			GlobalObject.ListaFichajes.data[fichajePos].activoTemp = false;
			estado = "ini";

			// AsyncContext.Run blocks until UpdateFichajes finishes, so the overlay is hidden only
			// after the update has completed.
			Nito.AsyncEx.AsyncContext.Run(() => UpdateFichajes(objGlobal));

			PopUpCarga.IsVisible = false;
			PopUpCargaStack.IsVisible = false;
		}

		private void Handle_FinalizarOperacionPausaMultiple(TerminarAsignacionMultipleViewModel sender, int idMaquina)
		{
			//El turno ya está finalizado y se pasa a inactivo
			int fichajePos = GlobalObject.ListaFichajes.data.FindIndex(x => x.idMaquina == idMaquina);

			GlobalObject.ListaFichajes.data[fichajePos].activo = false;
			GlobalObject.ListaFichajes.data[fichajePos].activoTemp = false;
			estado = "ini";

			Nito.AsyncEx.AsyncContext.Run(() => UpdateFichajes(objGlobal));

			PopUpCarga.IsVisible = false;
			PopUpCargaStack.IsVisible = false;
		}

		private void Handle_AceptarPerdidas(PerdidasSinJustificar sender, string idsMaquina)
		{
			// Expects comma-separated integers, so "3,7" becomes [3, 7]. A blank or non-numeric
			// piece makes int.Parse throw before any entry changes.
			List<int> idsMaquinaList = idsMaquina.Split(',').ToList().ConvertAll(int.Parse);
			foreach (int idMaquina in idsMaquinaList)
			{
				int fichajePos = GlobalObject.ListaFichajes.data.FindIndex(x => x.idMaquina == idMaquina);

				GlobalObject.ListaFichajes.data[fichajePos].activo = false;
				GlobalObject.ListaFichajes.data[fichajePos].activoTemp = false;
				estado = "ini";

				// One blocking update is sent per machine, so "3,7" sends UpdateFichajes twice,
				// each time with the list as it then stands.
				Nito.AsyncEx.AsyncContext.Run(() => UpdateFichajes(objGlobal));

				PopUpCarga.IsVisible = false;
				PopUpCargaStack.IsVisible = false;
			}
		}

		private async void handle_MostrarPerdidas(Perdidas sender, int idMaquina)
		{
			int fichajePos = GlobalObject.ListaFichajes.data.FindIndex(x => x.idMaquina == idMaquina);
			ObservableCollection<AsignacionMultiple> InfAsignacionMultiple = await _operacionesService.Get_operaciones_activas(idMaquina);
			ObservableCollection<AsignacionMultiple> InfAsignacionIndividualHilo = await _operacionesService.Get_operaciones_pendientes(idMaquina);
			// Pending operations only count when the app property cerrarSesion_ensennarOperaciones
			// is true. The key must exist, and the cast requires a stored bool.
			bool tieneOperaciones = ((InfAsignacionMultiple.Count > 0) || (InfAsignacionIndividualHilo.Count > 0));
			if (!((bool)(Xamarin.Forms.Application.Current.Properties["cerrarSesion_ensennarOperaciones"])))
			{
				tieneOperaciones = false;
			}
			if (tieneOperaciones)
			{
				// When operations remain, closing is delegated to ACCIONcerrarOrden and this entry
				// is left active here.
				this.ACCIONcerrarOrden(fichajePos, idMaquina);
			}
			else
			{
				//El turno ya está finalizado y se pasa a inactivo
				GlobalObject.ListaFichajes.data[fichajePos].activo = false;
				GlobalObject.ListaFichajes.data[fichajePos].activoTemp = false;
				estado = "ini";

				Nito.AsyncEx.AsyncContext.Run(() => UpdateFichajes(objGlobal));
				
				PopUpCarga.IsVisible = false;
				PopUpCargaStack.IsVisible = false;
			}
		}

		private Task Handle_Volver_clicked()
		{
			return UpdateFichajes(objGlobal);
		}

		private void MostrarErrorRespuesta()
		{
			DisplayAlert("Error", LangFile.ErrorRespuesta, LangFile.Aceptar);
		}

		private void MostrarTerminadoCorrectamente()
		{
			DisplayAlert(LangFile.Exito, LangFile.TerminadoCorrectamente, LangFile.Aceptar);
		}

		private async void AceptarTerminarTurnos(Button obj, bool soloInicioTurno)
		{
			// Set on entry. Within this method it is cleared only when handing off to
			// ACCIONJustificar or when the update throws.
			iniciandoTurno = true;
			PopUpCarga.IsVisible = true;
			PopUpCargaStack.IsVisible = true;
			int idMaquina = ((itemFichajeMaquinas)obj.BindingContext).idMaquina;
			int fichajePos = GlobalObject.ListaFichajes.data.FindIndex(x => x.idMaquina == idMaquina);

			// The button text picks the direction: text equal to LangFile.TerminarTurno means
			// finish, and any other text means start.
			if (obj.Text.Equals(LangFile.TerminarTurno))
			{
				//confirmar perdidas
				if (soloInicioTurno)
				{
					PopUpCarga.IsVisible = false;
					PopUpCargaStack.IsVisible = false;
					return;
				}
				else
				{
					obj.Text = LangFile.FinalizandoTurno;
					obj.BackgroundColor = GlobalObject.Verde;

					estado = "fin";

					listadAsignOperacionesNew perdidasGenerales = await _perdidasService.TienePerdidasSinJustificar(idMaquina.ToString());
					// True when any returned loss has justificar set, whichever machine it belongs
					// to.
					bool perdidasPendientesGenerales = perdidasGenerales.data.Where(f => f.justificar).Count() > 0;

					listadAsignOperacionesNew perdidasPendientesMaquina = new listadAsignOperacionesNew();
					// Only the first pending loss for this machine is kept. For example, with
					// pending losses on machines 5 and 9 and idMaquina 9, the list passed on holds
					// only machine 9's entry. It is empty if only other machines have pending
					// losses.
					var perdMaq = perdidasGenerales.data.FirstOrDefault(f => f.idMaquina == idMaquina && f.justificar);
					if (perdMaq != null)
					{
						perdidasPendientesMaquina.data.Add(perdMaq);
					}
					if (perdidasPendientesGenerales)
					{
						perdidasGenerales = perdidasPendientesMaquina;
					}

					ObservableCollection<AsignacionMultiple> InfAsignacionMultiple = await _operacionesService.Get_operaciones_activas(idMaquina);
					ObservableCollection<AsignacionMultiple> InfAsignacionIndividualHilo = await _operacionesService.Get_operaciones_pendientes(idMaquina);
					bool tieneOperaciones = ((InfAsignacionMultiple.Count > 0) || (InfAsignacionIndividualHilo.Count > 0));
					if(!((bool)(Xamarin.Forms.Application.Current.Properties["cerrarSesion_ensennarOperaciones"])))
					{
						tieneOperaciones = false;
					}
					if (perdidasPendientesGenerales || tieneOperaciones)
					{
						// Returns before UpdateFichajes, so the overlay stays visible and the
						// entry stays active; ACCIONJustificar receives fichajePos.
						ACCIONJustificar(perdidasGenerales, tieneOperaciones, fichajePos);
						iniciandoTurno = false;
						return;
					}
					else
					{
						//El turno ya está finalizado y se pasa a inactivo
						GlobalObject.ListaFichajes.data[fichajePos].activo = false;
						GlobalObject.ListaFichajes.data[fichajePos].activoTemp = false;
						estado = "ini";
					}
				}
			}
			else
			{
				// Starting a shift sets both flags true and estado to "fin".
				GlobalObject.ListaFichajes.data[fichajePos].activo = true;
				GlobalObject.ListaFichajes.data[fichajePos].activoTemp = true;
				estado = "fin";
				obj.Text = LangFile.ComenzandoTurno;
				obj.BackgroundColor = GlobalObject.Verde;

				// User types "0" and "1" are treated as encargado.
				bool esEncargado = GlobalObject.UserData.Usuarios_TiposId.Equals("0") || GlobalObject.UserData.Usuarios_TiposId.Equals("1");

				// Navigation happens only with exactly one visible entry, the redirect property
				// on, and a non-encargado user. The update below still runs afterwards.
				if (GlobalObject.ListaFichajes.visibleLength() == 1 && Convert.ToBoolean(Xamarin.Forms.Application.Current.Properties["redirigirDirectamenteHMI"]) && !esEncargado)
				{
					irAMaquinas();
				}
			}
			try
			{
				// Both a finish with nothing pending and a start reach this point, sending the
				// button that was pressed.
				await UpdateFichajes(obj);

				PopUpCarga.IsVisible = false;
				PopUpCargaStack.IsVisible = false;
			}
			catch (Exception err)
			{
				iniciandoTurno = false;

				// A failure is only written to the console; no alert is shown.
				Console.Out.WriteLine(err.Message);
				PopUpCarga.IsVisible = false;
				PopUpCargaStack.IsVisible = false;
			}
		}

		private async void alertaTurnoOccupado(int fichajePos, string aviso, string ocupadoPor, List<int> terminados, List<int> idMaquinas, List<String> notas)
		{
			var answer = await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Error", aviso, LangFile.Si, LangFile.No);
			if (answer)
			{
				var url = GlobalObject.UserData.mainPath + "FichajesApp/updateFichajesCerrar";
				// The body carries the user, operator number, the page's activos, the given
				// terminados, machines and notes, false, and the text of tpFechaInicio.
				var formData = new StringContent(JsonConvert.SerializeObject(new CrearTipoFichajesRequest(GlobalObject.UserData.Id, GlobalObject.UserData.numOperario, activos, terminados, idMaquinas, notas, false, this.tpFechaInicio.ToString())));
				formData.Headers.ContentType = new MediaTypeHeaderValue("application/json");
				HttpResponseMessage response = await GlobalObject.BypassSendAsync(new HttpRequestMessage(HttpMethod.Post, url) { Content = formData });
				// On a non-success status, the status is logged, an error alert is shown on the
				// main thread, and the method stops.
				if (!response.IsSuccessStatusCode)
				{
					this.iniciandoTurno = false;
					this.logs.log("turnos", "Error respuesta cerrar turno del otro operario, code: " + response.StatusCode.ToString());
					Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
					{
						DisplayAlert("Error", LangFile.ErrorRespuesta, LangFile.Aceptar);
					});
					return;
				}
				// The success alert appears only for TipoInicioSesion "1".
				if (Xamarin.Forms.Application.Current.Properties["TipoInicioSesion"].ToString() == "1")
				{
					Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
					{
						DisplayAlert(LangFile.Exito, LangFile.TerminadoCorrectamente, LangFile.Aceptar);
					});
				}
				if (Xamarin.Forms.Application.Current.Properties["TipoInicioSesion"].ToString() == "1")
				{
					// For session type "1" the start flow goes through
					// Handle_Iniciar_Turno_Rango_Horas. Other types re-run AceptarTerminarTurnos
					// on objGlobal with soloInicioTurno false.
					Handle_Iniciar_Turno_Rango_Horas(objGlobal, new EventArgs());
				}
				else
				{
					AceptarTerminarTurnos(this.objGlobal, false);
				}
			} else
			{
				this.iniciandoTurno = false;

				// Declining leaves the shift with the other operator and marks objGlobal red with
				// that person's name.
				objGlobal.Text = "Turno ocupado por " + ocupadoPor;
				objGlobal.BackgroundColor = Portable.Models.GlobalObject.Rojo;
				return;
			}
		}
	}
}
