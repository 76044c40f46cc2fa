using FendaFen.Portable.Helper.ComandosPropios;
using FendaFen.Portable.Idiomas;
using FendaFen.Portable.Models;
using FendaFen.Portable.Models.AsignarOFModel;
using FendaFen.Portable.Models.PerdidasModel;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Telerik.XamarinForms.Common;
using Telerik.XamarinForms.DataGrid;
using Telerik.XamarinForms.DataGrid.Commands;
using Telerik.XamarinForms.Primitives;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FendaFen.Portable
{
    public partial class AsignarPerdidas : ContentPage
    {
        Task EscribirExplicacion(List<ItemAsignOperacionesNew> items, ItemObservacionesTipo observacion) 
        {
            return System.Threading.Tasks.Task.Factory.StartNew(new Action(async () =>
            {

                if (multijustificacion)
                {

                    if (observacion.solicitarOF && !tieneOperacion)
                    {
                        bool ofMatricular = true;

                        if (!Convert.ToBoolean(Application.Current.Properties["asignar_operacion_asignar_perdida_app"]))
                        {
                             ofMatricular = await Application.Current.MainPage.DisplayAlert(LangFile.Aviso, LangFile.PerdidaSinOperacion,
                                LangFile.Si, LangFile.No);
                        }

                        if (ofMatricular){

							AsignarOF asignarOF = new AsignarOF(new DatosMaquinaAsignarOF
							{
								nombre = maquinaActual.nombre,
								id = idMaquina,
								idProceso = maquinaActual.idProceso,
								idProcesosTipo = maquinaActual.idProcesos_Tipo,
								puestoOffline = maquinaActual.puestoOffline,
								multipuesto = maquinaActual.multipuesto,
								nSerie = maquinaActual.numeroSerieHP
							}, null);

							NavigationPage.SetHasNavigationBar(asignarOF, false);

                            Application.Current.MainPage.Navigation.PushModalAsync(asignarOF, false);                            
                            MessagingCenter.Send(this, "observacionSeleccionada", observacion);

                            return;
                        }

                    }

                    if (observacion.solicitarOperacion)
                    {
                        Console.Write("SOLICITAR OPERACION");
                        cargarPopUpOperacionesCausantes();

                    }
                    else
                    {			
						MessagingCenter.Send(this, "observacionSeleccionada", observacion);
						PopUpCarga.IsOpen = false;
						Application.Current.MainPage.Navigation.PopModalAsync(false);
                    }
                    
                }
                else
                {

                    if (observacion.solicitarOF && !tieneOperacion)
                    {
                        
                        bool ofMatricular = true;

                        if (!Convert.ToBoolean(Application.Current.Properties["asignar_operacion_asignar_perdida_app"]))
                        {
                            ofMatricular = await Application.Current.MainPage.DisplayAlert(LangFile.Aviso, LangFile.PerdidaSinOperacion,
                                LangFile.Si, LangFile.No);

                            
                        }

                        if (ofMatricular)
                        {

							AsignarOF asignarOF = new AsignarOF(new DatosMaquinaAsignarOF
							{
								nombre = maquinaActual.nombre,
								id = idMaquina,
								idProceso = maquinaActual.idProceso,
								idProcesosTipo = maquinaActual.idProcesos_Tipo,
								puestoOffline = maquinaActual.puestoOffline,
								multipuesto = maquinaActual.multipuesto,
								nSerie = maquinaActual.numeroSerieHP
							}, null, "", false, null, false, true);

							NavigationPage.SetHasNavigationBar(asignarOF, false);

                            
                            Application.Current.MainPage.Navigation.PushModalAsync(asignarOF, false);
                            observacionAGuardar = observacion;
                            MessagingCenter.Send(this, "observacionSeleccionada", observacion);

                            return;
                        }

                    }

                    if (observacion.solicitarOperacion)
                    {
                        Console.Write("SOLICITAR OPERACION");
                        cargarPopUpOperacionesCausantes();

                        return;
                    }
					else if (piezaAchatarrada)
					{
						MessagingCenter.Send(this, "perdidaPiezaAchatarrada",observacion);
						PopUpCarga.IsOpen = false;
						Application.Current.MainPage.Navigation.PopModalAsync(false);

						return;
					}

                    int idProcesoTipo = 0;
                    if (items.Count > 0) idProcesoTipo = items[0].idProcesos_Tipo;

                    if(Convert.ToBoolean(Application.Current.Properties["confirmacionAlJustificarPerdida"])){
                        if(!await this.DisplayAlert("", LangFile.SeguroQueDeseaJustificarConPerdida + " " + observacion.titulo + ": " + observacion.descripcion + "?", LangFile.Aceptar, LangFile.Cancelar))
                        {
                            PopUpCarga.IsOpen = false;    
                            return;
                        }
                    }

					var urlJustificar = GlobalObject.UserData.mainPath + "Perdidas/guardarObservaciones";

					var contentString = new StringContent(JsonConvert.SerializeObject(new ObservacionRequestClass(
						 this.idMaquina.ToString(),
						 itemsID,
						 observacion.idTipoPerdida,
						 result,
						 observacion.id,
						 maquinaActual.idHistoricoOperaciones,
						 this.idOperacionCausante,
						 false,
						 null,
                         idProcesoTipo
					 )));

					contentString.Headers.ContentType = new MediaTypeHeaderValue("application/json");

					try
					{
                        var response = await GlobalObject.BypassPostAsync(urlJustificar, contentString);
						if (response.IsSuccessStatusCode)
						{
							GlobalObject.Perdidas.UpdateItemSourceObservacion(observacion.titulo);
                            GlobalObject.Perdidas.Deseleccionar_Grid_Todos();

                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                await Navigation.PopModalAsync().ConfigureAwait(true);
                            });

							PopUpCarga.IsOpen = false;
						   
						}else if (response.ReasonPhrase.Equals("Unauthorized"))
						{
                            //refrescamos token
                            var refrescado = GlobalObject.GestionUsuarios.RefreshAccess();

                            if (refrescado)
                            {
                                EscribirExplicacion(items, observacion);
                            }
						}
					}
					catch (HttpRequestException)
					{
						await Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.SinConexion, "", LangFile.Aceptar);
					}
					catch (TaskCanceledException)
					{
						await Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.TiempoEsperaAgotado, "", LangFile.Aceptar);
					}
					catch (Exception)
					{
						await Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.AlgunError, "", LangFile.Aceptar);
					}
				}
            }));
        }
    }

    public class PerdidaDataGrid : DataGridCommand
    {
        public PerdidaDataGrid()
        {
            this.Id = DataGridCommandId.TapRowSelectionGesture;
        }

        public override bool CanExecute(object parameter)
        {
            return true;
        }

        public override void Execute(object parameter)
        {
            Task.Factory.StartNew(() =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    var cellInfo = parameter as DataGridCellInfo;
                    GlobalObject.AsignarPerdidas.seleccionarObservacion((ItemObservacionesTipo)cellInfo.Item);
                    base.Owner.CommandService.ExecuteDefaultCommand(DataGridCommandId.TapRowSelectionGesture, parameter);
                });
            });
        }

    }
}
