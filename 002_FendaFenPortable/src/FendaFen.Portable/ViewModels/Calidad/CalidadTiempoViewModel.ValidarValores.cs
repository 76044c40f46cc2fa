/*
 * Validates a batch of quality measurements and sends them to the quality service as validated.
 * validarValores first classifies each ValorCalidad against its tolerance and stamps operator,
 * time, tooling serial and operation on it. When numPrimerasPiezasOk is set, it also reads the
 * machine history to decide whether the batch still counts as first pieces. An out-of-range batch
 * needs the out-of-range permission and a confirmation before it goes through the same
 * upload-and-send steps as an in-range one, and an observation is asked for depending on
 * idObservaciones and criticality. verUltimasValidadas and cancelarUltimasValidadas open and close
 * the last-validated list, and volverAtras notifies iOS listeners before the modal closes.
 */
using FendaFen.Portable.Models;
using FendaFen.Portable.Models.Calidad;
using FendaFen.Portable.Services;
using FendaFen.Portable.Idiomas;
using System.Collections.Generic;
using System;
using System.Collections.ObjectModel;
using System.Collections;
using Xamarin.Forms;
using System.Linq;
using System.Globalization;

namespace FendaFen.Portable.ViewModels.Calidad
{
    public partial class CalidadTiempoViewModel : BaseModel
    {
        /// <summary>
        /// Runs as async void, so its exceptions go to the synchronization context and never reach
        /// the caller. The list is untyped, and the foreach casts each item to ValorCalidad.
        /// validarTodas is tested before validarAnteriores, so when both are true only the
        /// frequency-wide validation is sent.
        /// </summary>
        private async void validarValores(IEnumerable lista, bool validarTodas = false, bool validarAnteriores = false)
        {
            bool marcarComoPrimera = false;
            // Read once, so the observation rule uses the value that was current when validation
            // started, even across the awaits below.
            int cartelObservaciones = idObservaciones;
            string observacion = null;
            bool hayValoresFuera = false;
            bool hayValoresCriticos = false;

            ObservableCollection<ValorCalidad> listaValoresAEnviar = new ObservableCollection<ValorCalidad>();
            //antes de enviar nada, marcar en cada uno si está fuera de tolerancia o no
            foreach (ValorCalidad valor in lista)
            {

                // checkeado is tri-state: true sends "1" as in range, false sends "0" and makes
                // the batch out of range, and an unanswered check sends a null measurement that
                // counts as in range.
                if (valor.tipoValorBooleano)
                {
                    if (valor.checkeado == true)
                    {
                        valor.Medicion = "1";
                        valor.valorFueraLimites = false;
                    }
                    else if (valor.checkeado == false)
                    {
                        valor.Medicion = "0";
                        valor.valorFueraLimites = true;
                        hayValoresFuera = true;
                    }
                    else
                    {
                        valor.Medicion = null;
                        valor.valorFueraLimites = false;
                    }
                }

                else if (valor.tipoValorNumerico)
                {
                    // An empty numeric measurement marks the whole batch as out of range but
                    // leaves that value's own valorFueraLimites as it was.
                    if (valor.Medicion != null && valor.Medicion != "" && valor.Medicion != string.Empty)
                    {
                        // Commas become dots and the invariant culture is used, so "2,5" and "2.5"
                        // both read as 2.5. The bounds are inclusive: with min 2 and max 3, "3" is
                        // in range and "3,01" is out. Text that is not a number throws here.
                        if (double.Parse(valor.Medicion.Replace(',', '.'), CultureInfo.InvariantCulture) >= valor.toleranciaMin && double.Parse(valor.Medicion.Replace(',', '.'), CultureInfo.InvariantCulture) <= valor.toleranciaMax)
                        {
                            valor.valorFueraLimites = false;

                        }
                        else
                        {
                            valor.valorFueraLimites = true;
                            hayValoresFuera = true;
                        }
                    }
                    else
                    {
                        hayValoresFuera = true;
                    }
                }

                // Criticality is collected whether or not the value is in range; it only matters
                // for the observation prompt when cartelObservaciones is 3.
                if (valor.critico == true)
                {
                    hayValoresCriticos = true;
                }



                // Time and operator are stamped on every value, whatever its result.
                valor.fecha = DateTime.Now;
                valor.idOperario = GlobalObject.UserData.Id;

                //cojo el id de la lista de utillaje que lo tenga de valor "selectedIndex=1", que sera el seleccionado
                if (valor.serieUtillaje != null && valor.serieUtillaje.Count > 0 && valor.selectedIndex != -1)
                {
                    // selectedIndex indexes serieUtillaje directly; with no tooling list or no
                    // selection the id is -1.
                    valor.idUtillajeNSerie = valor.serieUtillaje[valor.selectedIndex].id;
                }
                else
                {
                    valor.idUtillajeNSerie = -1;
                }
                // Every value is marked validated by the current user at this moment, out-of-range
                // ones included, and its icon image is dropped before sending.
                valor.validada = true;
                valor.fechaValidada = DateTime.Now;
                valor.idOperarioValidacion = GlobalObject.UserData.Id;
                valor.imagenIcono64 = null;
                // The operation comes from the current machine, so all values in the batch share
                // it.
                valor.idOperacion = maquinaActual.idOperacion;
                listaValoresAEnviar.Add(valor);
            }




            //si se ha configurado marcar todas las "x" primeras piezas como OK
            if (numPrimerasPiezasOk > 0)
            {

                // History is reloaded into the shared listaHistoricoValores field only when
                // first-piece marking is configured.
                listaHistoricoValores = await _calidadService.CargarHistoricoValoresCalidad(maquinaActual);

                if (listaHistoricoValores.Count > 0)
                {

                    //ordenamos por la frecuencia de las medidas
                    var groups = listaHistoricoValores.ToList().FindAll(x => x.validada == true).OrderBy(x => int.Parse(x.frecuencia)).GroupBy(x => x.frecuencia);

                    int numeroOK = 0;

                    //recorremos por frecuencias
                    foreach (IGrouping<string, ValorHistoricoCalidad> group in groups)
                    {

                        // numeroOK ends as the length of the trailing run of frequencies with no
                        // out-of-range value. For groups ok, out, ok, ok it goes 1, 0, 1, 2 and
                        // ends at 2.
                        if (!group.ToList().Any(x => x.valorFueraLimites == true))
                        {
                            numeroOK++;
                        }
                        else if (group.ToList().Any(x => x.valorFueraLimites == true))
                        {
                            //si hay fuera de limites en la frecuencia, se reinicia la cuenta
                            numeroOK = 0;
                        }

                    }

                    // With numPrimerasPiezasOk at 3 and numeroOK at 2, the batch is still among
                    // the first pieces, so every value gets esPrimera below.
                    if (numPrimerasPiezasOk > numeroOK)
                    {
                        marcarComoPrimera = true;
                    }
                }
            }








            //comprobacion de limites -> si hay alguno fuera se muestra mensaje para continuar
            if (hayValoresFuera)
            {
                
                // Without this permission an out-of-range batch is never sent; the user only sees
                // the out-of-range message.
                if (Permitir_valorCalidadFueraLimites)
                {
                    // True only when the user picks Continuar; Cancelar just re-enables the
                    // buttons.
                    if (await Application.Current.MainPage.DisplayAlert("", LangFile.valoresFueraRango + LangFile.quiereContinuar, LangFile.Continuar, LangFile.Cancelar))
                    {
                        //si hay alguno critico -> DEBE metal observaciones obligatoria
                        //si hay alguno fuera de limite normal -> DEBE meter observaciones obligatoria

                        if (cartelObservaciones == 1 || cartelObservaciones == 4 || (cartelObservaciones == 3 && hayValoresCriticos))
                        {
                            // Values 1 and 4, or 3 together with a critical value, require an
                            // observation here. A cancelled or blank answer aborts before anything
                            // is uploaded or sent.
                            observacion = await Application.Current.MainPage.DisplayPromptAsync(LangFile.Observacion, "", LangFile.Aceptar, LangFile.Cancelar);
                            if (string.IsNullOrWhiteSpace(observacion))
                            {
                                IsBusy = false;
                                BotonesEnable = true;
                                return;
                            }
                        }

                        // Photos are uploaded one by one, and each returned reference replaces
                        // foto. The first failed upload stops everything: earlier values keep
                        // their new foto, but nothing is sent.
                        foreach (ValorCalidad valor in listaValoresAEnviar)
                        {
                            //si contiene una imagen, se sube la imagen y la devolucion se guarda en la variable foto
                            if (valor.myMediaFile != null)
                            {
                                string retorno = await _calidadService.uploadImage(valor.myMediaFile);
                                if (!string.IsNullOrEmpty(retorno))
                                {
                                    valor.foto = retorno;
                                }
                                else
                                {
                                    await Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.ErrorValoresCalidad, LangFile.Aceptar);
                                    IsBusy = false;
                                    BotonesEnable = true;
                                    return;
                                }
                            }

                            // The media file is cleared on every value, and the same observation,
                            // possibly null, is attached to all of them.
                            valor.myMediaFile = null;
                            valor.observacionResponsable = observacion;
                            // esPrimera is only ever set here and never cleared, so a value
                            // already flagged stays flagged.
                            if (marcarComoPrimera)
                            {
                                valor.esPrimera = true;
                            }
                        }

                        //finalmente enviar validacion
                        int retorno1 = -1;
                        if (validarTodas)
                        {
                            //se valida la propia medida y las de su misma frecuencia
                            retorno1 = await _calidadService.ValidarTodas_ValoresCalidad(listaValoresAEnviar, maquinaActual.id, false);
                        }
                        else if (validarAnteriores)
                        {
                            //se valida la propia medida y todas las anteriores de la misma maquina
                            retorno1 = await _calidadService.ValidarAnterior_ValoresCalidad(listaValoresAEnviar, maquinaActual.id, false);
                        }
                        else
                        {
                            //se valida solo la propia medida seleccionada
                            retorno1 = await _calidadService.validar_valores(listaValoresAEnviar, false);
                        }

                        // A positive result counts as saved; zero or less shows the error and
                        // re-enables the buttons.
                        if (retorno1 > 0)
                        {
                            // The accept text is empty and Aceptar is the cancel button, so
                            // pressing it returns false and triggers the reload of initial data.
                            var accepted = await Application.Current.MainPage.DisplayAlert("",LangFile.ValoresCalidadGuardados,"", LangFile.Aceptar);
                            if (!accepted)
                            {
                                IsBusy = false;
                                BotonesEnable = true;
                                await cargarDatosIniciales();
                            }                           
                        }
                        else
                        {
                            IsBusy = false;
                            BotonesEnable = true;
                            await Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.ErrorValoresCalidad, LangFile.Aceptar);
                        }



                        
                    }
                    else
                    {
                        IsBusy = false;
                        BotonesEnable = true;
                    }

                }
                else
                {
                    IsBusy = false;
                    BotonesEnable = true;
                    await Application.Current.MainPage.DisplayAlert("", LangFile.valoresFueraRango, "", LangFile.Cancelar);
                }
            }
            else
            {
                //si hay alguno que sea critico -> DEBE metal observaciones obligatoria
                if (cartelObservaciones == 1 || (cartelObservaciones == 3 && hayValoresCriticos))
                {
                    // For an in-range batch, only value 1, or 3 together with a critical value,
                    // asks for an observation. Unlike the out-of-range path, a blank or cancelled
                    // answer does not stop the send.
                    observacion = await Application.Current.MainPage.DisplayPromptAsync(LangFile.Observacion, "", LangFile.Aceptar, LangFile.Cancelar);
                }


                // Same upload step as the out-of-range path: the first failed upload shows the
                // error and aborts.
                foreach (ValorCalidad valor in listaValoresAEnviar)
                {
                    //si contiene una imagen, se sube la imagen y la devolucion se guarda en la variable foto
                    if (valor.myMediaFile != null)
                    {
                        string retornoFoto = await _calidadService.uploadImage(valor.myMediaFile);
                        if (!string.IsNullOrEmpty(retornoFoto))
                        {
                            valor.foto = retornoFoto;
                        }
                        else
                        {
                            await Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.ErrorValoresCalidad, LangFile.Aceptar);
                            IsBusy = false;
                            BotonesEnable = true;
                            return;
                        }
                    }

                    valor.myMediaFile = null;
                    valor.observacionResponsable = observacion;
                    if (marcarComoPrimera)
                    {
                        valor.esPrimera = true;
                    }
                }

