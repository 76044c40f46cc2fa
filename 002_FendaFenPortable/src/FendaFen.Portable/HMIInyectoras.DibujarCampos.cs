/*
 * Refreshes an injection-machine screen. DibujarCampos copies the first execution record of
 * inyectorasResult into maquinaActual and maps its process type to an icon, a label, a colour and
 * one visible donut-chart frame. It then advances the stored server time by one second, computes
 * the elapsed time and a progress percentage, and writes everything into labels, grid rows and a
 * fixed set of parameter fields. refrescarGraficoEstado binds the charts and applies the frame
 * flags set here. The drawer handlers close the drawer and push modal pages.
 */
using System;
using System.Linq;
using Telerik.XamarinForms.Primitives;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FendaFen.Portable.Models;
using FendaFen.Portable.Auxiliares;
using FendaFen.Portable.Idiomas;
using System.Globalization;
using FendaFen.Portable.Models.MaquinaModel;




namespace FendaFen.Portable
{
    public partial class HMIInyectoras : ContentPage
    {

    public void DibujarCampos()
    {

        // The guard keeps the [0] reads from throwing on an empty list. When it is skipped,
        // maquinaActual keeps its previous values, and the time and percentage code below still
        // runs on them.
        if (this.inyectorasResult != null && inyectorasResult.ejecuciones.Count > 0)
        {

            maquinaActual.horaServidor = inyectorasResult.ejecuciones[0].horaServidor;
            maquinaActual.inicioPrograma = inyectorasResult.ejecuciones[0].inicioPrograma;
            // Seconds become hh:mm:ss, for example 3725 gives "01:02:05". The hh specifier holds
            // only the hours component, so days are dropped: 90000 s shows as "01:00:00".
            maquinaActual.tiempoEstimado = TimeSpan.FromSeconds(inyectorasResult.ejecuciones[0].tiempoEstimadoEjecucion).ToString(@"hh\:mm\:ss");
            maquinaActual.tiempoPredictivo = TimeSpan.FromSeconds(inyectorasResult.ejecuciones[0].tiempoPredictivoEjecucion).ToString(@"hh\:mm\:ss");
            maquinaActual.idProcesos_Tipo = inyectorasResult.ejecuciones[0].idProcesos_tipo;
            maquinaActual._OF = inyectorasResult.ejecuciones[0].of;
            maquinaActual.Cliente = inyectorasResult.ejecuciones[0].cliente;
            maquinaActual.Pieza = inyectorasResult.ejecuciones[0].pieza;
            maquinaActual.Parte = inyectorasResult.ejecuciones[0].material;
            maquinaActual.Operacion = inyectorasResult.ejecuciones[0].nombrePrograma;
            maquinaActual.numSerie = inyectorasResult.ejecuciones[0].nCavidades;
            maquinaActual.Operario = inyectorasResult.ejecuciones[0].operario;


            // All six flags are cleared so that at most one is set by the switch. A type with no
            // case leaves every frame hidden and keeps the previous image, name and colour.
            maquinaActual.ejecucionChartVisible = maquinaActual.paradaChartVisible = maquinaActual.preparacionChartVisible = maquinaActual.mantenimientoChartVisible = maquinaActual.alarmaChartVisible = maquinaActual.apagadoChartVisible = false;
            switch (maquinaActual.idProcesos_Tipo)
            {
                case 1:
                    maquinaActual.imagenestado = "estadoejecucion.png";
                    maquinaActual.estadoNombre = LangFile.Ejecucion;
                    maquinaActual.colorEstado = GlobalObject.Verde;
                    maquinaActual.ejecucionChartVisible = true;
                    break;
                case 2:
                    maquinaActual.imagenestado = "estadoparada.png";
                    maquinaActual.estadoNombre = LangFile.Parada;
                    maquinaActual.colorEstado = GlobalObject.Amarillo;
                    maquinaActual.paradaChartVisible = true;
                    break;
                case 3:
                    maquinaActual.imagenestado = "estadopreparacion.png";
                    maquinaActual.estadoNombre = LangFile.Preparacion;
                    maquinaActual.colorEstado = GlobalObject.Verde;
                    maquinaActual.preparacionChartVisible = true;

                    break;
                case 4:
                    maquinaActual.imagenestado = "estadomantenimiento.png";
                    maquinaActual.estadoNombre = LangFile.Mantenimiento;
                    maquinaActual.colorEstado = GlobalObject.Azul;
                    maquinaActual.mantenimientoChartVisible = true;
                    break;
                // Type 5 uses the switched-off icon but the generic label and the background
                // colour. Type 8 uses its own label with grey, and type 9 uses the generic label
                // with grey.
                case 5:
                    maquinaActual.imagenestado = "estadoapagada.png";
                    maquinaActual.estadoNombre = LangFile.Otro;
                    maquinaActual.colorEstado = GlobalObject.Background;
                    maquinaActual.apagadoChartVisible = true;
                    break;
                // Types 6 and 7 produce identical alarm output.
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


            //por si se queda detenida la maquina, tiene que seguir contando el tiempo de ejecucion
            var horaue = FendaFen.Portable.Auxiliares.Conversiones.stringToDate(maquinaActual.horaServidor);
            // Only the copy inside inyectorasResult moves forward by a second, written in the
            // sortable "s" format. If no new data arrives, the next call reads a time one second
            // later, so the displayed clock keeps running. maquinaActual.horaServidor is not
            // advanced during this call.
            horaue = horaue.AddSeconds(1.0);
            this.inyectorasResult.ejecuciones[0].horaServidor = horaue.ToString("s");

            //fin del conteo


        }

        // Elapsed time is server time minus program start plus one second. For example, a start of
        // 10:00:00 and a server time of 10:05:30 give "00:05:31".
        DateTime horaServidor = FendaFen.Portable.Auxiliares.Conversiones.stringToDate(maquinaActual.inicioPrograma);
        TimeSpan tiempoEjecucionTiempo = (FendaFen.Portable.Auxiliares.Conversiones.stringToDate(maquinaActual.horaServidor) - horaServidor);
        tiempoEjecucionTiempo = tiempoEjecucionTiempo.Add(new TimeSpan(0, 0, 1));
        // Parsing this string again below makes the seconds used for the percentage equal the
        // displayed text, with days dropped as in the estimate.
        string tiempoEjecucion_string = tiempoEjecucionTiempo.ToString(@"hh\:mm\:ss");
        maquinaActual.tiempoEjecucion = tiempoEjecucionTiempo.ToString(@"hh\:mm\:ss");
        int estimadoZero = 0;

        if (TimeSpan.Parse(maquinaActual.tiempoEstimado, System.Globalization.CultureInfo.InvariantCulture).TotalSeconds == 0)
        {
            estimadoZero = 1;
        }

        // Count progress uses the larger of the manual and automatic totals against cantidad, so
        // 45 of 150 gives 30. With cantidad 0, a positive count gives infinity, which becomes "99"
        // below, and 0/0 gives NaN, which becomes 0.
        double porcentajeHeight = ((Convert.ToDouble(Math.Max(maquinaActual.contadorManualTotal, maquinaActual.contadorAutomaticoTotal)) / Convert.ToDouble(maquinaActual.cantidad)) * 100);

        double tiempoEstimado = TimeSpan.Parse(maquinaActual.tiempoEstimado, System.Globalization.CultureInfo.InvariantCulture).TotalSeconds + estimadoZero;
        double tiempoEjecucion = TimeSpan.Parse(tiempoEjecucion_string, System.Globalization.CultureInfo.InvariantCulture).TotalSeconds;

        // A single-piece order shows the share of estimated time still remaining instead. An
        // estimate of 600 s with 150 s executed gives 100 - 25 = 75. Running past the estimate
        // goes negative and is clamped to 0.
        if (maquinaActual.cantidad == 1 && tiempoEstimado != 0)
        {
            porcentajeHeight = 100 - (Convert.ToDouble(tiempoEjecucion * 100 / tiempoEstimado));
        }

        if (porcentajeHeight < 0 || double.IsNaN(porcentajeHeight))
        {
            porcentajeHeight = 0;
        }

        // Values over 100, or a machine without an operation, show "99" while the height is capped
        // at 100. Otherwise Convert.ToInt32 rounds half to even, so 44.5 shows "44" and 45.5 shows
        // "46".
        if (porcentajeHeight > 100 || !maquinaActual.hasOperacion)
        {
            maquinaActual.porcentaje = "99";
            porcentajeHeight = 100;
        }
        else
        {
            maquinaActual.porcentaje = Convert.ToInt32(porcentajeHeight).ToString();
        }

        LabelPorcentaje.Text = maquinaActual.porcentaje;
        LabelNombre.Text = maquinaActual.estadoNombre;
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



        //ARRIBBBA: PARTE DE DATOS DINAMICOS
        //BAJO: PARTE DE DATOS FUNCIONALIDAD CONFIGURACIÓN Y ÚLTIMOS DATOS




        //	═══════════*.✵.*════╣ ✪ Detalles información Configuración / Datos DESLIZANTES ✪ ╠════*.✵.*═══════════		



        //Row 1
        //#9 Añadir la cantidad automatica en la info pieza solo si la maquina tiene conexion con el robot
        if (!maquinaActual.contadorAutomatico)
        {
            // This method only collapses Row4 and Row5 to zero height and never restores them. A
            // row stays collapsed until something else resets it.
            Row4.Height = new GridLength(0);
        }

        // The Properties indexer needs these keys to exist. A missing key throws instead of
        // defaulting to false.
        if (!Convert.ToBoolean(Application.Current.Properties["verNSerie"]))
        {
            Row5.Height = new GridLength(0);
        }
        //Row N Serie
        if (!String.IsNullOrEmpty(maquinaActual.numeroSerieHP))
        {
            LabelnSerie.Text = maquinaActual.numeroSerieHP;
        }

        // Both grey counters are hidden when the show-totals setting is true.
        LabelContadorAchatarradasGris.IsVisible = !Convert.ToBoolean(Application.Current.Properties["ensennarCantidadesTotales"]);
        LabelContadorAutomaticoGris.IsVisible = !Convert.ToBoolean(Application.Current.Properties["ensennarCantidadesTotales"]);
        GridNserie.IsVisible = Convert.ToBoolean(Application.Current.Properties["verNSerie"]);

        cantAutomaticoGrid.IsVisible = maquinaActual.contadorAutomatico;


        //Row 5
        imagenEstadoImage.Source = maquinaActual.imagenestado;
        //Labels top			
        LabelNombreMaquina.Text = maquinaActual.nombre;

        //Row 4            
        LabelTestimado.Text = maquinaActual.tiempoEstimado;
        LabelTpredicho.Text = maquinaActual.tiempoPredictivo;

        //Row 7
        LabelOF.Text = maquinaActual._OF;
        LabelCliente.Text = maquinaActual.Cliente;

        //#7-RELLENAR PIEZA CON REFERENCIA PIEZA O NUMEROPLANO SI ASÍ LO ESTABLECE LO QUE ESTABLEZCA EN TU ARCHIVO REST                  
        LabelPieza.Text = maquinaActual.Pieza?.Length > 20 ? maquinaActual.Pieza.Substring(0, 20) : maquinaActual.Pieza ?? "-";

        if (Convert.ToInt32(Application.Current.Properties["idHome_informacionPieza_DAT"]) == 2)
        {
            LabelPieza.Text = maquinaActual.numeroPlano;
        }
        else if (Convert.ToInt32(Application.Current.Properties["idHome_informacionPieza_DAT"]) == 3)
        {
            LabelPieza.Text = maquinaActual.referenciaPieza;
        }

        //Row 8
        LabelOperacion.Text = maquinaActual.Operacion;

        //Row M
        LabelOperario.Text = maquinaActual.Operario;
        LabelMantenimiento.Text = maquinaActual.textoMantenimiento;



        // These three labels always receive the same literal text, not values from maquinaActual.
        label_Ciclo.Text = "169";
        label_TiempoDeCiclo.Text = "03:49";
        label_nPiezas.Text = "66/230";

        // Six field objects are built on every call. They are added only when campos is empty, so
        // the first refresh fills the list and later refreshes discard the new instances. The
        // sixth repeats the first field's values with id 6.
        InyectoraCampo tiempoInyección = new InyectoraCampo(1, "Tiempo Inyección", "3,79", "seg", "0,5", "±0,5", 0d, 1d, 0.25d, 0.5d, 0.22d);
        InyectoraCampo tiempoPresiónRemanente = new InyectoraCampo(2, "Tiempo Presión remanente", "0,2", "seg", "0,5", "±0,5", 0d, 1d, 0.25d, 0.5d, 0.82d);
        InyectoraCampo tiempoEnfriam = new InyectoraCampo(3, "Tiempo Enfriam.", "14", "seg", "0,5", "±0,5", 0d, 1d, 0.25d, 0.5d, 0.22d);
        InyectoraCampo tiempoDosificación = new InyectoraCampo(4, "Tiempo Dosific/Plastificación", "12", "seg", "0,5", "±0,5", 0d, 1d, 0.25d, 0.5d, 0.55d);
        InyectoraCampo TiempoCiclo = new InyectoraCampo(5, "Tiempo Ciclo", "MANUAL", "seg", "0,5", "±0,5", 0d, 1d, 0.25d, 0.5d, 0.41d);
        InyectoraCampo cuatroRelleno = new InyectoraCampo(6, "Tiempo Inyección", "3,79", "seg", "0,5", "±0,5", 0d, 1d, 0.25d, 0.5d, 0.22d);


        if (campos.Count == 0)
        {
            campos.Add(tiempoInyección);
            campos.Add(tiempoPresiónRemanente);
            campos.Add(tiempoEnfriam);
            campos.Add(tiempoDosificación);
            campos.Add(TiempoCiclo);
            campos.Add(cuatroRelleno);
        }



        // Each of the three checks shows exactly one of its alert or check icons, with a fixed
        // tolerance text.
        alerta_TCamaraCaliente.IsVisible = true;
        check_TCamaraCaliente.IsVisible = false;
        label_TCamaraCaliente.Text = "±20";

        alerta_THusillo.IsVisible = false;
        check_THusillo.IsVisible = true;
        label_THusillo.Text = "±20";

        alerta_Cascada.IsVisible = true;
        check_Cascada.IsVisible = false;
        label_Cascada.Text = "±2";
    }

    /// <summary>
    /// All six charts share circuloEjecucionData and differ only in whether their frame is shown.
    /// After the reset in DibujarCampos, at most one frame is visible.
    /// </summary>
    public void refrescarGraficoEstado(Models.MaquinaModel.MaquinaModel.MaquinaData maquinaActual)
    {
        //refrescarGraficoEstado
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
    /// On iOS, subscribers receive "volviendoAtras" before the modal page is popped. The pop is not
    /// awaited.
    /// </summary>
    public void Back(object sender, EventArgs args)
    {
        if (Device.RuntimePlatform == "iOS")
        {
            MessagingCenter.Send(this, "volviendoAtras");
        }
        Application.Current.MainPage.Navigation.PopModalAsync();
    }



    /// <summary>
    /// Opens the side drawer that holds the buttons handled below.
    /// </summary>
    private void HamburgetBtnPressed()
    {
        Drawer.IsOpen = true;

    }


    /// <summary>
    /// The drawer is closed before navigating so it does not stay open behind the modal. Manuales
    /// receives a DatosMaquina built from maquinaActual, while Alarmas gets maquinaActual itself.
    /// Pushes are not awaited.
    /// </summary>
    private void Manuales_clicked(object sender, EventArgs e)
    {
        Drawer.IsOpen = false;
        DatosMaquina paramsMaquina = new DatosMaquina(maquinaActual);
        var page = new Manuales(paramsMaquina);
        NavigationPage.SetHasNavigationBar(page, false);
        Navigation.PushModalAsync(page);
    }


    private void Alarmas_clicked(object sender, EventArgs e)
    {
        Drawer.IsOpen = false;
        var page = new Alarmas(maquinaActual);
        NavigationPage.SetHasNavigationBar(page, false);
        Navigation.PushModalAsync(page);
    }

    /// <summary>
    /// The read/write and settings pages are created without any machine data.
    /// </summary>
    private void LecturaEscritura_Clicked(object sender, EventArgs e)
    {
        Drawer.IsOpen = false;
        var page = new ReadWrite();
        NavigationPage.SetHasNavigationBar(page, false);
        Navigation.PushModalAsync(page);
    }

    private void Ajustes_Clicked(object sender, EventArgs e)
    {
        Drawer.IsOpen = false;
        var page = new Ajustes();
        NavigationPage.SetHasNavigationBar(page, false);
        Navigation.PushModalAsync(page);
    }


    private void CerrarSesion_Clicked(object sender, EventArgs e)
    {
        // Logout is delegated to the shared handler on GlobalObject.Maquinas, passing this
        // button's sender and arguments.
        Portable.Models.GlobalObject.Maquinas.CerrarSesion_Clicked(sender, e);
    }

    }
}
