#pragma warning disable 1591
using Xamarin.Forms;

namespace FendaFen.Portable {
    
    
    [Xamarin.Forms.Xaml.XamlFilePathAttribute("Validador.xaml")]
    public partial class Validador : global::Xamarin.Forms.ContentPage {
        
        /// <summary>
        /// Fills every element field of the page in one pass. Any code that reads these fields
        /// before this method has run sees their default null values.
        /// </summary>
        private void __InitComponentRuntime() {
            // Parses the markup tied to the Validador type and applies it to this instance. This
            // sets the page content and registers each x:Name. The lookups below depend on that,
            // so this call has to stay first.
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(Validador));
            // Each lookup searches the page's name scope by the exact string and returns it as the
            // requested type. The string and the type must match the element declared in the
            // markup, or the field is not filled as intended.
            container = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Grid>(this, "container");
            // The side drawer and the menu buttons found below are looked up by name like any
            // other element. Their nesting in the markup doesn't change how they are found.
            Drawer = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Telerik.XamarinForms.Primitives.RadSideDrawer>(this, "Drawer");
            test_Menu_button = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Telerik.XamarinForms.Input.RadButton>(this, "test_Menu_button");
            ImageCalendario = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Grid>(this, "ImageCalendario");
            ImageHolder = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Grid>(this, "ImageHolder");
            // gridValidador and its columnaParte column are separate lookups. The column is
            // reached by its own name, not through the grid's column collection.
            gridValidador = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Telerik.XamarinForms.DataGrid.RadDataGrid>(this, "gridValidador");
            columnaParte = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Telerik.XamarinForms.DataGrid.DataGridTextColumn>(this, "columnaParte");
            CalendarFrame = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.StackLayout>(this, "CalendarFrame");
            calendario = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Telerik.XamarinForms.Input.RadCalendar>(this, "calendario");
            Turnos_Menu_button = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Telerik.XamarinForms.Input.RadButton>(this, "Turnos_Menu_button");
            Maquina_Menu_button = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Telerik.XamarinForms.Input.RadButton>(this, "Maquina_Menu_button");
            Manuales_Menu_button = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Telerik.XamarinForms.Input.RadButton>(this, "Manuales_Menu_button");
            Alarmas_Menu_button = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Telerik.XamarinForms.Input.RadButton>(this, "Alarmas_Menu_button");
            Mantenimientos_Menu_button = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Telerik.XamarinForms.Input.RadButton>(this, "Mantenimientos_Menu_button");
            Procesos_Menu_button = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Telerik.XamarinForms.Input.RadButton>(this, "Procesos_Menu_button");
            Notas_Menu_button = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Telerik.XamarinForms.Input.RadButton>(this, "Notas_Menu_button");
            Maquinas_Menu_button = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Telerik.XamarinForms.Input.RadButton>(this, "Maquinas_Menu_button");
            LecturaEscritura_Menu_button = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Telerik.XamarinForms.Input.RadButton>(this, "LecturaEscritura_Menu_button");
            Ajustes_Menu_button = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Telerik.XamarinForms.Input.RadButton>(this, "Ajustes_Menu_button");
            CerrarSesion_Menu_button = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Telerik.XamarinForms.Input.RadButton>(this, "CerrarSesion_Menu_button");
            // PopUpEditar and the pickers, date pickers and editors that follow are resolved at
            // page load like all the other elements, not when the popup opens.
            PopUpEditar = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Telerik.XamarinForms.Primitives.RadPopup>(this, "PopUpEditar");
            row1 = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Grid>(this, "row1");
            comboTipo = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Telerik.XamarinForms.Input.RadListPicker>(this, "comboTipo");
            comboPerdidas = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Telerik.XamarinForms.Input.RadListPicker>(this, "comboPerdidas");
            Rdtp_fechaIni = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Telerik.XamarinForms.Input.RadDateTimePicker>(this, "Rdtp_fechaIni");
            Rdtp_fechaFin = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Telerik.XamarinForms.Input.RadDateTimePicker>(this, "Rdtp_fechaFin");
            row2 = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Grid>(this, "row2");
            comboProyectos = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Telerik.XamarinForms.Input.RadListPicker>(this, "comboProyectos");
            comboPiezas = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Telerik.XamarinForms.Input.RadListPicker>(this, "comboPiezas");
            comboPartes = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Telerik.XamarinForms.Input.RadListPicker>(this, "comboPartes");
            comboProgramas = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Telerik.XamarinForms.Input.RadListPicker>(this, "comboProgramas");
            row2_2 = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Grid>(this, "row2_2");
            comboNseries = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Telerik.XamarinForms.Input.RadListPicker>(this, "comboNseries");
            ntry_nuevonSerie = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Telerik.XamarinForms.Input.RadEntry>(this, "ntry_nuevonSerie");
            num_CantidadLote = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Telerik.XamarinForms.Input.RadNumericInput>(this, "num_CantidadLote");
            row3 = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Grid>(this, "row3");
            comboOperario = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Telerik.XamarinForms.Input.RadListPicker>(this, "comboOperario");
            row4 = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Grid>(this, "row4");
            edt_Descripcion = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Editor>(this, "edt_Descripcion");
            row5 = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Grid>(this, "row5");
            edt_Observacion = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Editor>(this, "edt_Observacion");
            // The date-range popup and the loading popup are looked up the same way as the edit
            // popup, so all three exist as fields from the start.
            PopUpSeleccionarEntreFechas = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Telerik.XamarinForms.Primitives.RadPopup>(this, "PopUpSeleccionarEntreFechas");
            timePicker_Ini = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Telerik.XamarinForms.Input.RadDateTimePicker>(this, "timePicker_Ini");
            timePicker_Fin = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Telerik.XamarinForms.Input.RadDateTimePicker>(this, "timePicker_Fin");
            PopUpCargaStack = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.StackLayout>(this, "PopUpCargaStack");
            PopUpCarga = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Telerik.XamarinForms.Primitives.RadPopup>(this, "PopUpCarga");
        }
        
