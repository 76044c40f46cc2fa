/*
 * Builds, in code, the row shown for each value of a piece: a rounded border around a
 * twelve-column grid whose controls bind to the row's item. CrearPlantillaValorPieza assembles the
 * row and uses three helpers for the repeated value labels, measurement entries and yes/no
 * buttons; each helper sets its control's grid column before returning it. Column 8 holds three
 * alternative inputs (numeric entry, yes/no buttons and text entry), and the item's type flags
 * decide which one is visible. Editability comes from a page-level ValoresEditables flag rather
 * than from the item, and the camera command comes from the list's own binding context.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Telerik.XamarinForms.Input;
using Telerik.XamarinForms.Primitives;
using FendaFen.Portable.Idiomas;
using FendaFen.Portable.Auxiliares;

namespace FendaFen.Portable
{
    public partial class pruebaTimer : ContentPage
	{
        /// <summary>
        /// Returns the root view of one row, so it can serve as the factory for a DataTemplate.
        /// Every plain binding path here resolves against the row's item. Bindings that name a
        /// source read from that element's BindingContext instead.
        /// </summary>
        private View CrearPlantillaValorPieza()
        {
            var fila = new Grid { StyleClass = new List<string> { "valores-listado-cont" } };
            // The star weights add up to 100, so each weight is that column's percentage of the
            // row width. For example, the two 15s give columns 6 and 7 (tool name and tool combo)
            // 15% each.
            foreach (var ancho in new[] { 5, 10, 5, 7, 7, 7, 15, 15, 10, 7, 7, 5 })
                fila.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(ancho, GridUnitType.Star) });

            var fondoRojo = new Grid { BackgroundColor = Color.FromHex("#F35049") };
            // Spanning 11 columns covers columns 0 to 10, so the highlight stops short of the
            // camera column.
            Grid.SetColumnSpan(fondoRojo, 11);
            fondoRojo.SetBinding(VisualElement.IsVisibleProperty, "pintarRojo");
            fila.Children.Add(fondoRojo);

            // This grid is added after the red one, so when pintarRojo and pintarNaranja are both
            // true, orange is drawn on top.
            var fondoNaranja = new Grid { BackgroundColor = Color.FromHex("#EE8625") };
            Grid.SetColumnSpan(fondoNaranja, 11);
            fondoNaranja.SetBinding(VisualElement.IsVisibleProperty, "pintarNaranja");
            fila.Children.Add(fondoNaranja);

            var iconoCritico = new Image
            {
                StyleId = "Label_Id_Value",
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Source = ImageSource.FromFile("exclamation.png")
            };
            Grid.SetColumn(iconoCritico, 0);
            iconoCritico.SetBinding(VisualElement.IsVisibleProperty, "critico");
            iconoCritico.SetDynamicResource(VisualElement.StyleProperty, "iconos-grid");
            fila.Children.Add(iconoCritico);

            fila.Children.Add(CrearEtiquetaValor("Label_Valor_Value", 1, LayoutOptions.Center, "valor"));

            // Column 2 only holds this empty layout and keeps that 5% slot blank between the value
            // and the nominal value.
            var hueco = new StackLayout { HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
            Grid.SetColumn(hueco, 2);
            fila.Children.Add(hueco);

            fila.Children.Add(CrearEtiquetaValor("Label_ValorNominal_Value", 3, LayoutOptions.End, "valorNominal"));
            fila.Children.Add(CrearEtiquetaValor("Label_ToleranciaMin_Value", 4, LayoutOptions.End, "toleranciaMin"));
            fila.Children.Add(CrearEtiquetaValor("Label_ToleranciaMax_Value", 5, LayoutOptions.End, "toleranciaMax"));
            // The tool name is shown as text in column 6, while the selectable serial numbers sit
            // in the combo in column 7.
            fila.Children.Add(CrearEtiquetaValor("Label_Utillaje_Value", 6, LayoutOptions.Center, "utillajeNombre"));

            var comboUtillaje = new RadComboBox
            {
                BackgroundColor = Color.FromHex("#22000000"),
                DisplayMemberPath = "nSerie",
                DropDownBackgroundColor = Color.FromHex("#1B2531"),
                IsClearButtonVisible = false,
                SelectionMode = ComboBoxSelectionMode.Single,
                VerticalOptions = LayoutOptions.Center,
                ItemTemplate = new DataTemplate(CrearPlantillaSerieUtillaje),
                SelectedItemTemplate = new DataTemplate(CrearPlantillaSerieUtillajeSeleccionada)
            };
            Grid.SetColumn(comboUtillaje, 7);
            // Whether the combo is enabled follows the ValoresEditables flag on content's
            // BindingContext, not the row item. One page-wide flag can therefore lock every row.
            comboUtillaje.SetBinding(VisualElement.IsEnabledProperty, new Binding("BindingContext.ValoresEditables", source: content));
            comboUtillaje.SetBinding(VisualElement.IsVisibleProperty, "mostrarUtillaje");
            comboUtillaje.SetBinding(RadComboBox.ItemsSourceProperty, "serieUtillaje");
            // With TwoWay mode, picking a serial number writes the index back to the item's
            // selectedIndex before or alongside the combobox_Change1 handler.
            comboUtillaje.SetBinding(RadComboBox.SelectedIndexProperty, "selectedIndex", BindingMode.TwoWay);
            comboUtillaje.SelectionChanged += combobox_Change1;
            comboUtillaje.SetDynamicResource(VisualElement.StyleProperty, "valores-listado_key_combo");
            fila.Children.Add(comboUtillaje);

            // The numeric and text entries both sit in column 8 and bind to the same Medicion
            // property. The item's tipoValorNumerico and tipoValorTexto flags decide which one is
            // shown.
            var entradaNumerica = CrearEntradaMedicion(Keyboard.Numeric, "tipoValorNumerico");
            entradaNumerica.SetBinding(VisualElement.IsEnabledProperty, "esFuncionEnabled");
            fila.Children.Add(entradaNumerica);

            // The yes/no buttons also occupy column 8 and are shown when the item's
            // tipoValorBooleano flag is set.
            var respuestas = new Grid { HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
            Grid.SetColumn(respuestas, 8);
            respuestas.SetBinding(VisualElement.IsEnabledProperty, new Binding("BindingContext.ValoresEditables", source: content));
            respuestas.SetBinding(VisualElement.IsVisibleProperty, "tipoValorBooleano");
            respuestas.RowDefinitions.Add(new RowDefinition { Height = new GridLength(58) });
            // In Btn_Si, the trigger colours the button green when checkeado is True. In Btn_No,
            // the trigger colours it red when checkeado is False.
            respuestas.Children.Add(CrearBotonRespuesta("Btn_Si", 0, LangFile.Si, Btn_Si_Clicked, "True", "#36A884"));
            respuestas.Children.Add(CrearBotonRespuesta("Btn_No", 1, LangFile.No, Btn_No_Clicked, "False", "#f16a72"));
            fila.Children.Add(respuestas);

            fila.Children.Add(CrearEntradaMedicion(Keyboard.Text, "tipoValorTexto"));

            var soloDecimales = new Switch { HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
            Grid.SetColumn(soloDecimales, 9);
            soloDecimales.SetBinding(VisualElement.IsEnabledProperty, new Binding("BindingContext.ValoresEditables", source: content));
            // The switch is visible only for numeric values, and with TwoWay mode toggling it
            // writes to the item's inputarSoloDecimales.
            soloDecimales.SetBinding(Switch.IsToggledProperty, "inputarSoloDecimales", BindingMode.TwoWay);
            soloDecimales.SetBinding(VisualElement.IsVisibleProperty, "tipoValorNumerico");
            soloDecimales.SetDynamicResource(VisualElement.StyleProperty, "switch_key");
            fila.Children.Add(soloDecimales);

            var documento = new StackLayout { HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
            Grid.SetColumn(documento, 10);
            // The document icon only follows editability. It has no tap handler or visibility
            // binding here.
            documento.SetBinding(VisualElement.IsEnabledProperty, new Binding("BindingContext.ValoresEditables", source: content));
            var iconoDocumento = new Image { Source = ImageSource.FromFile("documentoicono.png") };
            iconoDocumento.SetDynamicResource(VisualElement.StyleProperty, "iconos-grid");
            documento.Children.Add(iconoDocumento);
            fila.Children.Add(documento);

            var camara = new StackLayout { HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
            Grid.SetColumn(camara, 11);
            camara.SetBinding(VisualElement.IsEnabledProperty, new Binding("BindingContext.ValoresEditables", source: content));
            camara.SetBinding(VisualElement.IsVisibleProperty, "dejaImagen");
            var toqueCamara = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            // The command comes from RadList_ValoresPieza1's BindingContext, not from the item.
            // The "." parameter passes the row item itself, so the handler knows which value was
            // tapped.
            toqueCamara.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.CImage_Handler", source: RadList_ValoresPieza1));
            toqueCamara.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
            camara.GestureRecognizers.Add(toqueCamara);
            var iconoCamara = new Image { Source = ImageSource.FromFile("camaraicono.png") };
            iconoCamara.SetDynamicResource(VisualElement.StyleProperty, "iconos-grid");
            // While the trigger's condition on tieneFoto holds, the camera icon changes to
            // imagenicono.png, so rows with a photo look different.
            var conFoto = new DataTrigger(typeof(Image)) { Binding = new Binding("tieneFoto"), Value = "true" };
            conFoto.Setters.Add(new Setter { Property = Image.SourceProperty, Value = ImageSource.FromFile("imagenicono.png") });
            iconoCamara.Triggers.Add(conFoto);
            camara.Children.Add(iconoCamara);
            fila.Children.Add(camara);

            return new RadBorder
            {
                Margin = new Thickness(5, 0, 5, 5),
                BackgroundColor = Color.FromHex("#232C3D"),
                BorderThickness = new Thickness(0),
                CornerRadius = new Thickness(10),
                Content = fila
            };
        }

        /// <summary>
        /// Creates a read-only label bound to one item property, placed in the given column and
        /// vertically centred. It is used for the value, the nominal value, both tolerances and the
        /// tool name.
        /// </summary>
        private Label CrearEtiquetaValor(string nombre, int columna, LayoutOptions horizontal, string ruta)
        {
            var etiqueta = new Label
            {
                StyleId = nombre,
                HorizontalOptions = horizontal,
                VerticalOptions = LayoutOptions.Center,
                StyleClass = new List<string> { "valores-listado" }
            };
            Grid.SetColumn(etiqueta, columna);
            etiqueta.SetDynamicResource(VisualElement.StyleProperty, "valores-listado_key");
            etiqueta.SetBinding(Label.TextProperty, ruta);
            return etiqueta;
        }

        /// <summary>
        /// Creates a measurement input for column 8 bound to Medicion, with the keyboard and
        /// visibility flag supplied by the caller. Each entry sends Completed, TextChanged and
        /// Unfocused to the same three handlers, so both input types are checked the same way.
        /// </summary>
        private RadEntry CrearEntradaMedicion(Keyboard teclado, string rutaVisible)
        {
            var entrada = new RadEntry
            {
                Margin = new Thickness(5),
                BackgroundColor = Color.FromHex("#33000000"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Start,
                Keyboard = teclado,
                TextColor = Color.White
            };
            Grid.SetColumn(entrada, 8);
            entrada.SetDynamicResource(RadEntry.BorderStyleProperty, "border-entry_key");
            entrada.SetDynamicResource(VisualElement.StyleProperty, "valores-listado_key_entry");
            entrada.SetBinding(VisualElement.IsVisibleProperty, rutaVisible);
            entrada.SetBinding(RadEntry.TextProperty, "Medicion");
            entrada.Completed += ValueCompleteCheck;
            entrada.TextChanged += ValueChangeCheck;
            entrada.Unfocused += FocusOutCheck;
            return entrada;
        }

        /// <summary>
        /// Creates one answer button whose colour tracks the item's checkeado value through two
        /// triggers. When checkeado equals valorMarcado, the button takes colorMarcado.
        /// </summary>
        private RadButton CrearBotonRespuesta(string nombre, int columna, string texto, EventHandler alPulsar, string valorMarcado, string colorMarcado)
        {
            var boton = new RadButton
            {
                StyleId = nombre,
                Margin = new Thickness(5),
                BackgroundColor = Color.FromHex("#33000000"),
                CommandParameter = "1",
                Text = texto
            };
            Grid.SetRow(boton, 0);
            Grid.SetColumn(boton, columna);
            boton.Clicked += alPulsar;

            var marcado = new DataTrigger(typeof(RadButton)) { Binding = new Binding("checkeado"), Value = valorMarcado };
            marcado.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.FromHex(colorMarcado) });
            boton.Triggers.Add(marcado);

            // The second trigger matches the opposite string. For Btn_Si ("True") it fires on
            // "False" and restores the translucent #33000000 background. If checkeado matches
            // neither string, both triggers stay inactive and the base background set above
            // remains.
            var sinMarcar = new DataTrigger(typeof(RadButton)) { Binding = new Binding("checkeado"), Value = valorMarcado == "True" ? "False" : "True" };
            sinMarcar.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.FromHex("#33000000") });
            boton.Triggers.Add(sinMarcar);

            return boton;
        }

    }
}
