/*
 * Builds, in code, the list row that shows one characteristic value of a part: a rounded RadBorder
 * around a 14-column Grid whose children bind to the row item and, for some column widths and
 * visibilities, to the page element named main. CrearCeldaValores looks up styles and converters
 * through BuscarRecurso, registers named children in a NameScope attached to the new cell, and
 * wires editors and buttons to the page's handlers ValueChangeCheck, FocusOutCheck,
 * combobox_Change1, Btn_Si_Clicked and Btn_No_Clicked. Flags on the item choose which editor
 * column 10 shows, tint the row's background and dim the row. A tap on the photo column runs a
 * command taken from the list's BindingContext. The page elements main and RadList_ValoresPieza1
 * are looked up once on each call, so they must already exist when a cell is built.
 */
using FendaFen.Portable.Idiomas;
using FendaFen.Portable.ViewModels.Calidad;
using Plugin.LocalNotifications;
using System;
using System.Collections.Generic;
using Telerik.XamarinForms.DataControls.ListView;
using Telerik.XamarinForms.Input;
using Telerik.XamarinForms.Primitives;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace FendaFen.Portable
{
    public partial class CalidadTiempo : ContentPage
    {

        /// <summary>
        /// These events are static, so the type holds their subscribers rather than any page
        /// instance, and a subscriber stays attached until it removes itself. Neither event is
        /// raised in the code below.
        /// </summary>
        public static event EventHandler Handle_Notification_Button_Click_Si;
        public static event EventHandler Handle_Notification_Button_Click_No;

        /// <summary>
        /// Resolves a key from the page's own Resources first and then from the application's, so a
        /// page entry wins over an application entry with the same key. Returns null when neither
        /// dictionary has the key, and the casts to Style and IValueConverter then pass that null
        /// on. A key that holds some other type throws InvalidCastException at the caller's cast.
        /// </summary>
        private object BuscarRecurso(string clave)
        {
            if (Resources != null && Resources.TryGetValue(clave, out object valor))
                return valor;
            // Application.Current is checked for null before its dictionary is read.
            if (Application.Current != null && Application.Current.Resources.TryGetValue(clave, out valor))
                return valor;
            return null;
        }

        // Row of the characteristics list: measured value, tolerances, tool serial and actions
        private object CrearCeldaValores()
        {
            // Each call makes its own scope and attaches it to its own cell. The fixed names
            // below, such as id, Btn_Si and Label_Valor_Value, therefore resolve per row, and
            // several realized cells never collide on a name.
            var nameScope = new NameScope();

            // Registers the element under nombre in this cell's scope, and copies the name into
            // StyleId only while StyleId is null, so an earlier StyleId is kept. Registering a
            // name twice in one scope throws, so each name may appear only once per call.
            void RegistrarNombre(Element elemento, string nombre)
            {
                ((INameScope)nameScope).RegisterName(nombre, elemento);
                if (elemento.StyleId == null)
                    elemento.StyleId = nombre;
            }

            // Found once and captured as the Source of several bindings. Column widths and the
            // tool, piece-count and importance visibilities therefore follow main's
            // BindingContext, not the row item.
            var main = this.FindByName<Element>("main");
            var listaValores = this.FindByName<Element>("RadList_ValoresPieza1");
            // Looked up once here and shared by all four bound column widths.
            var convertirColumnas = (IValueConverter)BuscarRecurso("convertirGridLengthColumnas");

            // Builds a column whose Width is bound to a path on main and passed through
            // convertirColumnas, so the converter derives the width from a page-level value. It is
            // used for columns 6 to 9.
            ColumnDefinition ColumnaEnlazada(string ruta)
            {
                var columna = new ColumnDefinition();
                columna.SetBinding(ColumnDefinition.WidthProperty, new Binding(ruta, converter: convertirColumnas, source: main));
                return columna;
            }

            // Creates a vertically centred Label in the given column with the shared list style,
            // its Text bound to ruta on the row item. Callers add names, spans or extra bindings
            // afterwards.
            Label CrearEtiquetaValor(int columna, LayoutOptions horizontal, string ruta)
            {
                var etiqueta = new Label
                {
                    HorizontalOptions = horizontal,
                    Style = (Style)BuscarRecurso("valores-listado_key"),
                    StyleClass = new List<string> { "valores-listado" },
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(etiqueta, columna);
                etiqueta.SetBinding(Label.TextProperty, new Binding(ruta));
                return etiqueta;
            }

            // The scope is attached before any child exists, so the RegistrarNombre calls below
            // fill the scope this cell already carries.
            var celda = new ListViewTemplateCell();
            NameScope.SetNameScope(celda, nameScope);

            var borde = new RadBorder
            {
                Margin = new Thickness(5, 0, 5, 5),
                BackgroundColor = Color.FromHex("#232C3D"),
                BorderThickness = new Thickness(0),
                CornerRadius = new Thickness(10)
            };

            // Column layout: 0 holds the id and critical icon, 1-2 the measured value, 3 the
            // nominal value, 4 and 5 the tolerances, 6 the tool, 7 the tool serial, 8 the pieces
            // to check, 9 the importance, 10 the input editor, 11 the decimals switch, 12 the
            // document icon and 13 the photo. The ten fixed star weights add up to 75. If the four
            // bound columns take no width, column 1 at 10 stars gets 10/75 of the grid's width.
            var grid = new Grid { StyleClass = new List<string> { "valores-listado-cont" } };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(8, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(7, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(8, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(8, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(ColumnaEnlazada("BindingContext.UtillajeVisible_Tab1"));
            grid.ColumnDefinitions.Add(ColumnaEnlazada("BindingContext.NSerieUtillajeVisible_Tab1"));
            grid.ColumnDefinitions.Add(ColumnaEnlazada("BindingContext.CantPiezasRevisarVisible"));
            grid.ColumnDefinitions.Add(ColumnaEnlazada("BindingContext.ImportanciaCaracteristicaVisible"));
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(7, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(7, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) });

            // When the item's EsCotaActual matches False, the whole grid is dimmed to 0.6 opacity
            // and its IsEnabled is set to false.
            var cotaNoActual = new DataTrigger(typeof(Grid))
            {
                Binding = new Binding("EsCotaActual"),
                Value = "False"
            };
            cotaNoActual.Setters.Add(new Setter { Property = VisualElement.OpacityProperty, Value = 0.6 });
            cotaNoActual.Setters.Add(new Setter { Property = VisualElement.IsEnabledProperty, Value = false });
            grid.Triggers.Add(cotaNoActual);

            // Both colour overlays span all 14 columns and are added before every other child, so
            // they sit behind the content. The orange overlay is added later, so when pintarRojo
            // and pintarNaranja are both true, orange covers red.
            var fondoRojo = new Grid { BackgroundColor = Color.FromHex("#F35049") };
            Grid.SetColumnSpan(fondoRojo, 14);
            fondoRojo.SetBinding(VisualElement.IsVisibleProperty, new Binding("pintarRojo"));
            grid.Children.Add(fondoRojo);

            var fondoNaranja = new Grid { BackgroundColor = Color.FromHex("#EE8625") };
            Grid.SetColumnSpan(fondoNaranja, 14);
            fondoNaranja.SetBinding(VisualElement.IsVisibleProperty, new Binding("pintarNaranja"));
            grid.Children.Add(fondoNaranja);

            // This label is never shown. It keeps the row's idOFs_Operaciones_Valor inside the
            // cell under the name id, where it can be read through the cell's name scope.
            var id = new Label { IsVisible = false };
            Grid.SetColumn(id, 0);
            id.SetBinding(Label.TextProperty, new Binding("idOFs_Operaciones_Valor"));
            RegistrarNombre(id, "id");
            grid.Children.Add(id);

            // The warning icon is visible only while the item's critico is true. It shares column
            // 0 with the hidden id label and is registered under the name Label_Id_Value.
            var imagenCritico = new Image
            {
                HorizontalOptions = LayoutOptions.Center,
                Source = "exclamation.png",
                Style = (Style)BuscarRecurso("iconos-grid"),
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(imagenCritico, 0);
            imagenCritico.SetBinding(VisualElement.IsVisibleProperty, new Binding("critico"));
            RegistrarNombre(imagenCritico, "Label_Id_Value");
            grid.Children.Add(imagenCritico);

            // The value spans columns 1 and 2, so it overlaps the panel placed in column 2.
            var etiquetaValor = CrearEtiquetaValor(1, LayoutOptions.Start, "valor");
            Grid.SetColumnSpan(etiquetaValor, 2);
            etiquetaValor.HorizontalTextAlignment = TextAlignment.Start;
            RegistrarNombre(etiquetaValor, "Label_Valor_Value");
            grid.Children.Add(etiquetaValor);

            // The panel starts hidden and gets no children or bindings here, so nothing shows in
            // column 2 from it.
            var panelOculto = new StackLayout
            {
                IsVisible = false,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(panelOculto, 2);
            grid.Children.Add(panelOculto);

            var etiquetaValorNominal = CrearEtiquetaValor(3, LayoutOptions.End, "valorNominal");
            RegistrarNombre(etiquetaValorNominal, "Label_ValorNominal_Value");
            grid.Children.Add(etiquetaValorNominal);

            var etiquetaToleranciaMin = CrearEtiquetaValor(4, LayoutOptions.End, "toleranciaMin");
            RegistrarNombre(etiquetaToleranciaMin, "Label_ToleranciaMin_Value");
            grid.Children.Add(etiquetaToleranciaMin);

            var etiquetaToleranciaMax = CrearEtiquetaValor(5, LayoutOptions.End, "toleranciaMax");
            RegistrarNombre(etiquetaToleranciaMax, "Label_ToleranciaMax_Value");
            grid.Children.Add(etiquetaToleranciaMax);

            // The label's visibility follows the UtillajeVisible_Tab1 flag on main, the same path
            // that drives column 6's width.
            var etiquetaUtillaje = CrearEtiquetaValor(6, LayoutOptions.Center, "utillajeNombre");
            etiquetaUtillaje.SetBinding(VisualElement.IsVisibleProperty, new Binding("BindingContext.UtillajeVisible_Tab1", source: main));
            RegistrarNombre(etiquetaUtillaje, "Label_Utillaje_Value");
            grid.Children.Add(etiquetaUtillaje);

            // The tool-serial picker lists the item's serieUtillaje and shows each entry's nSerie.
            // It keeps selectedIndex in sync in both directions and calls combobox_Change1 when
            // the selection changes. Its visibility follows the row's mostrarUtillaje, while
            // column 7's width follows NSerieUtillajeVisible_Tab1 on main.
            var comboSerieUtillaje = new RadComboBox
            {
                BackgroundColor = Color.FromHex("#22000000"),
                DisplayMemberPath = "nSerie",
                DropDownBackgroundColor = Color.FromHex("#1B2531"),
                IsClearButtonVisible = false,
                Style = (Style)BuscarRecurso("valores-listado_key_combo"),
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(comboSerieUtillaje, 7);
            comboSerieUtillaje.SetBinding(VisualElement.IsVisibleProperty, new Binding("mostrarUtillaje"));
            comboSerieUtillaje.SetBinding(RadComboBox.ItemsSourceProperty, new Binding("serieUtillaje"));
            comboSerieUtillaje.SetBinding(RadComboBox.SelectedIndexProperty, new Binding("selectedIndex", BindingMode.TwoWay));
            comboSerieUtillaje.SelectionChanged += combobox_Change1;
            // The selection mode is set as a fixed value, not a binding, so every row allows a
            // single selected serial.
            comboSerieUtillaje.SetValue(RadComboBox.SelectionModeProperty, ComboBoxSelectionMode.Single);
            comboSerieUtillaje.ItemTemplate = new DataTemplate(CrearPlantillaSerieUtillaje);
            comboSerieUtillaje.SelectedItemTemplate = new DataTemplate(CrearPlantillaSerieUtillajeSeleccionada);
            grid.Children.Add(comboSerieUtillaje);

            // Both this label's visibility and column 8's width follow CantPiezasRevisarVisible on
            // main.
            var etiquetaCantPiezas = CrearEtiquetaValor(8, LayoutOptions.Center, "cantPiezasRevisar");
            etiquetaCantPiezas.SetBinding(VisualElement.IsVisibleProperty, new Binding("BindingContext.CantPiezasRevisarVisible", source: main));
            RegistrarNombre(etiquetaCantPiezas, "Label_CantPiezasRevisar_Value");
            grid.Children.Add(etiquetaCantPiezas);

            // Both this label's visibility and column 9's width follow
            // ImportanciaCaracteristicaVisible on main.
            var etiquetaImportancia = CrearEtiquetaValor(9, LayoutOptions.Center, "importanciaCaracteristica");
            etiquetaImportancia.SetBinding(VisualElement.IsVisibleProperty, new Binding("BindingContext.ImportanciaCaracteristicaVisible", source: main));
            RegistrarNombre(etiquetaImportancia, "Label_ImportanciaCaracteristica_Value");
            grid.Children.Add(etiquetaImportancia);

            // The numeric editor is shown when tipoValorNumerico is true and enabled through
            // esFuncionEnabled. ValueChangeCheck runs on every text change and FocusOutCheck runs
            // when the field loses focus.
            var entradaNumerica = new RadEntry
            {
                Margin = new Thickness(5),
                BackgroundColor = Color.FromHex("#33000000"),
                BorderStyle = (Telerik.XamarinForms.Input.BorderStyle)BuscarRecurso("border-entry_key"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                Style = (Style)BuscarRecurso("valores-listado_key_entry"),
                TextColor = Color.White,
                StyleClass = new List<string> { "lista1" },
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(entradaNumerica, 10);
            entradaNumerica.SetBinding(VisualElement.IsEnabledProperty, new Binding("esFuncionEnabled"));
            entradaNumerica.SetBinding(VisualElement.IsVisibleProperty, new Binding("tipoValorNumerico"));
            entradaNumerica.SetValue(RadEntry.KeyboardProperty, Keyboard.Numeric);
            entradaNumerica.SetBinding(RadEntry.TextProperty, new Binding("Medicion"));
            entradaNumerica.TextChanged += ValueChangeCheck;
            entradaNumerica.Unfocused += FocusOutCheck;
            // While the item's desdeMaquina matches true, this trigger sets the editor's IsEnabled
            // to false.
            var numericaDesdeMaquina = new DataTrigger(typeof(RadEntry))
            {
                Binding = new Binding("desdeMaquina"),
                Value = "true"
            };
            numericaDesdeMaquina.Setters.Add(new Setter { Property = VisualElement.IsEnabledProperty, Value = false });
            entradaNumerica.Triggers.Add(numericaDesdeMaquina);
            grid.Children.Add(entradaNumerica);

            // The text editor also sits in column 10 and is shown when tipoValorTexto is true. It
            // binds the same Medicion with an explicit two-way binding and hooks no change or
            // focus handler.
            var entradaTexto = new RadEntry
            {
                BackgroundColor = Color.FromHex("#33000000"),
                Margin = new Thickness(5),
                BorderStyle = (Telerik.XamarinForms.Input.BorderStyle)BuscarRecurso("border-entry_key"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                Style = (Style)BuscarRecurso("valores-listado_key_entry"),
                StyleClass = new List<string> { "lista2" },
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(entradaTexto, 10);
            entradaTexto.SetBinding(VisualElement.IsEnabledProperty, new Binding("esFuncionEnabled"));
            entradaTexto.SetBinding(VisualElement.IsVisibleProperty, new Binding("tipoValorTexto"));
            entradaTexto.SetValue(RadEntry.KeyboardProperty, Keyboard.Text);
            entradaTexto.SetBinding(RadEntry.TextProperty, new Binding("Medicion", BindingMode.TwoWay));
            var textoDesdeMaquina = new DataTrigger(typeof(RadEntry))
            {
                Binding = new Binding("desdeMaquina"),
                Value = "true"
            };
            textoDesdeMaquina.Setters.Add(new Setter { Property = VisualElement.IsEnabledProperty, Value = false });
            entradaTexto.Triggers.Add(textoDesdeMaquina);
            grid.Children.Add(entradaTexto);

            // The Yes/No pair for boolean values is the third occupant of column 10 and is shown
            // when tipoValorBooleano is true. Its single 58-unit row fixes the pair's height.
            var gridBooleano = new Grid
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(gridBooleano, 10);
            gridBooleano.SetBinding(VisualElement.IsVisibleProperty, new Binding("tipoValorBooleano"));
            gridBooleano.RowDefinitions.Add(new RowDefinition { Height = new GridLength(58) });

            // Btn_Si_Clicked handles this button, and its colour reads checkeado. A value matching
            // True gives green and False gives translucent. Any other value, such as null, fires
            // neither trigger, so the initial translucent background stays.
            var btnSi = new RadButton
            {
                Margin = new Thickness(5),
                BackgroundColor = Color.FromHex("#33000000"),
                CommandParameter = "1",
                Text = LangFile.Si
            };
            Grid.SetRow(btnSi, 0);
            Grid.SetColumn(btnSi, 0);
            btnSi.Clicked += Btn_Si_Clicked;
            var siMarcado = new DataTrigger(typeof(RadButton)) { Binding = new Binding("checkeado"), Value = "True" };
            siMarcado.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.FromHex("#36A884") });
            btnSi.Triggers.Add(siMarcado);
            var siSinMarcar = new DataTrigger(typeof(RadButton)) { Binding = new Binding("checkeado"), Value = "False" };
            siSinMarcar.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.FromHex("#33000000") });
            btnSi.Triggers.Add(siSinMarcar);
            RegistrarNombre(btnSi, "Btn_Si");
            gridBooleano.Children.Add(btnSi);

            // The No button mirrors Yes: red when checkeado matches False and translucent when it
            // matches True. Once checkeado holds either value, exactly one of the two buttons is
            // highlighted. Both buttons carry CommandParameter 1.
            var btnNo = new RadButton
            {
                Margin = new Thickness(5),
                BackgroundColor = Color.FromHex("#33000000"),
                CommandParameter = "1",
                Text = LangFile.No
            };
            Grid.SetRow(btnNo, 0);
            Grid.SetColumn(btnNo, 1);
            btnNo.Clicked += Btn_No_Clicked;
            var noMarcado = new DataTrigger(typeof(RadButton)) { Binding = new Binding("checkeado"), Value = "False" };
            noMarcado.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.FromHex("#f16a72") });
            btnNo.Triggers.Add(noMarcado);
            var noSinMarcar = new DataTrigger(typeof(RadButton)) { Binding = new Binding("checkeado"), Value = "True" };
            noSinMarcar.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.FromHex("#33000000") });
            btnNo.Triggers.Add(noSinMarcar);
            RegistrarNombre(btnNo, "Btn_No");
            gridBooleano.Children.Add(btnNo);

            grid.Children.Add(gridBooleano);

            // The decimals switch writes its state back to the item's inputarSoloDecimales and is
            // visible only on numeric rows.
            var interruptorDecimales = new Switch
            {
                HorizontalOptions = LayoutOptions.Center,
                Style = (Style)BuscarRecurso("switch_key"),
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(interruptorDecimales, 11);
            interruptorDecimales.SetBinding(Switch.IsToggledProperty, new Binding("inputarSoloDecimales", BindingMode.TwoWay));
            interruptorDecimales.SetBinding(VisualElement.IsVisibleProperty, new Binding("tipoValorNumerico"));
            grid.Children.Add(interruptorDecimales);

            // Column 12 holds a fixed document icon, with no binding or gesture attached here.
            var panelDocumento = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(panelDocumento, 12);
            panelDocumento.Children.Add(new Image
            {
                Source = "documentoicono.png",
                Style = (Style)BuscarRecurso("iconos-grid")
            });
            grid.Children.Add(panelDocumento);

            // The photo column is shown when dejaImagen is true. A single tap runs CImage_Handler
            // from the list's BindingContext, passing the row item itself through the path "." as
            // parameter.
            var panelImagen = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(panelImagen, 13);
            panelImagen.SetBinding(VisualElement.IsVisibleProperty, new Binding("dejaImagen"));
            var pulsarImagen = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            pulsarImagen.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.CImage_Handler", source: listaValores));
            pulsarImagen.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            panelImagen.GestureRecognizers.Add(pulsarImagen);

            var imagenCamara = new Image
            {
                Source = "camaraicono.png",
                Style = (Style)BuscarRecurso("iconos-grid")
            };
            // While the item's tieneFoto matches true, the icon becomes imagenicono.png; otherwise
            // camaraicono.png stays.
            var conFoto = new DataTrigger(typeof(Image)) { Binding = new Binding("tieneFoto"), Value = "true" };
            conFoto.Setters.Add(new Setter { Property = Image.SourceProperty, Value = ImageSource.FromFile("imagenicono.png") });
            imagenCamara.Triggers.Add(conFoto);
            panelImagen.Children.Add(imagenCamara);
            grid.Children.Add(panelImagen);

            // The nesting is cell, then border, then grid, and the method returns the cell typed
            // as object.
            borde.Content = grid;
            celda.View = borde;
            return celda;
        }



    }
}
