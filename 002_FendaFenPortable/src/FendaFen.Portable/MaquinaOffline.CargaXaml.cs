/*
 * Builds the page's visual tree from its XAML markup, then binds each named element in that tree
 * to a field of the same name, so the rest of the partial class can reach the grids, labels, chart
 * series, buttons, popup and indicators directly. Loading has to come first, because the names
 * only exist in the page's name scope once the markup has been parsed into this instance. The
 * lookups that follow are what assign the element fields, so code that reads those fields depends
 * on this method having run.
 */
using Newtonsoft.Json;
using System.Xml.Serialization;
using Telerik.XamarinForms.Chart;
using Xamarin.Forms;
using Plugin.LocalNotifications;
using Xamarin.Essentials;
using Xamarin.Forms.Xaml;
using Plugin.Media.Abstractions;
using Telerik.XamarinForms.Primitives;

namespace FendaFen.Portable
{
    public partial class MaquinaOffline : ContentPage
    {
        /// <summary>
        /// Takes no input and returns nothing. Its effects are the loaded visual tree plus the
        /// field assignments below, so callers must invoke it before reading any of those fields.
        /// </summary>
        private void __InitComponentRuntime()
        {

            // Parses the XAML tied to the MaquinaOffline type and applies it to this instance,
            // which also registers each x:Name in the page's name scope. Without this step the
            // FindByName calls below would have nothing to search.
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(MaquinaOffline));

