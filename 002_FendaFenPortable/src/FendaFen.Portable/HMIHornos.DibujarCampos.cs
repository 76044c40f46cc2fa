/*
 * Refreshes the oven HMI page from the latest polled result. The first execution in hornosResult
 * is copied into maquinaActual, and its process type chooses the state image, name, colour and
 * which donut frame is shown. Writing the server time back one second later lets repeated calls
 * keep the elapsed time counting. DibujarCampos then works out elapsed time and progress, fills
 * every label, passes the chart work to refrescarGraficoEstado, and keeps the campos list in step
 * with the measurement ranges enabled on that execution. Back closes the modal page.
 */
using FendaFen.Portable.Auxiliares;
using FendaFen.Portable.Idiomas;
using FendaFen.Portable.Models;
using FendaFen.Portable.Models.MaquinaModel;
using Newtonsoft.Json;
using Plugin.Connectivity;
using System;
using System.Collections.Generic;
using System.Linq;
using Telerik.XamarinForms.Chart;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FendaFen.Portable
{
    public partial class HMIHornos : ContentPage
    {
        /// <summary>
        /// Reads hornosResult, maquinaActual and campos and sets named controls directly, so it has
        /// to run on the UI thread like any Xamarin.Forms control update.
        /// </summary>
        public void DibujarCampos()
        {
            // The copy block runs only when there is at least one execution. With none, the
            // calculations below still run on what maquinaActual already holds, so inicioPrograma,
            // horaServidor and tiempoEstimado must already be parseable.
            if (hornosResult != null && hornosResult.ejecuciones.Count > 0)
            {
                maquinaActual.horaServidor = hornosResult.ejecuciones[0].horaServidor;
                maquinaActual.inicioPrograma = hornosResult.ejecuciones[0].inicioPrograma;
                // Seconds become an hh:mm:ss string, e.g. 5400 gives "01:30:00". The hh pattern
                // keeps only the hours within a day, so 90000 s (25 h) gives "01:00:00". This
                // string is parsed back into seconds further down.
                maquinaActual.tiempoEstimado = TimeSpan.FromSeconds(hornosResult.ejecuciones[0].tiempoEstimadoEjecucion).ToString(@"hh\:mm\:ss");
                maquinaActual.tiempoPredictivo = TimeSpan.FromSeconds(hornosResult.ejecuciones[0].tiempoPredictivoEjecucion).ToString(@"hh\:mm\:ss");
                maquinaActual.idProcesos_Tipo = hornosResult.ejecuciones[0].idProcesos_tipo;
                maquinaActual._OF = hornosResult.ejecuciones[0].of;
                maquinaActual.Cliente = hornosResult.ejecuciones[0].cliente;
                maquinaActual.Pieza = hornosResult.ejecuciones[0].pieza;
                maquinaActual.Parte = hornosResult.ejecuciones[0].material;
                maquinaActual.Operacion = hornosResult.ejecuciones[0].nombrePrograma;
                maquinaActual.numSerie = hornosResult.ejecuciones[0].nCavidades;
                maquinaActual.Operario = hornosResult.ejecuciones[0].operario;

                // All six chart flags are cleared first so the switch leaves at most one of them
                // set. For an idProcesos_Tipo outside 1–9 every flag stays false, and the image,
                // name and colour keep their previous values.
                maquinaActual.ejecucionChartVisible = maquinaActual.paradaChartVisible = maquinaActual.preparacionChartVisible = maquinaActual.mantenimientoChartVisible = maquinaActual.alarmaChartVisible = maquinaActual.apagadoChartVisible = false;
                // Each case sets the image file, the localized name, the colour and one frame
                // flag. Cases 6 and 7 both map to alarm; 5 and 9 both use the off image with the
                // Otro name (colours differ); 8 uses the Apagada name.
                switch (maquinaActual.idProcesos_Tipo)
                {
                    case 1: // TIPO EJECUCION
                        maquinaActual.imagenestado = "estadoejecucion.png";
                        maquinaActual.estadoNombre = LangFile.Ejecucion;
                        maquinaActual.colorEstado = GlobalObject.Verde;
                        maquinaActual.ejecucionChartVisible = true;
                        break;
                    case 2: // TIPO PARADA
                        maquinaActual.imagenestado = "estadoparada.png";
                        maquinaActual.estadoNombre = LangFile.Parada;
                        maquinaActual.colorEstado = GlobalObject.Amarillo;
                        maquinaActual.paradaChartVisible = true;
                        break;
                    case 3: // TIPO PREPARACION
                        maquinaActual.imagenestado = "estadopreparacion.png";
                        maquinaActual.estadoNombre = LangFile.Preparacion;
                        maquinaActual.colorEstado = GlobalObject.Verde;
                        maquinaActual.preparacionChartVisible = true;
                        break;
                    case 4: // TIPO MANTENIMIENTO
                        maquinaActual.imagenestado = "estadomantenimiento.png";
                        maquinaActual.estadoNombre = LangFile.Mantenimiento;
                        maquinaActual.colorEstado = GlobalObject.Azul;
                        maquinaActual.mantenimientoChartVisible = true;
                        break;
                    case 5:
                        maquinaActual.imagenestado = "estadoapagada.png";
                        maquinaActual.estadoNombre = LangFile.Otro;
                        maquinaActual.colorEstado = GlobalObject.Background;
                        maquinaActual.apagadoChartVisible = true;
                        break;
                    case 6:
                        maquinaActual.imagenestado = "estadoalarma.png";
                        maquinaActual.estadoNombre = LangFile.Alarma;
                        maquinaActual.colorEstado = GlobalObject.Rojo;
                        maquinaActual.alarmaChartVisible = true;
                        break;
                    case 7:
                        maquinaActual.imagenestado = "estadoalarma.png";
                        maquinaActual.estadoNombre = LangFile.Alarma;
                        maquinaActual.colorEstado = GlobalObject.Rojo;
                        maquinaActual.alarmaChartVisible = true;
                        break;
                    case 8:
                        maquinaActual.imagenestado = "estadoapagada.png";
                        maquinaActual.estadoNombre = LangFile.Apagada;
                        maquinaActual.colorEstado = GlobalObject.Gris;
                        maquinaActual.apagadoChartVisible = true;
                        break;
                    case 9:
                        maquinaActual.imagenestado = "estadoapagada.png";
                        maquinaActual.estadoNombre = LangFile.Otro;
                        maquinaActual.colorEstado = GlobalObject.Gris;
                        maquinaActual.apagadoChartVisible = true;
                        break;
                }

                // The copied server time is advanced by one second and written back into the
                // execution in sortable "s" form (yyyy-MM-ddTHH:mm:ss). A call made before new
                // data arrives therefore copies a time one second later, and the elapsed time
                // keeps moving.
                DateTime dt = Conversiones.stringToDate(maquinaActual.horaServidor);
                dt = dt.AddSeconds(1);
                hornosResult.ejecuciones[0].horaServidor = dt.ToString("s");
            }

            DateTime strToDt = Conversiones.stringToDate(maquinaActual.inicioPrograma);
            // Elapsed time is server time minus program start plus one second: start 08:00:00 and
            // server 09:30:15 give 01:30:16. maquinaActual.horaServidor still holds the value
            // copied before the write-back above.
            TimeSpan timeEjecucion = (Conversiones.stringToDate(maquinaActual.horaServidor) - strToDt).Add(new TimeSpan(0, 0, 1));
            string tiempoEjecucion = timeEjecucion.ToString(@"hh\:mm\:ss");

            // Whole days get a prefix with the singular or plural localized word, lowercased. One
            // day 02:03:04 gives "1 <Dia> 02:03:04", three days use Dias, and under a day only
            // hh:mm:ss shows.
            if (timeEjecucion.Days == 1)
            {
                maquinaActual.tiempoEjecucion = timeEjecucion.Days.ToString() + " " + LangFile.Dia.ToLower() + " " + timeEjecucion.ToString(@"hh\:mm\:ss");
            }
            else if (timeEjecucion.Days > 0)
            {
                maquinaActual.tiempoEjecucion = timeEjecucion.Days.ToString() + " " + LangFile.Dias.ToLower() + " " + timeEjecucion.ToString(@"hh\:mm\:ss");
            }
            else
            {
                maquinaActual.tiempoEjecucion = timeEjecucion.ToString(@"hh\:mm\:ss");
            }

            // A zero estimate sets tiempoExceso to 1, so testimado is at least one second and the
            // time-based percentage below never divides by zero.
            int tiempoExceso = 0;
            if (TimeSpan.Parse(maquinaActual.tiempoEstimado, System.Globalization.CultureInfo.InvariantCulture).TotalSeconds == 0) { tiempoExceso = 1; }
            // Count-based progress takes the larger of the manual and automatic totals over
            // cantidad, so 45 of 60 gives 75. A cantidad of 0 yields NaN (0/0) or Infinity, which
            // the two checks below turn into 0 and 100.
            double porcentajeTotal = (Convert.ToDouble(Math.Max(maquinaActual.contadorManualTotal, maquinaActual.contadorAutomaticoTotal)) / Convert.ToDouble(maquinaActual.cantidad)) * 100;
            double testimado = TimeSpan.Parse(maquinaActual.tiempoEstimado, System.Globalization.CultureInfo.InvariantCulture).TotalSeconds + tiempoExceso;
            double tejecucion = TimeSpan.Parse(tiempoEjecucion, System.Globalization.CultureInfo.InvariantCulture).TotalSeconds;

            // For a one-piece order, progress comes from time instead, as the share of the
            // estimate still remaining. Estimate 3600 s and elapsed 900 s give 100 − 25 = 75.
            // Running past the estimate gives a negative value, which is then set to 0.
            if (maquinaActual.cantidad == 1 && testimado != 0)
            {
                porcentajeTotal = 100 - Convert.ToDouble((tejecucion * 100) / testimado);
            }

            // Negative values and NaN both become 0 before the upper check.
            if (porcentajeTotal < 0 || double.IsNaN(porcentajeTotal))
            {
                porcentajeTotal = 0;
            }

            // Values over 100, or a machine without an operation, take this branch, and the label
            // gets the fixed text "99".
            if (porcentajeTotal > 100 || !maquinaActual.hasOperacion)
            {
                maquinaActual.porcentaje = "99";
                porcentajeTotal = 100;
            }
            else
            {
                // Convert.ToInt32 rounds to the nearest integer with halves to even, so 74.5 shows
                // as 74 and 75.5 as 76.
                maquinaActual.porcentaje = Convert.ToInt32(porcentajeTotal).ToString();
            }

            // Both labels get their text every time. Only which of them is visible depends on the
            // state test below.
            LabelPorcentaje.Text = maquinaActual.porcentaje;
            LabelNombre.Text = maquinaActual.estadoNombre;

            // EjeFrame visibility is set in refrescarGraficoEstado, which runs after this test, so
            // here it reflects the frame state left by the previous call. In the execution state
            // the percentage and the estimate/prediction grids show; otherwise the state name
            // shows in the state colour.
            if (EjeFrame.IsVisible)
            {
                LabelPorcentaje.IsVisible = true;
                LabelNombre.IsVisible = false;
                GridTEst.IsVisible = true;
                GridTPre.IsVisible = true;
            }
            else
            {
                LabelPorcentaje.IsVisible = false;
                LabelNombre.IsVisible = true;
                LabelNombre.TextColor = maquinaActual.colorEstado;
                GridTEst.IsVisible = false;
                GridTPre.IsVisible = false;
            }

            LabelTiempo.Text = maquinaActual.tiempoEjecucion;

            if (maquinaActual.excesoTemperatura)
            {
                iconoTermometro.IsVisible = true;
            }
            else
            {
                iconoTermometro.IsVisible = false;
            }

            // Binds the donut charts and applies the frame flags chosen by the switch above.
            refrescarGraficoEstado(maquinaActual);

            // Application.Current.Properties is an IDictionary indexed directly, so the
            // ensennarCantidadesTotales key must exist or the lookup throws. When the value is
            // true, Row4 collapses and confirmadasGrid hides.
            if (Convert.ToBoolean(Application.Current.Properties["ensennarCantidadesTotales"]))
            {
                Row4.Height = 0;
            }

            // Without an automatic counter, Row5 collapses and GridContadorEstimado hides.
            if (!maquinaActual.contadorAutomatico)
            {
                Row5.Height = 0;
            }

            confirmadasGrid.IsVisible = !Convert.ToBoolean(Application.Current.Properties["ensennarCantidadesTotales"]);
            GridContadorEstimado.IsVisible = maquinaActual.contadorAutomatico;

            // The remaining labels copy maquinaActual straight through, with the counters turned
            // into text by ToString.
            imagenEstadoImage.Source = maquinaActual.imagenestado;
            LabelNombreMaquina.Text = maquinaActual.nombre;
            LabelTestimado.Text = maquinaActual.tiempoEstimado;
            LabelTpredicho.Text = maquinaActual.tiempoPredictivo;
            LabelOF.Text = maquinaActual._OF;
            LabelCliente.Text = maquinaActual.Cliente;
            LabelPieza.Text = maquinaActual.Pieza;
            LabelOperacion.Text = maquinaActual.Operacion;
            LabelConfirmadas.Text = maquinaActual.confirmadas.ToString();
            LabelContadorEstimado.Text = maquinaActual.contadorEstimado.ToString();
            LabelContadorTotalConfirmadas.Text = maquinaActual.contadorTotalConfirmadas;
            LabelnSerie.Text = maquinaActual.numSerie;
            LabelOperario.Text = maquinaActual.Operario;
            LabelMantenimiento.Text = maquinaActual.textoMantenimiento;


            label_Ciclo.Text = "169";
            label_TiempoDeCiclo.Text = "03:49";
            label_nPiezas.Text = "66/230";

            // This second block keeps campos in step with the execution's ten measurement flags.
            // Each magnitude has a fixed id from 1 to 10, and the FirstOrDefault lookup by that id
            // either refreshes the existing entry or adds one, while a disabled flag removes it.
            if (hornosResult != null && hornosResult.ejecuciones.Count > 0)
            {
                // ej is the same first execution already copied into maquinaActual above.
                HornoEjecuciones ej = hornosResult.ejecuciones[0];
                InyectoraCampo campo;
                double intervalo;
                double valorTeorico;

                // Energy uses id 1. The string arguments and 22.57 are fixed values passed the
                // same way in every block.
                if (ej.energia_activo)
                {
                    // intervalo is a quarter of the allowed range and valorTeorico its midpoint:
                    // min 10 and max 30 give intervalo 5 and valorTeorico 20.
                    intervalo = (ej.energia_max - ej.energia_min) / 4.0;
                    valorTeorico = ej.energia_min + (ej.energia_max - ej.energia_min) / 2;
                    campo = new InyectoraCampo(1, "Energia", "22,57", "-", "0,5", "±0,5", ej.energia_min, ej.energia_max, intervalo, valorTeorico, 22.57);
                    // An existing entry is updated in place through ActualizarCampo rather than
                    // replaced, so the same object stays in campos.
                    var campoEncontrado = campos.FirstOrDefault(i => i.id == campo.id);
                    if (campoEncontrado == null)
                    {
                        campos.Add(campo);
                    }
                    else
                    {
                        campoEncontrado.ActualizarCampo("Energia", "22,57", "-", "0,5", "±0,5", ej.energia_min, ej.energia_max, intervalo, valorTeorico, 22.57);
                    }
                }
                else
                {
                    // With energy disabled its entry, if present, is removed; turning it back on
                    // later adds a fresh InyectoraCampo.
                    var campoEncontrado = campos.FirstOrDefault(i => i.id == 1);
                    if (campoEncontrado != null)
                    {
                        campos.Remove(campoEncontrado);
                    }
                }

                // Same add/update/remove pattern for id 2. Ids must stay distinct across the ten
                // blocks, or one magnitude would update another's entry.
                if (ej.potencia_activo)
                {
                    intervalo = (ej.potencia_max - ej.potencia_min) / 4.0;
                    valorTeorico = ej.potencia_min + (ej.potencia_max - ej.potencia_min) / 2;
                    campo = new InyectoraCampo(2, "potencia", "22,57", "-", "0,5", "±0,5", ej.potencia_min, ej.potencia_max, intervalo, valorTeorico, 22.57);
                    var campoEncontrado = campos.FirstOrDefault(i => i.id == campo.id);
                    if (campoEncontrado == null)
                    {
                        campos.Add(campo);
                    }
                    else
                    {
                        campoEncontrado.ActualizarCampo("potencia", "22,57", "-", "0,5", "±0,5", ej.potencia_min, ej.potencia_max, intervalo, valorTeorico, 22.57);
                    }
                }
                else
                {
                    var campoEncontrado = campos.FirstOrDefault(i => i.id == 2);
                    if (campoEncontrado != null)
                    {
                        campos.Remove(campoEncontrado);
                    }
                }

                // id 3, same pattern.
                if (ej.intensidad_activo)
                {
                    intervalo = (ej.intensidad_max - ej.intensidad_min) / 4.0;
                    valorTeorico = ej.intensidad_min + (ej.intensidad_max - ej.intensidad_min) / 2;
                    campo = new InyectoraCampo(3, "intensidad", "22,57", "-", "0,5", "±0,5", ej.intensidad_min, ej.intensidad_max, intervalo, valorTeorico, 22.57);
                    var campoEncontrado = campos.FirstOrDefault(i => i.id == campo.id);
                    if (campoEncontrado == null)
                    {
                        campos.Add(campo);
                    }
                    else
                    {
                        campoEncontrado.ActualizarCampo("intensidad", "22,57", "-", "0,5", "±0,5", ej.intensidad_min, ej.intensidad_max, intervalo, valorTeorico, 22.57);
                    }
                }
                else
                {
                    var campoEncontrado = campos.FirstOrDefault(i => i.id == 3);
                    if (campoEncontrado != null)
                    {
                        campos.Remove(campoEncontrado);
                    }
                }

                // id 4, same pattern.
                if (ej.voltaje_activo)
                {
                    intervalo = (ej.voltaje_max - ej.voltaje_min) / 4.0;
                    valorTeorico = ej.voltaje_min + (ej.voltaje_max - ej.voltaje_min) / 2;
                    campo = new InyectoraCampo(4, "voltaje", "22,57", "-", "0,5", "±0,5", ej.voltaje_min, ej.voltaje_max, intervalo, valorTeorico, 22.57);
                    var campoEncontrado = campos.FirstOrDefault(i => i.id == campo.id);
                    if (campoEncontrado == null)
                    {
                        campos.Add(campo);
                    }
                    else
                    {
                        campoEncontrado.ActualizarCampo("voltaje", "22,57", "-", "0,5", "±0,5", ej.voltaje_min, ej.voltaje_max, intervalo, valorTeorico, 22.57);
                    }
                }
                else
                {
                    var campoEncontrado = campos.FirstOrDefault(i => i.id == 4);
                    if (campoEncontrado != null)
                    {
                        campos.Remove(campoEncontrado);
                    }
                }

                // id 5, same pattern.
                if (ej.frecuencia_activo)
                {
                    intervalo = (ej.frecuencia_max - ej.frecuencia_min) / 4.0;
                    valorTeorico = ej.frecuencia_min + (ej.frecuencia_max - ej.frecuencia_min) / 2;
                    campo = new InyectoraCampo(5, "frecuencia", "22,57", "-", "0,5", "±0,5", ej.frecuencia_min, ej.frecuencia_max, intervalo, valorTeorico, 22.57);
                    var campoEncontrado = campos.FirstOrDefault(i => i.id == campo.id);
                    if (campoEncontrado == null)
                    {
                        campos.Add(campo);
                    }
                    else
                    {
                        campoEncontrado.ActualizarCampo("frecuencia", "22,57", "-", "0,5", "±0,5", ej.frecuencia_min, ej.frecuencia_max, intervalo, valorTeorico, 22.57);
                    }
                }
                else
                {
                    var campoEncontrado = campos.FirstOrDefault(i => i.id == 5);
                    if (campoEncontrado != null)
                    {
                        campos.Remove(campoEncontrado);
                    }
                }

                // id 6, same pattern.
                if (ej.caudal_activo)
                {
                    intervalo = (ej.caudal_max - ej.caudal_min) / 4.0;
                    valorTeorico = ej.caudal_min + (ej.caudal_max - ej.caudal_min) / 2;
                    campo = new InyectoraCampo(6, "caudal", "22,57", "-", "0,5", "±0,5", ej.caudal_min, ej.caudal_max, intervalo, valorTeorico, 22.57);
                    var campoEncontrado = campos.FirstOrDefault(i => i.id == campo.id);
                    if (campoEncontrado == null)
                    {
                        campos.Add(campo);
                    }
                    else
                    {
                        campoEncontrado.ActualizarCampo("caudal", "22,57", "-", "0,5", "±0,5", ej.caudal_min, ej.caudal_max, intervalo, valorTeorico, 22.57);
                    }
                }
                else
                {
                    var campoEncontrado = campos.FirstOrDefault(i => i.id == 6);
                    if (campoEncontrado != null)
                    {
                        campos.Remove(campoEncontrado);
                    }
                }

                // id 7, same pattern.
                if (ej.temperaturaPieza_activo)
                {
                    intervalo = (ej.temperaturaPieza_max - ej.temperaturaPieza_min) / 4.0;
                    valorTeorico = ej.temperaturaPieza_min + (ej.temperaturaPieza_max - ej.temperaturaPieza_min) / 2;
                    campo = new InyectoraCampo(7, "temperaturaPieza", "22,57", "-", "0,5", "±0,5", ej.temperaturaPieza_min, ej.temperaturaPieza_max, intervalo, valorTeorico, 22.57);
                    var campoEncontrado = campos.FirstOrDefault(i => i.id == campo.id);
                    if (campoEncontrado == null)
                    {
                        campos.Add(campo);
                    }
                    else
                    {
                        campoEncontrado.ActualizarCampo("temperaturaPieza", "22,57", "-", "0,5", "±0,5", ej.temperaturaPieza_min, ej.temperaturaPieza_max, intervalo, valorTeorico, 22.57);
                    }
                }
                else
                {
                    var campoEncontrado = campos.FirstOrDefault(i => i.id == 7);
                    if (campoEncontrado != null)
                    {
                        campos.Remove(campoEncontrado);
                    }
                }

                // id 8, same pattern.
                if (ej.presionBombaDucha_activo)
                {
                    intervalo = (ej.presionBombaDucha_max - ej.presionBombaDucha_min) / 4.0;
                    valorTeorico = ej.presionBombaDucha_min + (ej.presionBombaDucha_max - ej.presionBombaDucha_min) / 2;
                    campo = new InyectoraCampo(8, "presionBombaDucha", "22,57", "-", "0,5", "±0,5", ej.presionBombaDucha_min, ej.presionBombaDucha_max, intervalo, valorTeorico, 22.57);
                    var campoEncontrado = campos.FirstOrDefault(i => i.id == campo.id);
                    if (campoEncontrado == null)
                    {
                        campos.Add(campo);
                    }
                    else
                    {
                        campoEncontrado.ActualizarCampo("presionBombaDucha", "22,57", "-", "0,5", "±0,5", ej.presionBombaDucha_min, ej.presionBombaDucha_max, intervalo, valorTeorico, 22.57);
                    }
                }
                else
                {
                    var campoEncontrado = campos.FirstOrDefault(i => i.id == 8);
                    if (campoEncontrado != null)
                    {
                        campos.Remove(campoEncontrado);
                    }
                }

                // id 9, same pattern.
                if (ej.temperaturaPolimero_activo)
                {
                    intervalo = (ej.temperaturaPolimero_max - ej.temperaturaPolimero_min) / 4.0;
                    valorTeorico = ej.temperaturaPolimero_min + (ej.temperaturaPolimero_max - ej.temperaturaPolimero_min) / 2;
                    campo = new InyectoraCampo(9, "temperaturaPolimero", "22,57", "-", "0,5", "±0,5", ej.temperaturaPolimero_min, ej.temperaturaPolimero_max, intervalo, valorTeorico, 22.57);
                    var campoEncontrado = campos.FirstOrDefault(i => i.id == campo.id);
                    if (campoEncontrado == null)
                    {
                        campos.Add(campo);
                    }
                    else
                    {
                        campoEncontrado.ActualizarCampo("temperaturaPolimero", "22,57", "-", "0,5", "±0,5", ej.temperaturaPolimero_min, ej.temperaturaPolimero_max, intervalo, valorTeorico, 22.57);
                    }
                }
                else
                {
                    var campoEncontrado = campos.FirstOrDefault(i => i.id == 9);
                    if (campoEncontrado != null)
                    {
                        campos.Remove(campoEncontrado);
                    }
                }

                // id 10, the last magnitude, same pattern.
                if (ej.porcenPolimero_activo)
                {
                    intervalo = (ej.porcenPolimero_max - ej.porcenPolimero_min) / 4.0;
                    valorTeorico = ej.porcenPolimero_min + (ej.porcenPolimero_max - ej.porcenPolimero_min) / 2;
                    campo = new InyectoraCampo(10, "porcenPolimero", "22,57", "-", "0,5", "±0,5", ej.porcenPolimero_min, ej.porcenPolimero_max, intervalo, valorTeorico, 22.57);
                    var campoEncontrado = campos.FirstOrDefault(i => i.id == campo.id);
                    if (campoEncontrado == null)
                    {
                        campos.Add(campo);
                    }
                    else
                    {
                        campoEncontrado.ActualizarCampo("porcenPolimero", "22,57", "-", "0,5", "±0,5", ej.porcenPolimero_min, ej.porcenPolimero_max, intervalo, valorTeorico, 22.57);
                    }
                }
                else
                {
                    var campoEncontrado = campos.FirstOrDefault(i => i.id == 10);
                    if (campoEncontrado != null)
                    {
                        campos.Remove(campoEncontrado);
                    }
                }

                // Cost and output per hour are shown with their percentages. The ej values are
                // concatenated as received, with LangFile.Piezas as the unit word.
                label_EurosHora.Text = ej.euros_hora + " €/h - " + ej.porcentaje_euros_hora + "%";
                label_PiezasHora.Text = ej.piezas_hora + " " + LangFile.Piezas + "/h - " + ej.porcentaje_piezas_hora + "%";
                label_TRestCalidad.Text = ej.tRestanteCalidad;
            }
        }

        /// <summary>
        /// All six donut charts share the same circuloEjecucionData source. Only the frame whose
        /// flag DibujarCampos set becomes visible, so the visible chart matches the current state.
        /// </summary>
        public void refrescarGraficoEstado(MaquinaModel.MaquinaData maquinaActual)
        {
            DonutChartEje.ItemsSource = maquinaActual.circuloEjecucionData;
            DonutChartPar.ItemsSource = maquinaActual.circuloEjecucionData;
            DonutChartPre.ItemsSource = maquinaActual.circuloEjecucionData;
            DonutChartMan.ItemsSource = maquinaActual.circuloEjecucionData;
            DonutChartAlar.ItemsSource = maquinaActual.circuloEjecucionData;
            DonutChartApa.ItemsSource = maquinaActual.circuloEjecucionData;

            EjeFrame.IsVisible = maquinaActual.ejecucionChartVisible;
            ParFrame.IsVisible = maquinaActual.paradaChartVisible;
            PreFrame.IsVisible = maquinaActual.preparacionChartVisible;
            ManFrame.IsVisible = maquinaActual.mantenimientoChartVisible;
            AlarFrame.IsVisible = maquinaActual.alarmaChartVisible;
            ApaFrame.IsVisible = maquinaActual.apagadoChartVisible;
        }

        /// <summary>
        /// On iOS the volviendoAtras message goes out through MessagingCenter before the page
        /// closes. On every platform the modal page is popped without awaiting the returned task.
        /// </summary>
        public void Back(object sender, EventArgs args)
        {
            if (Device.RuntimePlatform == "iOS")
            {
                MessagingCenter.Send(this, "volviendoAtras");
            }
            Application.Current.MainPage.Navigation.PopModalAsync();
        }
    }
}
