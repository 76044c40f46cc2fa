/*
 * Builds in code the row cell for a Telerik list of measured values: a rounded border around a
 * 14-column grid in which each control is bound to a property of the row's data item. Column
 * widths and some visibility flags bind instead to the BindingContext of the page element named
 * "main". Events go to handlers on root, and the tap command comes from the list named
 * RadList_ValoresPieza3. The helpers below look up resources (root first, then the application),
 * build star or bound columns, value labels, measurement entries and yes/no buttons. They also
 * register names in a scope owned by the cell, and the finished cell is returned as the object a
 * DataTemplate factory expects.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Telerik.XamarinForms.Input;
using FendaFen.Portable.ViewModels.Calidad;
using System.Diagnostics;
using Telerik.XamarinForms.DataControls.ListView;
using Telerik.XamarinForms.DataControls;
using Telerik.XamarinForms.Primitives;
using System.Linq;
using Newtonsoft.Json;
using System.Net.Http;
using Plugin.LocalNotifications;
using Xamarin.Essentials;
using Plugin.DeviceInfo;

namespace FendaFen.Portable
{
    public partial class Calidad : ContentPage
    {
        private sealed partial class PlantillaValoresPieza3
        {
            /// <summary>
            /// Creates a complete, independent cell each time it is called, with its own controls,
            /// triggers and name scope, so nothing is shared between rows except the page-level
            /// binding sources and root's event handlers.
            /// </summary>
            internal object LoadDataTemplate()
            {
                // Used as the Source of the page-level bindings below, so those bindings read the
                // page's BindingContext instead of the row item that every other binding uses.
                var principal = root.FindByName<object>("main");
                // Turns the page's visibility flags into the GridLength values needed by the four
                // bound column widths.
                var convertirColumnas = (IValueConverter)Recurso("convertirGridLengthColumnas");

                var celda = new ListViewTemplateCell();
                var borde = new RadBorder
                {
                    Margin = new Thickness(5, 0, 5, 5),
                    BackgroundColor = Color.FromHex("#232C3D"),
                    BorderThickness = new Thickness(0),
                    CornerRadius = new Thickness(10)
                };

                var grid = new Grid
                {
                    StyleClass = new List<string> { "valores-listado-cont" }
                };
                // Columns 0–5 and 10–13 use fixed star weights, while columns 6–9 take their width
                // from page flags. Their fixed weights total 70, so when the bound columns add no
                // width, column 1 with 10 stars gets 10/70, about 14% of the row.
                grid.ColumnDefinitions.Add(Columna(5));
                grid.ColumnDefinitions.Add(Columna(10));
                grid.ColumnDefinitions.Add(Columna(5));
                grid.ColumnDefinitions.Add(Columna(7));
                grid.ColumnDefinitions.Add(Columna(7));
                grid.ColumnDefinitions.Add(Columna(7));
                // Column 6 width and the utillaje label's visibility both follow
                // UtillajeVisible_Tab3, so the column and its content hide together.
                grid.ColumnDefinitions.Add(ColumnaEnlazada(new Binding("BindingContext.UtillajeVisible_Tab3", converter: convertirColumnas, source: principal)));
                // Column 7 holds the combo box, whose own visibility follows the row's
                // mostrarUtillaje instead of this page flag.
                grid.ColumnDefinitions.Add(ColumnaEnlazada(new Binding("BindingContext.NSerieUtillajeVisible_Tab3", converter: convertirColumnas, source: principal)));
                grid.ColumnDefinitions.Add(ColumnaEnlazada(new Binding("BindingContext.CantPiezasRevisarVisible", converter: convertirColumnas, source: principal)));
                grid.ColumnDefinitions.Add(ColumnaEnlazada(new Binding("BindingContext.ImportanciaCaracteristicaVisible", converter: convertirColumnas, source: principal)));
                grid.ColumnDefinitions.Add(Columna(10));
                grid.ColumnDefinitions.Add(Columna(7));
                grid.ColumnDefinitions.Add(Columna(7));
                grid.ColumnDefinitions.Add(Columna(5));

                // When the row's EsCotaActual matches "False", the grid fades to 0.6 opacity and
                // is disabled. Once the value no longer matches, the trigger restores both
                // properties.
                var cotaNoActual = new DataTrigger(typeof(Grid))
                {
                    Binding = new Binding("EsCotaActual"),
                    Value = "False"
                };
                cotaNoActual.Setters.Add(new Setter { Property = VisualElement.OpacityProperty, Value = 0.6 });
                cotaNoActual.Setters.Add(new Setter { Property = VisualElement.IsEnabledProperty, Value = false });
                grid.Triggers.Add(cotaNoActual);

                // Fondos de aviso que ocupan toda la fila
                var fondoRojo = new Grid { BackgroundColor = Color.FromHex("#F35049") };
                // Spanning all 14 columns makes the colour cover the whole row. Since grid
                // children draw in the order they are added, both backgrounds sit under every
                // later control, and orange lies over red when both flags are set.
                Grid.SetColumnSpan(fondoRojo, 14);
                fondoRojo.SetBinding(VisualElement.IsVisibleProperty, "pintarRojo");
                grid.Children.Add(fondoRojo);

                var fondoNaranja = new Grid { BackgroundColor = Color.FromHex("#EE8625") };
                Grid.SetColumnSpan(fondoNaranja, 14);
                fondoNaranja.SetBinding(VisualElement.IsVisibleProperty, "pintarNaranja");
                grid.Children.Add(fondoNaranja);

                // Hidden label carrying the row id in column 0. It is not registered in the name
                // scope below.
                var etiquetaId = new Label { IsVisible = false };
                Grid.SetColumn(etiquetaId, 0);
                etiquetaId.SetBinding(Label.TextProperty, "idOFs_Operaciones_Valor");
                grid.Children.Add(etiquetaId);

                // Shares column 0 with the hidden id label and appears only when the row's critico
                // is true.
                var imagenCritico = new Image
                {
                    HorizontalOptions = LayoutOptions.Center,
                    Source = "exclamation.png",
                    Style = (Style)Recurso("iconos-grid"),
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(imagenCritico, 0);
                imagenCritico.SetBinding(VisualElement.IsVisibleProperty, "critico");
                grid.Children.Add(imagenCritico);

                // Column 1 shows the measured value. The helper sets the column, alignment and
                // Text binding.
                var etiquetaValor = EtiquetaValor(1, LayoutOptions.Center, "valor");
                grid.Children.Add(etiquetaValor);

                var panelIcono = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(panelIcono, 2);
                var imagenIcono = new Image { Style = (Style)Recurso("iconos-grid") };
                // Icon source comes from the row's imagenIcono64 property.
                imagenIcono.SetBinding(Image.SourceProperty, "imagenIcono64");
                panelIcono.Children.Add(imagenIcono);
                grid.Children.Add(panelIcono);

                // Nominal value and both tolerances sit end-aligned in columns 3–5 so their
                // numbers line up on the right.
                var etiquetaValorNominal = EtiquetaValor(3, LayoutOptions.End, "valorNominal");
                grid.Children.Add(etiquetaValorNominal);

                var etiquetaToleranciaMin = EtiquetaValor(4, LayoutOptions.End, "toleranciaMin");
                grid.Children.Add(etiquetaToleranciaMin);

                var etiquetaToleranciaMax = EtiquetaValor(5, LayoutOptions.End, "toleranciaMax");
                grid.Children.Add(etiquetaToleranciaMax);

                var etiquetaUtillaje = EtiquetaValor(6, LayoutOptions.Center, "utillajeNombre");
                etiquetaUtillaje.SetBinding(VisualElement.IsVisibleProperty, new Binding("BindingContext.UtillajeVisible_Tab3", source: principal));
                grid.Children.Add(etiquetaUtillaje);

                // Drop-down of the row's serieUtillaje items, shown by nSerie. Both item templates
                // get the same root, so their cells can reach the same page.
                var comboUtillaje = new RadComboBox
                {
                    BackgroundColor = Color.FromHex("#22000000"),
                    DisplayMemberPath = "nSerie",
                    DropDownBackgroundColor = Color.FromHex("#1B2531"),
                    IsClearButtonVisible = false,
                    SelectionMode = ComboBoxSelectionMode.Single,
                    Style = (Style)Recurso("valores-listado_key_combo"),
                    VerticalOptions = LayoutOptions.Center,
                    ItemTemplate = new DataTemplate(new PlantillaUtillaje { root = root }.LoadDataTemplate),
                    SelectedItemTemplate = new DataTemplate(new PlantillaUtillajeSeleccionado { root = root }.LoadDataTemplate)
                };
                Grid.SetColumn(comboUtillaje, 7);
                comboUtillaje.SetBinding(VisualElement.IsVisibleProperty, "mostrarUtillaje");
                comboUtillaje.SetBinding(RadComboBox.ItemsSourceProperty, "serieUtillaje");
                // TwoWay writes the user's choice back to the row's selectedIndex.
                // SelectionChanged also notifies root.combobox_Change3.
                comboUtillaje.SetBinding(RadComboBox.SelectedIndexProperty, new Binding("selectedIndex", BindingMode.TwoWay));
                comboUtillaje.SelectionChanged += root.combobox_Change3;
                grid.Children.Add(comboUtillaje);

                // Columns 8 and 9 pair each label's visibility with the same page flag that sets
                // that column's width.
                var etiquetaCantPiezas = EtiquetaValor(8, LayoutOptions.Center, "cantPiezasRevisar");
                etiquetaCantPiezas.SetBinding(VisualElement.IsVisibleProperty, new Binding("BindingContext.CantPiezasRevisarVisible", source: principal));
                grid.Children.Add(etiquetaCantPiezas);

                var etiquetaImportancia = EtiquetaValor(9, LayoutOptions.Center, "importanciaCaracteristica");
                etiquetaImportancia.SetBinding(VisualElement.IsVisibleProperty, new Binding("BindingContext.ImportanciaCaracteristicaVisible", source: principal));
                grid.Children.Add(etiquetaImportancia);

                // Column 10 holds three alternative inputs: the numeric entry, the text entry and
                // the yes/no buttons. The row flags tipoValorNumerico, tipoValorTexto and
                // tipoValorBooleano decide which one shows. Only the numeric entry has completion,
                // change and focus-loss handlers attached.
                var entradaNumerica = EntradaMedicion("tipoValorNumerico", Keyboard.Numeric, "lista3");
                entradaNumerica.Completed += root.ValueCompleteCheck;
                entradaNumerica.TextChanged += root.ValueChangeCheck;
                entradaNumerica.Unfocused += root.FocusOutCheck;
                grid.Children.Add(entradaNumerica);

                // The text entry binds the same Medicion property but has no event handlers.
                var entradaTexto = EntradaMedicion("tipoValorTexto", Keyboard.Text, "lista2");
                grid.Children.Add(entradaTexto);

                // A single 58-unit row holds the two answer buttons side by side.
                var gridBotones = new Grid
                {
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(gridBotones, 10);
                gridBotones.SetBinding(VisualElement.IsVisibleProperty, "tipoValorBooleano");
                gridBotones.RowDefinitions.Add(new RowDefinition { Height = new GridLength(58) });

                // Si turns green when checkeado matches "True" and resets to translucent on
                // "False". No, added next, uses the opposite values and a red colour.
                var botonSi = BotonRespuesta(0, Idiomas.LangFile.Si, root.Btn_Si_Clicked, "True", "#36A884", "False");
                gridBotones.Children.Add(botonSi);

                var botonNo = BotonRespuesta(1, Idiomas.LangFile.No, root.Btn_No_Clicked, "False", "#f16a72", "True");
                gridBotones.Children.Add(botonNo);

                grid.Children.Add(gridBotones);

                // Shown only for numeric rows. Toggling writes inputarSoloDecimales back to the
                // row through the TwoWay binding.
                var interruptorDecimales = new Xamarin.Forms.Switch
                {
                    HorizontalOptions = LayoutOptions.Center,
                    Style = (Style)Recurso("switch_key"),
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(interruptorDecimales, 11);
                interruptorDecimales.SetBinding(Xamarin.Forms.Switch.IsToggledProperty, new Binding("inputarSoloDecimales", BindingMode.TwoWay));
                interruptorDecimales.SetBinding(VisualElement.IsVisibleProperty, "tipoValorNumerico");
                grid.Children.Add(interruptorDecimales);

                // Static document icon in column 12, with no binding or gesture attached.
                var panelDocumento = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(panelDocumento, 12);
                panelDocumento.Children.Add(new Image
                {
                    Source = "documentoicono.png",
                    Style = (Style)Recurso("iconos-grid")
                });
                grid.Children.Add(panelDocumento);

                var panelCamara = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(panelCamara, 13);
                // The camera panel shows only when the row's dejaImagen is true.
                panelCamara.SetBinding(VisualElement.IsVisibleProperty, "dejaImagen");

                var tocarImagen = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                // The command comes from the BindingContext of the list named
                // RadList_ValoresPieza3. Binding the parameter to "." passes the tapped row's own
                // item to that command.
                tocarImagen.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.CImage_Handler", source: root.FindByName<object>("RadList_ValoresPieza3")));
                tocarImagen.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                panelCamara.GestureRecognizers.Add(tocarImagen);

                var imagenCamara = new Image
                {
                    Source = "camaraicono.png",
                    Style = (Style)Recurso("iconos-grid")
                };
                // While tieneFoto matches "true", the icon switches to imagenicono.png. When the
                // match ends, the trigger restores camaraicono.png.
                var conFoto = new DataTrigger(typeof(Image))
                {
                    Binding = new Binding("tieneFoto"),
                    Value = "true"
                };
                conFoto.Setters.Add(new Setter { Property = Image.SourceProperty, Value = ImageSource.FromFile("imagenicono.png") });
                imagenCamara.Triggers.Add(conFoto);
                panelCamara.Children.Add(imagenCamara);
                grid.Children.Add(panelCamara);

                // Each cell gets its own scope, so the same names can be registered in every row
                // without clashing. Names resolve only among the controls of this cell.
                var nombres = new Xamarin.Forms.Internals.NameScope();
                Xamarin.Forms.Internals.NameScope.SetNameScope(celda, nombres);
                // The name Label_Id_Value is registered to the critical icon, so a lookup by that
                // name returns the Image, not the hidden id label.
                Registrar(nombres, "Label_Id_Value", imagenCritico);
                Registrar(nombres, "Label_Valor_Value", etiquetaValor);
                Registrar(nombres, "Label_ValorNominal_Value", etiquetaValorNominal);
                Registrar(nombres, "Label_ToleranciaMin_Value", etiquetaToleranciaMin);
                Registrar(nombres, "Label_ToleranciaMax_Value", etiquetaToleranciaMax);
                Registrar(nombres, "Label_Utillaje_Value", etiquetaUtillaje);
                Registrar(nombres, "Label_CantPiezasRevisar_Value", etiquetaCantPiezas);
                Registrar(nombres, "Label_ImportanciaCaracteristica_Value", etiquetaImportancia);
                Registrar(nombres, "Btn_Si", botonSi);
                Registrar(nombres, "Btn_No", botonNo);

                // Assembly order: the grid becomes the border's content, and the border becomes
                // the cell's view.
                borde.Content = grid;
                celda.View = borde;
                return celda;
            }

            /// <summary>
            /// Looks in root's own Resources first, skipping that step when Resources is null.
            /// Otherwise it falls back to the application dictionary, whose indexer throws
            /// KeyNotFoundException if the key exists in neither place.
            /// </summary>
            private object Recurso(string clave)
            {
                object valor;
                if (root.Resources != null && root.Resources.TryGetValue(clave, out valor))
                {
                    return valor;
                }
                return Application.Current.Resources[clave];
            }

            /// <summary>
            /// Star-sized column. For example, Columna(7) gives a width of 7*, shared in proportion
            /// with the other star columns.
            /// </summary>
            private static ColumnDefinition Columna(double estrellas)
            {
                return new ColumnDefinition { Width = new GridLength(estrellas, GridUnitType.Star) };
            }

            /// <summary>
            /// Column whose width comes entirely from the supplied binding. It keeps the
            /// ColumnDefinition default until the binding provides a value.
            /// </summary>
            private static ColumnDefinition ColumnaEnlazada(Binding ancho)
            {
                var columna = new ColumnDefinition();
                columna.SetBinding(ColumnDefinition.WidthProperty, ancho);
                return columna;
            }

            /// <summary>
            /// Registers the element under a name in the given scope, where a name already
            /// registered there causes RegisterName to throw. StyleId is set only when empty, so an
            /// existing StyleId is kept.
            /// </summary>
            private static void Registrar(Xamarin.Forms.Internals.INameScope nombres, string nombre, Element elemento)
            {
                nombres.RegisterName(nombre, elemento);
                if (elemento.StyleId == null)
                {
                    elemento.StyleId = nombre;
                }
            }

            /// <summary>
            /// Builds a centred-vertically value label in the given column, styled from the
            /// valores-listado_key resource. Its Text is bound to the given path on the row item.
            /// </summary>
            private Label EtiquetaValor(int columna, LayoutOptions horizontal, string ruta)
            {
                var etiqueta = new Label
                {
                    HorizontalOptions = horizontal,
                    Style = (Style)Recurso("valores-listado_key"),
                    StyleClass = new List<string> { "valores-listado" },
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(etiqueta, columna);
                etiqueta.SetBinding(Label.TextProperty, ruta);
                return etiqueta;
            }

            /// <summary>
            /// Builds a measurement entry for column 10 whose Text binds to the row's Medicion. Its
            /// visibility follows rutaVisible, and its enabled state follows esFuncionEnabled. The
            /// desdeMaquina trigger additionally sets IsEnabled to false while that property
            /// matches "true".
            /// </summary>
            private RadEntry EntradaMedicion(string rutaVisible, Keyboard teclado, string claseEstilo)
            {
                var entrada = new RadEntry
                {
                    Margin = new Thickness(5),
                    BackgroundColor = Color.FromHex("#33000000"),
                    BorderStyle = (BorderStyle)Recurso("border-entry_key"),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HorizontalTextAlignment = TextAlignment.Start,
                    Keyboard = teclado,
                    Style = (Style)Recurso("valores-listado_key_entry"),
                    StyleClass = new List<string> { claseEstilo },
                    TextColor = Color.White,
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(entrada, 10);
                entrada.SetBinding(VisualElement.IsEnabledProperty, "esFuncionEnabled");
                entrada.SetBinding(VisualElement.IsVisibleProperty, rutaVisible);
                entrada.SetBinding(RadEntry.TextProperty, "Medicion");

                var desdeMaquina = new DataTrigger(typeof(RadEntry))
                {
                    Binding = new Binding("desdeMaquina"),
                    Value = "true"
                };
                desdeMaquina.Setters.Add(new Setter { Property = VisualElement.IsEnabledProperty, Value = false });
                entrada.Triggers.Add(desdeMaquina);
                return entrada;
            }

            /// <summary>
            /// Each button has two triggers on checkeado. The button turns colorMarcado when
            /// checkeado equals valorMarcado and goes back to translucent when it equals
            /// valorSinMarcar. For any other value neither trigger applies, so the base #33000000
            /// stays.
            /// </summary>
            private static RadButton BotonRespuesta(int columna, string texto, EventHandler alPulsar, string valorMarcado, string colorMarcado, string valorSinMarcar)
            {
                // Both answer buttons carry the CommandParameter "3".
                var boton = new RadButton
                {
                    Margin = new Thickness(5),
                    BackgroundColor = Color.FromHex("#33000000"),
                    CommandParameter = "3",
                    Text = texto
                };
                Grid.SetRow(boton, 0);
                Grid.SetColumn(boton, columna);
                // The handler is attached to each new button, so every realised cell adds its own
                // subscription to the root handler.
                boton.Clicked += alPulsar;

                var marcado = new DataTrigger(typeof(RadButton))
                {
                    Binding = new Binding("checkeado"),
                    Value = valorMarcado
                };
                marcado.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.FromHex(colorMarcado) });
                boton.Triggers.Add(marcado);

                var sinMarcar = new DataTrigger(typeof(RadButton))
                {
                    Binding = new Binding("checkeado"),
                    Value = valorSinMarcar
                };
                sinMarcar.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.FromHex("#33000000") });
                boton.Triggers.Add(sinMarcar);
                return boton;
            }
        }
    }
}