            // Each lookup passes a string that has to match the element's x:Name in the markup
            // exactly, and the type argument has to fit the element declared there. Renaming an
            // element in the markup without changing the string here breaks the link for that
            // field.
            main = NameScopeExtensions.FindByName<global::Xamarin.Forms.Grid>(this, "main");
            // The side drawer and the back button are Telerik controls, so their lookups use the
            // Telerik types rather than the Xamarin.Forms types used for plain grids and labels.
            Drawer = NameScopeExtensions.FindByName<global::Telerik.XamarinForms.Primitives.RadSideDrawer>(this, "Drawer");
            back_button = NameScopeExtensions.FindByName<global::Telerik.XamarinForms.Input.RadButton>(this, "back_button");
            Operario = NameScopeExtensions.FindByName<global::Xamarin.Forms.StackLayout>(this, "Operario");
            NombreOperario = NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "NombreOperario");
            ImageHolder = NameScopeExtensions.FindByName<global::Xamarin.Forms.Grid>(this, "ImageHolder");
            // Six Grid and DonutSeries pairs follow: Eje, Par, Pre, Man, Alar and Apa. Each frame
            // is fetched just before the series with the same suffix. The field receives the
            // series object itself rather than a chart control, so its data can be set through
            // that field.
            EjeFrame = NameScopeExtensions.FindByName<global::Xamarin.Forms.Grid>(this, "EjeFrame");
            DonutChartEje = NameScopeExtensions.FindByName<global::Telerik.XamarinForms.Chart.DonutSeries>(this, "DonutChartEje");
            ParFrame = NameScopeExtensions.FindByName<global::Xamarin.Forms.Grid>(this, "ParFrame");
            DonutChartPar = NameScopeExtensions.FindByName<global::Telerik.XamarinForms.Chart.DonutSeries>(this, "DonutChartPar");
            PreFrame = NameScopeExtensions.FindByName<global::Xamarin.Forms.Grid>(this, "PreFrame");
            DonutChartPre = NameScopeExtensions.FindByName<global::Telerik.XamarinForms.Chart.DonutSeries>(this, "DonutChartPre");
            ManFrame = NameScopeExtensions.FindByName<global::Xamarin.Forms.Grid>(this, "ManFrame");
            DonutChartMan = NameScopeExtensions.FindByName<global::Telerik.XamarinForms.Chart.DonutSeries>(this, "DonutChartMan");
            AlarFrame = NameScopeExtensions.FindByName<global::Xamarin.Forms.Grid>(this, "AlarFrame");
            DonutChartAlar = NameScopeExtensions.FindByName<global::Telerik.XamarinForms.Chart.DonutSeries>(this, "DonutChartAlar");
            ApaFrame = NameScopeExtensions.FindByName<global::Xamarin.Forms.Grid>(this, "ApaFrame");
            DonutChartApa = NameScopeExtensions.FindByName<global::Telerik.XamarinForms.Chart.DonutSeries>(this, "DonutChartApa");
            LabelPorcentaje = NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "LabelPorcentaje");
            LabelNombre = NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "LabelNombre");
            LabelTiempo = NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "LabelTiempo");
            // GridTEst and GridTPre are each fetched just before the label that shares their
            // suffix, LabelTestimado and LabelTpredicho, so each grid is followed by its label in
            // this list.
            GridTEst = NameScopeExtensions.FindByName<global::Xamarin.Forms.Grid>(this, "GridTEst");
            LabelTestimado = NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "LabelTestimado");
            GridTPre = NameScopeExtensions.FindByName<global::Xamarin.Forms.Grid>(this, "GridTPre");
            LabelTpredicho = NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "LabelTpredicho");
            // Two Image fields, imagenEstadoImage and iconoTermometro, come before the run of
            // Label lookups from LabelNombreMaquina through LabelMantenimiento.
            imagenEstadoImage = NameScopeExtensions.FindByName<global::Xamarin.Forms.Image>(this, "imagenEstadoImage");
            iconoTermometro = NameScopeExtensions.FindByName<global::Xamarin.Forms.Image>(this, "iconoTermometro");
            LabelNombreMaquina = NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "LabelNombreMaquina");
            LabelOF = NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "LabelOF");
            LabelCliente = NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "LabelCliente");
            LabelPieza = NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "LabelPieza");
            LabelOperacion = NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "LabelOperacion");
            LabelContadorEstimado = NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "LabelContadorEstimado");
            LabelnSerie = NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "LabelnSerie");
            LabelOperario = NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "LabelOperario");
            LabelMantenimiento = NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "LabelMantenimiento");
            // panelControl is a StackLayout, while bloqueIconos and most blocks after it are
            // Grids. The three bloque entries that follow are fetched as Image, so code that
            // treats every bloque field as a Grid would not compile.
            panelControl = NameScopeExtensions.FindByName<global::Xamarin.Forms.StackLayout>(this, "panelControl");
            bloqueIconos = NameScopeExtensions.FindByName<global::Xamarin.Forms.Grid>(this, "bloqueIconos");
            bloquePlanificado = NameScopeExtensions.FindByName<global::Xamarin.Forms.Image>(this, "bloquePlanificado");
            bloqueImagenOperacionCamara = NameScopeExtensions.FindByName<global::Xamarin.Forms.Image>(this, "bloqueImagenOperacionCamara");
            bloqueImagenOperacionImagen = NameScopeExtensions.FindByName<global::Xamarin.Forms.Image>(this, "bloqueImagenOperacionImagen");
            bloqueOperacionObservaciones = NameScopeExtensions.FindByName<global::Xamarin.Forms.Grid>(this, "bloqueOperacionObservaciones");
            BloqueAsignarOperaciones = NameScopeExtensions.FindByName<global::Xamarin.Forms.Grid>(this, "BloqueAsignarOperaciones");
            BloqueTerminarPararOperaciones_1linea = NameScopeExtensions.FindByName<global::Xamarin.Forms.Grid>(this, "BloqueTerminarPararOperaciones_1linea");
            PanelTerminarPararAchatarrar = NameScopeExtensions.FindByName<global::Xamarin.Forms.Grid>(this, "PanelTerminarPararAchatarrar");
            BloqueTerminarPararOperaciones_3linea = NameScopeExtensions.FindByName<global::Xamarin.Forms.Grid>(this, "BloqueTerminarPararOperaciones_3linea");
            BloqueTerminarPieza_3linea = NameScopeExtensions.FindByName<global::Xamarin.Forms.Grid>(this, "BloqueTerminarPieza_3linea");
            BloqueAchatarrar_3linea = NameScopeExtensions.FindByName<global::Xamarin.Forms.Grid>(this, "BloqueAchatarrar_3linea");
            // AchatarrarActInd, PreparacionActInd2 and MantenimientoActInd are the three
            // ActivityIndicator fields set here. Each comes in the lookup order shortly after an
            // element whose name shares its Achatarrar, Preparacion or Mantenimiento part.
            AchatarrarActInd = NameScopeExtensions.FindByName<global::Xamarin.Forms.ActivityIndicator>(this, "AchatarrarActInd");
            BloqueSiguiente_Operacion = NameScopeExtensions.FindByName<global::Xamarin.Forms.Grid>(this, "BloqueSiguiente_Operacion");
            BloqueOperacionesPendientes = NameScopeExtensions.FindByName<global::Xamarin.Forms.Grid>(this, "BloqueOperacionesPendientes");
            // paletizado_maquina and siguiente_paletizado use lower-case names joined by
            // underscores. The strings must stay exactly as written to keep matching their x:Name
            // values.
            paletizado_maquina = NameScopeExtensions.FindByName<global::Xamarin.Forms.Grid>(this, "paletizado_maquina");
            siguiente_paletizado = NameScopeExtensions.FindByName<global::Xamarin.Forms.Grid>(this, "siguiente_paletizado");
            PreparacionGrid = NameScopeExtensions.FindByName<global::Xamarin.Forms.Grid>(this, "PreparacionGrid");
            TerminarPreparacionGrid = NameScopeExtensions.FindByName<global::Xamarin.Forms.Grid>(this, "TerminarPreparacionGrid");
            PreparacionActInd2 = NameScopeExtensions.FindByName<global::Xamarin.Forms.ActivityIndicator>(this, "PreparacionActInd2");
            BloqueBonos = NameScopeExtensions.FindByName<global::Xamarin.Forms.Grid>(this, "BloqueBonos");
            BloqueBonosRojo = NameScopeExtensions.FindByName<global::Xamarin.Forms.Grid>(this, "BloqueBonosRojo");
            // lbl_calidad1 is fetched as a Grid even though its name begins with lbl, while
            // lbl_visorPrograma and lbl_altasBajasConsumibles are Labels. The field type follows
            // the type argument, not the prefix.
            bloqueCalidad = NameScopeExtensions.FindByName<global::Xamarin.Forms.Grid>(this, "bloqueCalidad");
            lbl_calidad1 = NameScopeExtensions.FindByName<global::Xamarin.Forms.Grid>(this, "lbl_calidad1");
            bloqueVisorProgramas = NameScopeExtensions.FindByName<global::Xamarin.Forms.Grid>(this, "bloqueVisorProgramas");
            lbl_visorPrograma = NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "lbl_visorPrograma");
            MantenimientoGrid = NameScopeExtensions.FindByName<global::Xamarin.Forms.Grid>(this, "MantenimientoGrid");
            MantenimientoGridTitulo = NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "MantenimientoGridTitulo");
            MantenimientoActInd = NameScopeExtensions.FindByName<global::Xamarin.Forms.ActivityIndicator>(this, "MantenimientoActInd");
            // MantenimientoPDF is fetched as an Image, right after the maintenance indicator.
            MantenimientoPDF = NameScopeExtensions.FindByName<global::Xamarin.Forms.Image>(this, "MantenimientoPDF");
            bloqueHerramientasAltasBajas = NameScopeExtensions.FindByName<global::Xamarin.Forms.Grid>(this, "bloqueHerramientasAltasBajas");
            lbl_altasBajasConsumibles = NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "lbl_altasBajasConsumibles");
            RoturaHerramientaGrid = NameScopeExtensions.FindByName<global::Xamarin.Forms.Grid>(this, "RoturaHerramientaGrid");
            CambioPlacaGrid = NameScopeExtensions.FindByName<global::Xamarin.Forms.Grid>(this, "CambioPlacaGrid");
            // Twelve RadButton lookups follow, from Manuales_Menu_button to
            // CerrarSesion_Menu_button, and all of them share the _Menu_button suffix.
            Manuales_Menu_button = NameScopeExtensions.FindByName<global::Telerik.XamarinForms.Input.RadButton>(this, "Manuales_Menu_button");
            Alarmas_Menu_button = NameScopeExtensions.FindByName<global::Telerik.XamarinForms.Input.RadButton>(this, "Alarmas_Menu_button");
            Mantenimientos_Menu_button = NameScopeExtensions.FindByName<global::Telerik.XamarinForms.Input.RadButton>(this, "Mantenimientos_Menu_button");
            Validador_Menu_button = NameScopeExtensions.FindByName<global::Telerik.XamarinForms.Input.RadButton>(this, "Validador_Menu_button");
            Procesos_Menu_button = NameScopeExtensions.FindByName<global::Telerik.XamarinForms.Input.RadButton>(this, "Procesos_Menu_button");
            FueraTaller_Menu_button = NameScopeExtensions.FindByName<global::Telerik.XamarinForms.Input.RadButton>(this, "FueraTaller_Menu_button");
            Notas_Menu_button = NameScopeExtensions.FindByName<global::Telerik.XamarinForms.Input.RadButton>(this, "Notas_Menu_button");
            Incidencias_Menu_button = NameScopeExtensions.FindByName<global::Telerik.XamarinForms.Input.RadButton>(this, "Incidencias_Menu_button");
            GestorDocumental_Menu_button = NameScopeExtensions.FindByName<global::Telerik.XamarinForms.Input.RadButton>(this, "GestorDocumental_Menu_button");
            LecturaEscritura_Menu_button = NameScopeExtensions.FindByName<global::Telerik.XamarinForms.Input.RadButton>(this, "LecturaEscritura_Menu_button");
            Ajustes_Menu_button = NameScopeExtensions.FindByName<global::Telerik.XamarinForms.Input.RadButton>(this, "Ajustes_Menu_button");
            CerrarSesion_Menu_button = NameScopeExtensions.FindByName<global::Telerik.XamarinForms.Input.RadButton>(this, "CerrarSesion_Menu_button");
            // FotoslistView is looked up as a CollectionView despite the listView in its name, so
            // only CollectionView members are reachable through this field.
            FotoslistView = NameScopeExtensions.FindByName<global::Xamarin.Forms.CollectionView>(this, "FotoslistView");
            // The observation popup is a Telerik RadPopup. contentContainer_observaciones,
            // observacion and Btn_salir are fetched right after it, in that order.
            PopUpObservacion = NameScopeExtensions.FindByName<global::Telerik.XamarinForms.Primitives.RadPopup>(this, "PopUpObservacion");
            contentContainer_observaciones = NameScopeExtensions.FindByName<global::Xamarin.Forms.Grid>(this, "contentContainer_observaciones");
            observacion = NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "observacion");
            Btn_salir = NameScopeExtensions.FindByName<global::Telerik.XamarinForms.Input.RadButton>(this, "Btn_salir");
            // PopUpCargaStack is the last lookup. Once it is assigned, every named element this
            // method handles is reachable through its field.
            PopUpCargaStack = NameScopeExtensions.FindByName<global::Xamarin.Forms.StackLayout>(this, "PopUpCargaStack");
        }
    }
}
