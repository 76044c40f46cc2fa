/*
 * Sends the values on screen to the quality service, either saved but unvalidated or validated by
 * the current user. guardarValoresUltimasValidadas works on ListaVistaUltimasValidadas. validarTab
 * and validarTodas ask for confirmation, through Btn_Validar_Clicked or their own prompt, then
 * hand a tab list to validarValores. Both send paths first turn yes/no answers and numeric
 * measurements into Medicion and valorFueraLimites, stamp the date, frequency and tool serial,
 * upload any pending photo, and stop at the first failed upload. IsBusy and BotonesEnable are set
 * by the entry methods and reset on the return paths, except that a successful validation resets
 * them only when the success alert returns false.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using FendaFen.Portable.Idiomas;
using FendaFen.Portable.Models;
using FendaFen.Portable.Models.Calidad;
using FendaFen.Portable.Services;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace FendaFen.Portable.ViewModels.Calidad
{
    public partial class CalidadViewModel : BaseModel
    {
        /// <summary>
        /// Guarda los valores de calidad de las ultimas validadas
        /// </summary>
        private async void guardarValoresUltimasValidadas()
        {
            IsBusy = true;
            BotonesEnable = false;

            // Holds the same ValorCalidad objects as the view, so each field set below also shows
            // on screen.
            ObservableCollection<ValorCalidad> listaValoresAEnviar = new ObservableCollection<ValorCalidad>();

            foreach (ValorCalidad valor in ListaVistaUltimasValidadas)
            {
                // Yes/no answers: true is stored as "1" within limits, false as "0" out of limits,
                // and no answer as a null measurement within limits.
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
                    }
                    else
                    {
                        valor.Medicion = null;
                        valor.valorFueraLimites = false;
                    }
                }
                else if (valor.tipoValorNumerico)
                {
                    if (!string.IsNullOrEmpty(valor.Medicion))
                    {
                        // A value is out of limits unless toleranciaMin <= measurement <=
                        // toleranciaMax, both ends inclusive. For example, min 9.8, max 10.2 and
                        // "10,3" parse to 10.3, which is out. The negated form also flags NaN. An
                        // empty measurement keeps whatever flag it had.
                        if (!(double.Parse(valor.Medicion.Replace(',', '.'), CultureInfo.InvariantCulture) >= (double)valor.toleranciaMin) ||
                            !(double.Parse(valor.Medicion.Replace(',', '.'), CultureInfo.InvariantCulture) <= (double)valor.toleranciaMax))
                        {
                            valor.valorFueraLimites = true;
                        }
                        else
                        {
                            valor.valorFueraLimites = false;
                        }
                    }
                }
                valor.fecha = DateTime.Now;
                // Saving stamps the screen's selected frequency, while validation takes it from
                // the tab title.
                valor.frecuencia = frecuenciaSeleccionada.ToString();
                // The picker index is turned into the serial's id. A missing list, an empty list
                // or index -1 stores -1.
                if (valor.serieUtillaje != null && valor.serieUtillaje.Count > 0 && valor.selectedIndex != -1)
                {
                    valor.idUtillajeNSerie = valor.serieUtillaje[valor.selectedIndex].id;
                }
                else
                {
                    valor.idUtillajeNSerie = -1;
                }

                // Saving clears all validation data, so these values are sent as unvalidated.
                valor.validada = false;
                valor.fechaValidada = null;
                valor.idOperarioValidacion = -1;
                valor.imagenIcono64 = null;

                listaValoresAEnviar.Add(valor);
            }

            foreach (ValorCalidad valor in listaValoresAEnviar)
            {
                // Photos are uploaded one at a time and the returned name is stored in foto. An
                // empty name stops the whole save before the values are sent, though photos
                // already uploaded keep their names.
                if (valor.myMediaFile != null)
                {
                    string nombreFoto = await _calidadService.uploadImage(valor.myMediaFile);
                    if (!string.IsNullOrEmpty(nombreFoto))
                    {
                        valor.foto = nombreFoto;
                    }
                    else
                    {
                        await Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.ErrorValoresCalidad, LangFile.Aceptar);
                        IsBusy = false;
                        BotonesEnable = true;
                        return;
                    }
                }

                // Cleared once handled, so a later send will not upload the same file again.
                valor.myMediaFile = null;
            }

            // A positive result from SetValoresCalidad, called with false as its second argument,
            // counts as success; zero or less shows the error alert.
            if (await _calidadService.SetValoresCalidad(listaValoresAEnviar, false) > 0)
            {
                IsBusy = false;
                BotonesEnable = true;
                await Application.Current.MainPage.DisplayAlert("", LangFile.ValoresCalidadGuardados, "", LangFile.Aceptar);
            }
            else
            {
                IsBusy = false;
                BotonesEnable = true;
                await Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.ErrorValoresCalidad, LangFile.Aceptar);
            }
        }


        /// <summary>
        /// Control de la seleccion de los distintos Tabs
        /// </summary>
        /// <param name="x"></param>
        private void validarTab(string x)
        {
            // Only tab1 to tab3 are routed; any other string does nothing.
            switch (x)
            {
                case "tab1":
                    Btn_Validar_Clicked(ListaTab1, PrimerTabTitulo, PrimerTabVisible);
                    break;
                case "tab2":
                    Btn_Validar_Clicked(ListaTab2, SegundoTabTitulo, SegundoTabVisible);
                    break;
                case "tab3":
                    Btn_Validar_Clicked(ListaTab3, TercerTabTitulo, TercerTabVisible);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Valida todos lo valores de calidad
        /// </summary>
        /// <param name="x"></param>
        private async void validarTodas(string x)
        {
            IsBusy = true;
            BotonesEnable = false;
            // On Continuar, ListaTab1 is validated with validarTodas set to true, so it goes
            // through ValidarTodas_ValoresCalidad with the machine id. validarValores is not
            // awaited, so the busy flags stay set until it resets them.
            if (await Application.Current.MainPage.DisplayAlert("", LangFile.deseaValidarValoresCalidad, LangFile.Continuar, LangFile.Cancelar))
            {
                validarValores(ListaTab1, PrimerTabTitulo, PrimerTabVisible, true);
            }
            else
            {
                IsBusy = false;
                BotonesEnable = true;
            }
        }

        /// <summary>
        /// Valida los valores de calidad de una lista
        /// </summary>
        /// <param name="lista"></param>
        /// <param name="tabtitulo"></param>
        /// <param name="tabVisible"></param>
        private async void Btn_Validar_Clicked(IEnumerable lista, string tabtitulo, bool tabVisible)
        {
            IsBusy = true;
            BotonesEnable = false;

            // The tab title is appended to the question. Cancelling only clears the busy flags.
            if (await Application.Current.MainPage.DisplayAlert("", LangFile.deseaValidarValoresCalidad + " " + tabtitulo + "?", LangFile.Continuar, LangFile.Cancelar))
            {
                validarValores(lista, tabtitulo, tabVisible);
            }
            else
            {
                IsBusy = false;
                BotonesEnable = true;
            }
        }

        /// <summary>
        /// Valida los valores de calidad pasados por parámetro
        /// </summary>
        /// <param name="lista"></param>
        /// <param name="tabtitulo"></param>
        /// <param name="tabVisible"></param>
        /// <param name="validarTodas"></param>
        private async void validarValores(IEnumerable lista, string tabtitulo, bool tabVisible, bool validarTodas = false)
        {
            // The sent values are flagged as first pieces when the recent run of clean validated
            // history is shorter than numPrimerasPiezasOk.
            bool marcarComoPrimera = false;

            // Observation setting, copied from idObservaciones: 1 always asks, 3 asks only when a
            // critical value is present, and 4 asks only when values are out of limits.
            int cartelObservaciones = idObservaciones;
            string observacion = null;

            bool hayValoresFuera = false;
            bool hayValoresCriticos = false;

            ObservableCollection<ValorCalidad> listaValoresAEnviar = new ObservableCollection<ValorCalidad>();

            // A hidden tab adds nothing to the list, but the history check and the service call
            // below still run with the empty list.
            if (tabVisible)
            {
                foreach (ValorCalidad valor in lista)
                {
                    // Booleanos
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
                    // Numericos
                    else if (valor.tipoValorNumerico)
                    {
                        if (!string.IsNullOrEmpty(valor.Medicion))
                        {
                            if (!(double.Parse(valor.Medicion.Replace(',', '.'), CultureInfo.InvariantCulture) >= (double)valor.toleranciaMin) ||
                            !(double.Parse(valor.Medicion.Replace(',', '.'), CultureInfo.InvariantCulture) <= (double)valor.toleranciaMax))
                            {
                                valor.valorFueraLimites = true;
                                hayValoresFuera = true;
                            }
                            else
                            {
                                valor.valorFueraLimites = false;
                            }
                        }
                        else
                        {
                            // An empty numeric measurement also counts as out of range here,
                            // although its own flag is left unchanged.
                            hayValoresFuera = true;
                        }
                    }

                    // Any critical value in the list, measured or not, turns on the observation
                    // prompt for setting 3.
                    if (valor.critico)
                    {
                        hayValoresCriticos = true;
                    }


                    valor.fecha = DateTime.Now;
                    // The frequency is parsed from the tab title: take the text before the first
                    // '/', split it on spaces, and use the second word. For example, "Pieza 3/10"
                    // gives "3". A title without a space throws.
                    valor.frecuencia = tabtitulo.Split('/')[0].Split(' ')[1];


                    valor.idOperario = GlobalObject.UserData.Id;
                    if (valor.serieUtillaje != null && valor.serieUtillaje.Count > 0 && valor.selectedIndex != -1)
                    {
                        valor.idUtillajeNSerie = valor.serieUtillaje[valor.selectedIndex].id;
                    }
                    else
                    {
                        valor.idUtillajeNSerie = -1;
                    }
                    // Marked as validated now by the current user, tagged with the operation of
                    // the current machine.
                    valor.validada = true;
                    valor.fechaValidada = DateTime.Now;
                    valor.idOperarioValidacion = GlobalObject.UserData.Id;
                    valor.imagenIcono64 = null;
                    valor.idOperacion = maquinaActual.idOperacion;

                    listaValoresAEnviar.Add(valor);
                }
            }

            if (numPrimerasPiezasOk > 0)
            {
                // The history is reloaded before anything from this call is sent, so the count
                // below covers earlier validations only. This also replaces the shared
                // listaHistoricoValores with the unfiltered history.
                listaHistoricoValores = await _calidadService.CargarHistoricoValoresCalidad(maquinaActual);
                if (listaHistoricoValores.Count > 0)
                {
                    // Keeps validated rows only, ordered numerically by frecuencia and grouped per
                    // frecuencia in that order.
                    IEnumerable<IGrouping<string, ValorHistoricoCalidad>> result =
                        listaHistoricoValores
                        .OrderBy(x => int.Parse(x.frecuencia))
                        .ToList()
                        .FindAll(x => x.validada)
                        .GroupBy(x => x.frecuencia);

                    // Counts the run of clean groups at the end: each clean group adds one, and
                    // any group with an out-of-limits row resets the count to 0. For example,
                    // groups 1 clean, 2 out, 3 clean, 4 clean give 2. With numPrimerasPiezasOk at
                    // 3, 3 > 2, so the values are marked as first pieces.
                    int historicoLimpio = 0;
                    foreach (IGrouping<string, ValorHistoricoCalidad> historico in result)
                    {
                        if (!historico.ToList().Any(x => x.valorFueraLimites))
                        {
                            historicoLimpio++;
                        }
                        else if (historico.ToList().Any(x => x.valorFueraLimites))
                        {
                            historicoLimpio = 0;
                        }
                    }
                    if (numPrimerasPiezasOk > historicoLimpio)
                    {
                        marcarComoPrimera = true;
                    }
                }
            }

            if (hayValoresFuera)
            {
                // When out-of-limits values are not allowed, only an alert is shown and nothing is
                // sent.
                if (Permitir_valorCalidadFueraLimites)
                {
                    if (await Application.Current.MainPage.DisplayAlert("", LangFile.valoresFueraRango + LangFile.quiereContinuar, LangFile.Continuar, LangFile.Cancelar))
                    {
                        // Here the observation is mandatory: a blank answer or a cancelled prompt
                        // stops before any upload or send.
                        if (cartelObservaciones == 1 || cartelObservaciones == 4 || ((cartelObservaciones == 3) && hayValoresCriticos))
                        {
                            observacion = await Application.Current.MainPage.DisplayPromptAsync(LangFile.Observacion, "", LangFile.Aceptar, LangFile.Cancelar);
                            if (string.IsNullOrWhiteSpace(observacion))
                            {
                                IsBusy = false;
                                BotonesEnable = true;
                                return;
                            }
                        }

                        // Same upload rule as when saving. Each value also receives the
                        // observation and, when required, esPrimera.
                        foreach (ValorCalidad valor in listaValoresAEnviar)
                        {
                            if (valor.myMediaFile != null)
                            {
                                string nombreFoto = await _calidadService.uploadImage(valor.myMediaFile);
                                if (!string.IsNullOrEmpty(nombreFoto))
                                {
                                    valor.foto = nombreFoto;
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

                        int result = -1;
                        // validarTodas picks the service call: per-list validation, or
                        // validate-all with the machine id.
                        if (!validarTodas)
                        {
                            result = await _calidadService.validar_valores(listaValoresAEnviar, false);
                        }
                        else
                        {
                            result = await _calidadService.ValidarTodas_ValoresCalidad(listaValoresAEnviar, maquinaActual.id, false);
                        }

                        if (result > 0)
                        {
                            // The success alert has an empty accept text. The busy flags are reset
                            // and the screen reloaded through cargarDatosIniciales only when the
                            // alert returns false.
                            bool responseSuccessAlert = await Application.Current.MainPage.DisplayAlert("", LangFile.ValoresCalidadGuardados, "", LangFile.Aceptar);

                            if (!responseSuccessAlert)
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
                // With no out-of-limits values the observation is optional. Setting 4 does not
                // prompt here, and an empty or cancelled prompt still sends, with a null or blank
                // observation.
                if (cartelObservaciones == 1 || ((cartelObservaciones == 3) && hayValoresCriticos))
                {
                    observacion = await Application.Current.MainPage.DisplayPromptAsync(LangFile.Observacion, "", LangFile.Aceptar, LangFile.Cancelar);
                }

                foreach (ValorCalidad valor in listaValoresAEnviar)
                {
                    if (valor.myMediaFile != null)
                    {
                        string nombreFoto = await _calidadService.uploadImage(valor.myMediaFile);
                        if (!string.IsNullOrEmpty(nombreFoto))
                        {
                            valor.foto = nombreFoto;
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

                // Same send and result handling as in the out-of-limits branch.
                int result = -1;
                if (!validarTodas)
                {
                    result = await _calidadService.validar_valores(listaValoresAEnviar, false);
                }
                else
                {
                    result = await _calidadService.ValidarTodas_ValoresCalidad(listaValoresAEnviar, maquinaActual.id, false);
                }

                if (result > 0)
                {
                    bool responseSuccessAlert = await Application.Current.MainPage.DisplayAlert("", LangFile.ValoresCalidadGuardados, "", LangFile.Aceptar);
                    if (!responseSuccessAlert)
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
        }



        /// <summary>
        /// Funcion que oculta la vista de ultimas validadas
        /// </summary>
        private void cancelarUltimasValidadas()
        {
            // Only hides the view; ListaUltimasValidadas keeps its contents.
            OpenUltimasValidadas = false;
        }


        /// <summary>
        /// Obtiene los valores de Calidad de los operarios validados y los visualiza.
        /// </summary>
        private async void verUltimasValidadas()
        {
            // The view opens before the fetch finishes. The list is then replaced with the
            // service's records for the current operation.
            OpenUltimasValidadas = true;
            ListaUltimasValidadas = await _calidadService.getUltimasValidadas(maquinaActual.idOperacion);
        }

        private void volverAtras()
        {
            // Only iOS sends the "volviendoAtras" message, with this view model as sender; other
            // platforms do nothing here.
            if (Device.RuntimePlatform == Device.iOS)
            {
                MessagingCenter.Send(this, "volviendoAtras");
            }
        }
    }
}
