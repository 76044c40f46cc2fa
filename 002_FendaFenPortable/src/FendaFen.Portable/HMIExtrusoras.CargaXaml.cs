/*
 * Builds the HMIExtrusoras page's visual tree from its XAML markup at run time, then binds the
 * page's named fields to the elements that markup declared, so the rest of the partial class can
 * use those controls directly. The one method first calls LoadFromXaml, which creates the elements
 * and registers their x:Name values in the page's name scope. Only after that does it resolve each
 * name with FindByName. The fields hold these references only once this method has run. The
 * controls include Xamarin.Forms labels, grids, frames, images and a row definition pair, along
 * with Telerik drawer, button, chart series, gauge and list view controls.
 */
namespace FendaFen.Portable {
	using Xamarin.Forms;
	using Xamarin.Forms.Xaml;
	
	
	public partial class HMIExtrusoras : global::Xamarin.Forms.ContentPage {
		
		/// <summary>
		/// Takes no arguments and returns nothing. Its whole effect is on the page's content and on
		/// the fields assigned below, so it has to run before any code reads them.
		/// </summary>
		private void __InitComponentRuntime() {
			// Must come first. The typeof argument tells the loader which type's XAML to read, and
			// the load both sets the page's content and fills the name scope that every FindByName
			// call below searches. If a lookup were moved above this line, it would search a scope
			// that has not been filled yet.
			global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(HMIExtrusoras));
			// Each lookup passes the field's own name as a string literal. If an x:Name in the
			// markup is renamed, the matching string here has to be changed by hand, because the
			// compiler does not check these strings. The generic argument gives the control type
			// the field expects, here the Telerik side drawer.
			Drawer = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Telerik.XamarinForms.Primitives.RadSideDrawer>(this, "Drawer");
			back_button = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Telerik.XamarinForms.Input.RadButton>(this, "back_button");
			NombreOperario = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "NombreOperario");
			// ImageHolder and BotonFrame are looked up as their containers, a Grid and a Frame,
			// not as the images inside them. Code can therefore change the layout or appearance of
			// those containers separately from imagenEstadoImage and iconoTermometro.
			ImageHolder = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Grid>(this, "ImageHolder");
			BotonFrame = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Frame>(this, "BotonFrame");
			imagenEstadoImage = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Image>(this, "imagenEstadoImage");
			iconoTermometro = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Image>(this, "iconoTermometro");
			LabelPorcentaje = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "LabelPorcentaje");
			LabelNombre = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "LabelNombre");
			LabelTiempo = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "LabelTiempo");
			// Grids such as GridTEst and GridTPre are fetched as fields of their own, next to the
			// labels LabelTestimado and LabelTpredicho. This gives code a separate reference to
			// each grid as well as to each label.
			GridTEst = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Grid>(this, "GridTEst");
			LabelTestimado = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "LabelTestimado");
			GridTPre = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Grid>(this, "GridTPre");
			LabelTpredicho = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "LabelTpredicho");
			// The next twelve lines pair a Frame with a Telerik DonutSeries six times, once for
			// each suffix: Eje, Par, Pre, Man, Alar and Apa. What is looked up is the series, not
			// an enclosing chart control, so these fields give access to the series objects
			// themselves.
			EjeFrame = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Frame>(this, "EjeFrame");
			DonutChartEje = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Telerik.XamarinForms.Chart.DonutSeries>(this, "DonutChartEje");
			ParFrame = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Frame>(this, "ParFrame");
			DonutChartPar = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Telerik.XamarinForms.Chart.DonutSeries>(this, "DonutChartPar");
			PreFrame = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Frame>(this, "PreFrame");
			DonutChartPre = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Telerik.XamarinForms.Chart.DonutSeries>(this, "DonutChartPre");
			ManFrame = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Frame>(this, "ManFrame");
			DonutChartMan = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Telerik.XamarinForms.Chart.DonutSeries>(this, "DonutChartMan");
			AlarFrame = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Frame>(this, "AlarFrame");
			DonutChartAlar = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Telerik.XamarinForms.Chart.DonutSeries>(this, "DonutChartAlar");
			ApaFrame = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Frame>(this, "ApaFrame");
			DonutChartApa = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Telerik.XamarinForms.Chart.DonutSeries>(this, "DonutChartApa");
			LabelNombreMaquina = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "LabelNombreMaquina");
			// RowDefinition objects are not visual elements, but they can still carry an x:Name,
			// and that makes them reachable through the same name scope. With Row4 and Row5 held
			// as fields, code can read or set those rows' Height at run time.
			Row4 = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.RowDefinition>(this, "Row4");
			Row5 = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.RowDefinition>(this, "Row5");
			LabelOF = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "LabelOF");
			LabelCliente = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "LabelCliente");
			LabelPieza = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "LabelPieza");
			LabelOperacion = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "LabelOperacion");
			// confirmadasGrid and GridContadorEstimado are resolved as Grid fields next to the
			// labels that follow them. The counter labels and the grids are separate references.
			confirmadasGrid = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Grid>(this, "confirmadasGrid");
			LabelConfirmadas = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "LabelConfirmadas");
			GridContadorEstimado = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Grid>(this, "GridContadorEstimado");
			LabelContadorEstimado = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "LabelContadorEstimado");
			LabelContadorTotalConfirmadas = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "LabelContadorTotalConfirmadas");
			LabelnSerie = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "LabelnSerie");
			LabelOperario = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "LabelOperario");
			LabelMantenimiento = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "LabelMantenimiento");
			label_AnchoLamina = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "label_AnchoLamina");
			label_PresionFiltros = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "label_PresionFiltros");
			label_InfoControlEspesores = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "label_InfoControlEspesores");
			label_RendimientoSopladores = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "label_RendimientoSopladores");
			// Four gauge groups follow, for tempAnilloEntrada, tempIBCEntrada, tempRodilloCalandra
			// and tempRodilloHalador. Each group is resolved as the same five parts in the same
			// order: a RadRadialGauge, a GaugeLinearAxis, two GaugeBarIndicator objects and a
			// Label. For example, the second group is Grafico_, Axis_, EjeValor_, Valor_ and
			// TextValor_, each followed by tempIBCEntrada. A new gauge added to the markup needs
			// all five lookups to keep the field sets parallel.
			Grafico_tempAnilloEntrada = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Telerik.XamarinForms.DataVisualization.Gauges.RadRadialGauge>(this, "Grafico_tempAnilloEntrada");
			Axis_tempAnilloEntrada = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Telerik.XamarinForms.DataVisualization.Gauges.GaugeLinearAxis>(this, "Axis_tempAnilloEntrada");
			EjeValor_tempAnilloEntrada = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Telerik.XamarinForms.DataVisualization.Gauges.GaugeBarIndicator>(this, "EjeValor_tempAnilloEntrada");
			Valor_tempAnilloEntrada = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Telerik.XamarinForms.DataVisualization.Gauges.GaugeBarIndicator>(this, "Valor_tempAnilloEntrada");
			TextValor_tempAnilloEntrada = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "TextValor_tempAnilloEntrada");
			Grafico_tempIBCEntrada = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Telerik.XamarinForms.DataVisualization.Gauges.RadRadialGauge>(this, "Grafico_tempIBCEntrada");
			Axis_tempIBCEntrada = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Telerik.XamarinForms.DataVisualization.Gauges.GaugeLinearAxis>(this, "Axis_tempIBCEntrada");
			EjeValor_tempIBCEntrada = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Telerik.XamarinForms.DataVisualization.Gauges.GaugeBarIndicator>(this, "EjeValor_tempIBCEntrada");
			Valor_tempIBCEntrada = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Telerik.XamarinForms.DataVisualization.Gauges.GaugeBarIndicator>(this, "Valor_tempIBCEntrada");
			TextValor_tempIBCEntrada = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "TextValor_tempIBCEntrada");
			Grafico_tempRodilloCalandra = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Telerik.XamarinForms.DataVisualization.Gauges.RadRadialGauge>(this, "Grafico_tempRodilloCalandra");
			Axis_tempRodilloCalandra = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Telerik.XamarinForms.DataVisualization.Gauges.GaugeLinearAxis>(this, "Axis_tempRodilloCalandra");
			EjeValor_tempRodilloCalandra = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Telerik.XamarinForms.DataVisualization.Gauges.GaugeBarIndicator>(this, "EjeValor_tempRodilloCalandra");
			Valor_tempRodilloCalandra = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Telerik.XamarinForms.DataVisualization.Gauges.GaugeBarIndicator>(this, "Valor_tempRodilloCalandra");
			TextValor_tempRodilloCalandra = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "TextValor_tempRodilloCalandra");
			Grafico_tempRodilloHalador = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Telerik.XamarinForms.DataVisualization.Gauges.RadRadialGauge>(this, "Grafico_tempRodilloHalador");
			Axis_tempRodilloHalador = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Telerik.XamarinForms.DataVisualization.Gauges.GaugeLinearAxis>(this, "Axis_tempRodilloHalador");
			EjeValor_tempRodilloHalador = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Telerik.XamarinForms.DataVisualization.Gauges.GaugeBarIndicator>(this, "EjeValor_tempRodilloHalador");
			Valor_tempRodilloHalador = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Telerik.XamarinForms.DataVisualization.Gauges.GaugeBarIndicator>(this, "Valor_tempRodilloHalador");
			TextValor_tempRodilloHalador = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "TextValor_tempRodilloHalador");
			// The last lookup fetches the Telerik RadListView named CapasListView. Like every
			// field above it, it is only set once LoadFromXaml has filled the page's name scope.
			CapasListView = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Telerik.XamarinForms.DataControls.RadListView>(this, "CapasListView");
		}
	}
}
