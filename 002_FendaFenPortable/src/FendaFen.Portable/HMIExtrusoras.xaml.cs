/*
 * Shows a live operator panel for one extruder machine, built from the MaquinaData handed to the
 * constructor. The constructor does one blocking load, then one draw, then starts two independent
 * 5-second timers: one re-polls the server through CargarCampos and the other redraws through
 * DibujarCampos. Both timers stop themselves once this page is no longer on top of the global
 * modal stack. DibujarCampos derives elapsed time and percentage from maquinaActual, writes them
 * back into it, and then fills labels, the donut charts, the needle gauges and the layer list.
 * MostrarAlerta turns request failures into one alert at a time.
 */
using FendaFen.Portable.Auxiliares;
using FendaFen.Portable.Idiomas;
using FendaFen.Portable.Models;
using FendaFen.Portable.Models.MaquinaModel;
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Threading.Tasks;
using Telerik.XamarinForms.Chart;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static FendaFen.Portable.Models.MaquinaModel.MaquinaModel;

namespace FendaFen.Portable
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HMIExtrusoras : ContentPage
    {
        /// <summary>
        /// Machine shown on this page; DibujarCampos writes derived fields (tiempoEjecucion,
        /// porcentaje) back into this same instance on every redraw.
        /// </summary>
        MaquinaData maquinaActual;
        /// <summary>
        /// One collection instance reused as the list's ItemsSource; each redraw clears and refills
        /// it.
        /// </summary>
        ObservableCollection<ExtrusoraCapa> capas = new ObservableCollection<ExtrusoraCapa>();
        /// <summary>
        /// Last successfully deserialized poll result; a failed or non-success request leaves the
        /// previous value in place.
        /// </summary>
        private TiempoRealImpresoraList tiempoRealExtrusora;
        /// <summary>
        /// Set while an alert is on screen, so repeated failures from the polling timer do not
        /// stack several alerts.
        /// </summary>
        bool mostrandoAlerta;

        public HMIExtrusoras(MaquinaData ext)
        {
            // The item template is assigned before any ItemsSource is set, so the first rows are
            // built with it.
            InitializeComponent();
            CapasListView.ItemTemplate = CrearPlantillaExtrusora();
            maquinaActual = ext;
            NombreOperario.Text = GlobalObject.UserData.Nombre + " " + GlobalObject.UserData.Apellido1;
            // CargarCampos is async void; AsyncContext.Run runs it inside its own context, so the
            // first request is handled before the first draw.
            Nito.AsyncEx.AsyncContext.Run(() => {
                CargarCampos();
            });
            DibujarCampos();

            // Returning false ends this timer, so polling continues only while this page is the
            // topmost modal page.
            Device.StartTimer(new TimeSpan(0, 0, 0, 5), () =>
            {
                CargarCampos();
                var navigationStack = GlobalObject.Navigation.ModalStack;
                if (navigationStack.Count > 0 && navigationStack[navigationStack.Count - 1] == this)
                    return true;
                else
                    return false;
            });

            // A separate timer with the same stop rule drives redraws; it is not synchronised with
            // the polling timer.
            Device.StartTimer(new TimeSpan(0, 0, 0, 5), () =>
            {
                DibujarCampos();
                var navigationStack = GlobalObject.Navigation.ModalStack;
                if (navigationStack.Count > 0 && navigationStack[navigationStack.Count - 1] == this)
                    return true;
                else
                    return false;
            });
        }

        public async void CargarCampos()
        {
            // The machine id is appended as the last path segment of the request URL.
            string url = GlobalObject.UserData.mainPath + "Hmi/CargaTiempoRealImpresora_byId_Xam/" + maquinaActual.id.ToString();
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, url);

            try
            {

                HttpResponseMessage response = await GlobalObject.BypassSendAsync(request);
                if (response.IsSuccessStatusCode)
                {
                    string tempJson = Webservices.getTempJson(await response.Content.ReadAsStringAsync());
                    // Every "null" substring in the payload, including any inside string values,
                    // becomes -1 before deserialization.
                    tempJson = tempJson.Replace("null", "-1");
                    tiempoRealExtrusora = JsonConvert.DeserializeObject<TiempoRealImpresoraList>(tempJson);
                }
            }
            catch (HttpRequestException hre)
            {
                MostrarAlerta(LangFile.SinConexion);
            }
            catch (TaskCanceledException tce)
            {
                MostrarAlerta(LangFile.TiempoEsperaAgotado);
            }
            catch (Exception ex)
            {
                MostrarAlerta(LangFile.AlgunError);
            }
        }

        private void MostrarAlerta(string mensaje)
        {
            if (mostrandoAlerta) return;
            mostrandoAlerta = true;
            Device.BeginInvokeOnMainThread(async () =>
            {
                // The accept text is empty, so the only button shown is the cancel button labelled
                // Aceptar; the flag is cleared only after it is dismissed.
                await Application.Current.MainPage.DisplayAlert(LangFile.Error, mensaje, "", LangFile.Aceptar);
                mostrandoAlerta = false;
            });
        }

        public void DibujarCampos()
        {
            System.DateTime inicio = Conversiones.stringToDate(maquinaActual.inicioPrograma);
            // The extra second is added to the difference. Example: start 08:00:00 and server time
            // 10:30:15 give 02:30:16.
            System.TimeSpan tiempoEjecucion = Conversiones.stringToDate(maquinaActual.horaServidor) - inicio + new System.TimeSpan(0, 0, 1);
            // The hh format keeps only the hours part, so whole days are dropped; parsing this
            // string again below gives elapsed seconds without the days.
            string tiempoEjecucionTrozo = tiempoEjecucion.ToString(@"hh\:mm\:ss");
            maquinaActual.tiempoEjecucion = tiempoEjecucion.ToString(@"hh\:mm\:ss");
            int ceroEstimado = 0;
            // A zero estimate adds one second to the estimate below, so the later division never
            // divides by zero.
            if (System.TimeSpan.Parse(maquinaActual.tiempoEstimado, System.Globalization.CultureInfo.InvariantCulture).TotalSeconds == 0) { ceroEstimado = 1; }
            // The larger of the manual and automatic counters is used. Example: 30 and 45 with
            // cantidad 90 give 45/90*100 = 50.
            double porcentajeNum = Convert.ToDouble(Math.Max(maquinaActual.contadorManualTotal, maquinaActual.contadorAutomaticoTotal)) / Convert.ToDouble(maquinaActual.cantidad) * 100;
            double estimado = System.TimeSpan.Parse(maquinaActual.tiempoEstimado, System.Globalization.CultureInfo.InvariantCulture).TotalSeconds + ceroEstimado;
            double ejecuccion = System.TimeSpan.Parse(tiempoEjecucionTrozo, System.Globalization.CultureInfo.InvariantCulture).TotalSeconds;
            // For a single-unit order the percentage is the time left instead. Example: an
            // estimate of 3600 s and 900 s elapsed give 100 - 25 = 75.
            if (maquinaActual.cantidad == 1 && estimado != 0) { porcentajeNum = (100 - Convert.ToDouble((ejecuccion * 100) / estimado)); }
            // A cantidad of 0 makes the division above NaN or infinite: NaN is reset to 0 here,
            // and infinity is caught by the > 100 test below.
            if (porcentajeNum < 0 || double.IsNaN(porcentajeNum)) { porcentajeNum = 0; }
            // An overrun, or a machine with no operation, shows "99" as its text, while the
            // numeric value is pinned at 100.
            if (porcentajeNum > 100 || !maquinaActual.hasOperacion)
            {
                maquinaActual.porcentaje = "99";
                porcentajeNum = 100;
            }
            else
            {
                // Convert.ToInt32 rounds halves to the nearest even number, so 50.5 displays as
                // 50.
                maquinaActual.porcentaje = Convert.ToInt32(porcentajeNum).ToString();
            }

            LabelPorcentaje.Text = maquinaActual.porcentaje;

            LabelNombre.Text = maquinaActual.estadoNombre;
            // EjeFrame visibility is read here, before refrescarGraficoEstado updates it below, so
            // it reflects the state set by the previous draw.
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

            refrescarGraficoEstado(maquinaActual);
            // When totals are shown, row 4 collapses and confirmadasGrid is hidden. This method
            // never restores either row's height.
            if (Convert.ToBoolean(Application.Current.Properties["ensennarCantidadesTotales"]))
            {
                Row4.Height = 0;
            }
            if (!maquinaActual.contadorAutomatico)
            {
                Row5.Height = 0;
            }

            confirmadasGrid.IsVisible = !Convert.ToBoolean(Application.Current.Properties["ensennarCantidadesTotales"]);
            GridContadorEstimado.IsVisible = maquinaActual.contadorAutomatico;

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

            //Contenido TAB EXTRUCCION
            label_AnchoLamina.Text = "1210"; //ANCHO LAMINA
            label_PresionFiltros.Text = "450"; //PRESIÓN FILTROS
            label_InfoControlEspesores.Text = "+2.6 -3.4 MICRAS";
            label_RendimientoSopladores.Text = "OK";

            //Gráficos de aguja
            cargarDatosGrafico_tempAnilloEntrada(0, 100, 10);
            cargarDatosGrafico_tempIBCEntrada(0, 100, 50);
            cargarDatosGrafico_tempRodilloCalandra(0, 100, 78);
            cargarDatosGrafico_tempRodilloHalador(0, 100, 95);

            //Capas
            ExtrusoraCapa capa1 = new ExtrusoraCapa(1, "Capa 1", 1, true, 0, 100, 25.00, "bar", true, 0, 100, 95.00, "rpm", 10.00, 20.00);
            ExtrusoraCapa capa2 = new ExtrusoraCapa(2, "Capa 2", 1, true, 0, 100, 72.00, "bar", true, 0, 100, 44.00, "rpm", 10.00, 20.00);
            ExtrusoraCapa capa3 = new ExtrusoraCapa(2, "Capa 3", 1, true, 0, 100, 88.00, "bar", true, 0, 100, 36.00, "rpm", 10.00, 20.00);
            capas.Clear();
            capas.Add(capa1);
            capas.Add(capa2);
            capas.Add(capa3);
            CapasListView.ItemsSource = capas;
        }

        public void refrescarGraficoEstado(MaquinaData maquinaActual)
        {
            // All six donut charts share the same data source; the frame visibility flags below
            // decide which chart is actually seen.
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
        /// Sets the gauge range and needle, and fills the bar with the maximum so the scale is
        /// drawn in full.
        /// </summary>
        public void cargarDatosGrafico_tempAnilloEntrada(int min, int max, int valor)
        {
            Axis_tempAnilloEntrada.Minimum = min;
            Axis_tempAnilloEntrada.Maximum = max;
            Valor_tempAnilloEntrada.Value = valor;
            EjeValor_tempAnilloEntrada.Value = max;
            TextValor_tempAnilloEntrada.Text = valor.ToString();

            // The colour bands use the range. With 0–100, values strictly between 0 and 75 are
            // cyan, values below 90 are amber, and the rest are red. A value equal to min fails
            // the first test and is shown amber.
            if ((valor > min) && (valor < ((max - min) * 0.75 + min)))
            {
                Valor_tempAnilloEntrada.Fill = Color.FromHex("#00c0d5");
            }
            else if (valor < ((max - min) * 0.9 + min))
            {
                Valor_tempAnilloEntrada.Fill = Color.FromHex("#f1bc38");
            }
            else
            {
                Valor_tempAnilloEntrada.Fill = Color.FromHex("#f6565b");
            }
        }

        /// <summary>
        /// Same range, needle and three-colour rule as cargarDatosGrafico_tempAnilloEntrada,
        /// applied to the IBC inlet gauge. A value of 50 on 0–100 is cyan.
        /// </summary>
        public void cargarDatosGrafico_tempIBCEntrada(int min, int max, int valor)
        {
            Axis_tempIBCEntrada.Minimum = min;
            Axis_tempIBCEntrada.Maximum = max;
            Valor_tempIBCEntrada.Value = valor;
            EjeValor_tempIBCEntrada.Value = max;
            TextValor_tempIBCEntrada.Text = valor.ToString();

            if ((valor > min) && (valor < ((max - min) * 0.75 + min)))
            {
                Valor_tempIBCEntrada.Fill = Color.FromHex("#00c0d5");
            }
            else if (valor < ((max - min) * 0.9 + min))
            {
                Valor_tempIBCEntrada.Fill = Color.FromHex("#f1bc38");
            }
            else
            {
                Valor_tempIBCEntrada.Fill = Color.FromHex("#f6565b");
            }
        }

        /// <summary>
        /// Same range, needle and colour rule applied to the calender roll gauge. A value of 78 on
        /// 0–100 is at or above 75 and below 90, so it is amber.
        /// </summary>
        public void cargarDatosGrafico_tempRodilloCalandra(int min, int max, int valor)
        {
            Axis_tempRodilloCalandra.Minimum = min;
            Axis_tempRodilloCalandra.Maximum = max;
            Valor_tempRodilloCalandra.Value = valor;
            EjeValor_tempRodilloCalandra.Value = max;
            TextValor_tempRodilloCalandra.Text = valor.ToString();

            if ((valor > min) && (valor < ((max - min) * 0.75 + min)))
            {
                Valor_tempRodilloCalandra.Fill = Color.FromHex("#00c0d5");
            }
            else if (valor < ((max - min) * 0.9 + min))
            {
                Valor_tempRodilloCalandra.Fill = Color.FromHex("#f1bc38");
            }
            else
            {
                Valor_tempRodilloCalandra.Fill = Color.FromHex("#f6565b");
            }
        }
    }
}