                //finalmente enviar validacion
                int retorno = -1;
                // Same choice of endpoint as above, with validarTodas taking precedence over
                // validarAnteriores.
                if (validarTodas)
                {
                    //se valida la propia medida y las de su misma frecuencia
                    retorno = await _calidadService.ValidarTodas_ValoresCalidad(listaValoresAEnviar, maquinaActual.id, false);
                }
                else if (validarAnteriores)
                {
                    //se valida la propia medida y todas las anteriores de la misma maquina
                    retorno = await _calidadService.ValidarAnterior_ValoresCalidad(listaValoresAEnviar, maquinaActual.id, false);
                }
                else
                {
                    //se valida solo la propia medida seleccionada
                    retorno = await _calidadService.validar_valores(listaValoresAEnviar, false);
                }

                if (retorno > 0)
                {
                    var accepted = await Application.Current.MainPage.DisplayAlert("", LangFile.ValoresCalidadGuardados, "", LangFile.Aceptar);
                    if (!accepted)
                    {
                        IsBusy = false;
                        BotonesEnable = true;
                        await cargarDatosIniciales();
                    }                    
                }
                else
                {
                    IsBusy = false;
                    BotonesEnable = true;
                    await Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.ErrorValoresCalidad, LangFile.Aceptar);
                }
            }

            //finalmente, si no estan visibles los botones (se accede desde el listado de tablet) se cierra
            if (!Botones_Visibles)
            {
                // This point is reached after a save, a send error, or a declined or disallowed
                // out-of-range batch. It is not reached after the early returns for a blank
                // observation or a failed upload. The modal pop below is not awaited.
                volverAtras();
                Xamarin.Forms.Application.Current.MainPage.Navigation.PopModalAsync();
            }

        }





        async void verUltimasValidadas()
        {
            // The panel opens before the list arrives and is then filled with the last validated
            // values for the current operation.
            OpenUltimasValidadas = true;
            ListaUltimasValidadas = await _calidadService.getUltimasValidadas(maquinaActual.idOperacion);
        }



        async void cancelarUltimasValidadas()
        {
            // Only closes the panel; the loaded list stays as it was.
            OpenUltimasValidadas = false;
        }


        private void volverAtras()
        {
            // A volviendoAtras message, with this view model as sender, is published only on iOS;
            // other platforms do nothing.
            if (Xamarin.Forms.Device.RuntimePlatform == "iOS")
            {
                MessagingCenter.Send<CalidadTiempoViewModel>(this, "volviendoAtras");
            }
        }




    }
}