        // Grid cell with the row's selection checkbox.
        internal static global::Xamarin.Forms.DataTemplate CrearPlantillaSeleccionado() {
            // The lambda runs once for each cell the grid creates. Each row therefore gets its own
            // CheckBox rather than sharing one instance.
            return new global::Xamarin.Forms.DataTemplate(() => {
                var casilla = new global::Xamarin.Forms.CheckBox {
                    HorizontalOptions = global::Xamarin.Forms.LayoutOptions.Start,
                    Color = global::Xamarin.Forms.Color.White,
                };
                // The path resolves against the cell's binding context, the row item. Because the
                // binding is TwoWay, ticking the box writes true into that row's seleccionado
                // value, so the selection lives in the data and not in the control.
                casilla.SetBinding(global::Xamarin.Forms.CheckBox.IsCheckedProperty, "seleccionado", global::Xamarin.Forms.BindingMode.TwoWay);
                return casilla;
            });
        }
        
        // Grid cell with a colored square taken from the row.
        internal static global::Xamarin.Forms.DataTemplate CrearPlantillaColorFila() {
            // Like the other factories, this makes a new square for each cell on each use of the
            // template.
            return new global::Xamarin.Forms.DataTemplate(() => {
                var cuadro = new global::Xamarin.Forms.BoxView {
                    // The 25-by-25 size plus a 5-unit margin on every side gives each square a
                    // 35-by-35 footprint in the cell.
                    HeightRequest = 25d,
                    WidthRequest = 25d,
                    Margin = new global::Xamarin.Forms.Thickness(5d),
                };
                // The square's colour comes from the row's backgroundColor property, so changing
                // that property on the item recolours its cell.
                cuadro.SetBinding(global::Xamarin.Forms.VisualElement.BackgroundColorProperty, "backgroundColor", global::Xamarin.Forms.BindingMode.TwoWay);
                return cuadro;
            });
        }
        
        // Grid cell with the read-only validated checkbox.
        internal static global::Xamarin.Forms.DataTemplate CrearPlantillaValidado() {
            // Builds a display-only view of the row's validated state, unlike the editable
            // selection template.
            return new global::Xamarin.Forms.DataTemplate(() => {
                var casilla = new global::Xamarin.Forms.CheckBox {
                    // With the box disabled, the user cannot toggle it. The checkmark changes only
                    // when the row's validado value changes.
                    IsEnabled = false,
                    HorizontalOptions = global::Xamarin.Forms.LayoutOptions.Center,
                    Color = global::Xamarin.Forms.Color.White,
                };
                // The binding is TwoWay, but the control is disabled, so taps don't flip it. In
                // practice the flow is from the row to the box.
                casilla.SetBinding(global::Xamarin.Forms.CheckBox.IsCheckedProperty, "validado", global::Xamarin.Forms.BindingMode.TwoWay);
                return casilla;
            });
        }
        
        // Centered white label bound to the given path ("Text", "text" or "nSerie").
        internal static global::Xamarin.Forms.DataTemplate CrearPlantillaEtiqueta(string ruta) {
            // The path is captured by the lambda. For example, CrearPlantillaEtiqueta("nSerie")
            // gives a template whose labels each show their own row's nSerie value.
            return new global::Xamarin.Forms.DataTemplate(() => {
                var etiqueta = new global::Xamarin.Forms.Label {
                    HorizontalTextAlignment = global::Xamarin.Forms.TextAlignment.Center,
                    VerticalTextAlignment = global::Xamarin.Forms.TextAlignment.Center,
                    TextColor = global::Xamarin.Forms.Color.White,
                };
                // No mode is passed, so the Text property's default binding mode applies. The path
                // is not checked here; a path the row item lacks simply leaves the label without
                // bound text.
                etiqueta.SetBinding(global::Xamarin.Forms.Label.TextProperty, ruta);
                return etiqueta;
            });
        }
    }
}

#pragma warning restore 1591
