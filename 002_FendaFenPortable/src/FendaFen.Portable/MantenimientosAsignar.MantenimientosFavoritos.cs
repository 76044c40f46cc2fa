/*
 * Builds a page that lists maintenance entries from the shared DataManager data and lets the user
 * open their PDF, view their observations and mark them as favourites. ConstructorPage runs once
 * from the constructor: it fetches the user's favourites from the SOAP favourites service, sets
 * the localized column titles, wires the row template and points the data list at the shared
 * collection. AbrirPDF and abrirObservacion store the tapped row in DataManager.DataCollection
 * before pushing a detail page, so later pages can read the selection from there. The favourite
 * switch in each row calls the service to add or remove that terminal and reports the outcome in
 * an alert.
 */
using System;
using System.Timers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Net.Http;
using Newtonsoft.Json;
using System.Collections.Generic;
using FendaFen.Portable.Helpers;
using System.Collections.ObjectModel;
using FendaFen.Portable.ViewModels.MantenimientosViewModels;
using FendaFen.Portable.Models;
using FendaFen.Portable.SRFavMan;
using Telerik.XamarinForms.DataControls.ListView;
using System.Linq;



namespace FendaFen.Portable
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MantenimientosAsignar : ContentPage
	{
        /// <summary>
        /// Filled from the favourites service in ConstructorPage and then used as the page's
        /// BindingContext; it stays empty when the service returns no entries.
        /// </summary>
        public ObservableCollection<MantenimientoFavoritoViewModel> favoritos = new ObservableCollection<MantenimientoFavoritoViewModel>();


        
        
        public MantenimientosAsignar ()
		{
            // InitializeComponent has to run first: it creates the named XAML elements such as
            // text11 and listaMantenimientos that ConstructorPage sets, and they are null before
            // it runs.
            InitializeComponent();
            ConstructorPage();
            
            
		}

        public void ConstructorPage()
        {

            string idTicketAsignado = "0";
            Mantenimiento mantenimientoAsignado = null;

            // mantenimientoAsignado stays null unless a ticket was reviewed; the selection loop
            // further down runs under the same condition.
            if (DataManager.DataCollection.ticketRevisado != null)
            {
                idTicketAsignado = DataManager.DataCollection.ticketRevisado.idOperativo;
                mantenimientoAsignado = DataManager.DataCollection.mantenimientoSeleccionado;
            }

            
            
            SRFavoritos.WSFavMantenimientosSoapClient wsFavoritos = new SRFavoritos.WSFavMantenimientosSoapClient();

            // The cast assumes a Usuario object was stored under "usuario" in the application
            // properties before this page opens.
            Usuario usuario = (Usuario)App.Current.Properties["usuario"];
            SRFavoritos.FiltroFavMantenimientos.Mostrar mostrarFavorito = new SRFavoritos.FiltroFavMantenimientos.Mostrar();
            mostrarFavorito.EmpresaId = usuario.idEmpresa;
            mostrarFavorito.UsuarioLogado = usuario.numeroLegajo;
            mostrarFavorito.PemitirAsignar = "S";

            // Blocks on .Result until the SOAP reply arrives, so the page is not built until the
            // favourites are known.
            SRFavoritos.consultarMantenimientosFavoritosResponse respuestaFavoritos = wsFavoritos.consultarMantenimientosFavoritosAsync(mostrarFavorito).Result;

            // An empty result skips the loop and leaves favoritos empty.
            if (respuestaFavoritos.consultarMantenimientosFavoritosResult.Any())
            {

                foreach (var favorito in respuestaFavoritos.consultarMantenimientosFavoritosResult)
                {
                    // int.Parse throws a FormatException if a Posicion value is not an integer
                    // string, and that stops the page setup.
                    favoritos.Add(new MantenimientoFavoritoViewModel()
                    {
                        
                        posicion = int.Parse(favorito.Posicion),
                        descOperativo = favorito.Desc_Operativo
                    });
                }
            }

            BindingContext = favoritos;
            // Each column title is looked up by key through MainPage.menslocal, so the headers
            // follow the active language.
            Title = MainPage.menslocal("tituloterminales");
            text11.Title = MainPage.menslocal("nombrecliente");
            text12.Title = MainPage.menslocal("fechatermino");
            text13.Title = MainPage.menslocal("horarestantes");
            text14.Title = MainPage.menslocal("fechaprevista");
            text15.Title = MainPage.menslocal("estado");
            text16.Title = MainPage.menslocal("nombreterminalsinacentos");
            text17.Title = MainPage.menslocal("codpostal");
            text18.Title = MainPage.menslocal("ubicaciongeografica");
            text19.Title = MainPage.menslocal("fechainicio");
            text20.Title = MainPage.menslocal("idservicio");
            text21.Title = MainPage.menslocal("terminalId");
            text22.Title = MainPage.menslocal("favorito");
            text23.Title = MainPage.menslocal("imagenestado");
            text24.Title = MainPage.menslocal("descripciontecnicano");
            text25.Title = MainPage.menslocal("matricula");
            text26.Title = MainPage.menslocal("modelo");
            text27.Title = MainPage.menslocal("distrito");
            text28.Title = MainPage.menslocal("ciudad");
            text29.Title = MainPage.menslocal("direccion");
            text30.Title = MainPage.menslocal("latitud");
            text31.Title = MainPage.menslocal("longitud");
            text32.Title = MainPage.menslocal("descripcioncliente");
            text33.Title = MainPage.menslocal("numimeigprs");
            text34.Title = MainPage.menslocal("telefonoprs");
            text35.Title = MainPage.menslocal("habilidades");
            text36.Title = MainPage.menslocal("competencias");
            text37.Title = MainPage.menslocal("numhabilidades");
            text38.Title = MainPage.menslocal("numcompetencias");
            text39.Title = MainPage.menslocal("descripcionservicio");
            text40.Title = MainPage.menslocal("existencta");
            text41.Title = MainPage.menslocal("posicion");
            text42.Title = MainPage.menslocal("descoperativo");

            // The row template is built in code, and tapping a row flips that entry's
            // expanded-description flag.
            listaMantenimientos.ItemTemplate = CrearPlantillaMantenimiento();
            listaMantenimientos.ItemTapped += ExpandirDescripcion;

            dataListview.ItemsSource = DataManager.DataCollection.mantenimientos;

            if (DataManager.DataCollection.ticketRevisado != null)
            {

                // Finds the position of the remembered maintenance in the shared list, compared
                // with ==, and preselects it. The first match wins; if nothing matches,
                // SelectedIndex is left unchanged. For example, if the match is the third entry, i
                // is 2 when the loop breaks.
                int i = 0;
                foreach (var manto in DataManager.DataCollection.mantenimientos)
                {
                    if (manto == mantenimientoAsignado)
                    {
                        dataListview.SelectedIndex = i;
                        break;
                    }

                    i++;
                }
            }

        }

        public void SeleccionarMantenimiento(object sender, EventArgs e)
        {
        }

        private void ExpandirDescripcion(object sender, Telerik.XamarinForms.DataControls.ListView.ListViewItemTapEventArgs e)
        {
            // The tapped index is applied to ItemsSource read as Mantenimiento entries, so the
            // index must match the order of that source. Cast throws when an element is not a
            // Mantenimiento.
            int index = e.ItemIndex;
            IEnumerable<Mantenimiento> manto = listaMantenimientos.ItemsSource.Cast<Mantenimiento>();
            var item = manto.ElementAt(index);
            item.descripcionTecnicaExpanded = !item.descripcionTecnicaExpanded;
        }

        public async void AbrirPDF(object sender, EventArgs e)
        {

            // Returns without a message when Utils.ComprobarConexion reports no connection.
            if (!Utils.ComprobarConexion())
            {
                return;
            }

            try
            {
                // The tap recognizer's CommandParameter is bound to "." in the row template, so
                // Parameter is the whole Mantenimiento of the tapped row.
                Mantenimiento mantenimiento = (Mantenimiento)((TappedEventArgs)e).Parameter;

                // The tapped client and maintenance are stored in the shared DataCollection, where
                // other pages read the current selection.
                DataManager.DataCollection.clienteSeleccionado = mantenimiento.nombreCliente;
                DataManager.DataCollection.mantenimientoSeleccionado = mantenimiento;

                var vistaVisorDoc = new FendaFen.Portable.VisorDocumentos();
                vistaVisorDoc.lblTextoObs.Text = MainPage.menslocal("observacioneshistoricas");
                vistaVisorDoc.lblTotaldatosObs.Text = mantenimiento.numhistoricos.ToString();
                vistaVisorDoc.labelNombreServicio.Text = mantenimiento.descTransaccion;
                vistaVisorDoc.labelTextoDescTecnica.Text = mantenimiento.descTecnica;
                vistaVisorDoc.labelTextoDescServicio.Text = mantenimiento.descripcionServicio;


                // The client label is the text "ID" placed in front of the client name just
                // stored.
                vistaVisorDoc.labelidCliente.Text = "ID" + DataManager.DataCollection.clienteSeleccionado;
                vistaVisorDoc.botonExitoBuscar.Text = MainPage.menslocal("aceptar");
                vistaVisorDoc.botonFalloBuscar.Text = MainPage.menslocal("omitir");
                vistaVisorDoc.labelTextoDescExpand.Text = MainPage.menslocal("descripcioncompleta");
                vistaVisorDoc.labelTextoDescExpand.TextColor = Color.White;

                vistaVisorDoc.botonFalloBuscar.IsEnabled = false;

                // Both flags are compared as the exact string "true". When both match, a second
                // viewer shows the PDF and the method returns, so vistaVisorDoc is never shown on
                // this path.
                if (mantenimiento.tienePDF == "true" && mantenimiento.esRuta == "true")
                {

                    var vistaVisorDoc2 = new FendaFen.Portable.VisorDocumentos();
                    // The PDF address is globalWS with the "WSPortalTecnico2.asmx" segment
                    // removed, followed by ficheroPDF. A service address ending in that file name
                    // therefore becomes its folder with the PDF path appended.
                    vistaVisorDoc2.webView.Source = DataManager.DataCollection.globalWS.Replace("WSPortalTecnico2.asmx", "") + mantenimiento.ficheroPDF;
                    // The service title comes from the first entry of the shared list, not from
                    // the tapped maintenance; First() throws on an empty list, and the catch below
                    // absorbs that.
                    vistaVisorDoc2.labelNombreServicio.Text = DataManager.DataCollection.mantenimientos.First().descTransaccion;
                    vistaVisorDoc2.botonFalloBuscar.Text = MainPage.menslocal("cerrar");
                    vistaVisorDoc2.botonFalloBuscar.IsVisible = false;
                    vistaVisorDoc2.labelTextoDesc.Text = "Técnica";
                    vistaVisorDoc2.labelTextoDescTecnica.Text = mantenimiento.descTecnica;
                    vistaVisorDoc2.labelTextoDescServicio.Text = mantenimiento.descripcionServicio;

                    vistaVisorDoc2.labelTextoDescExpand.TextColor = Color.White;
                    
                    // The refresh button sets the same PDF address again, so the WebView loads the
                    // document once more.
                    vistaVisorDoc2.refreshButtonAbrirDoc.Clicked += async (s, n) =>
                    {
                        vistaVisorDoc2.webView.Source = DataManager.DataCollection.globalWS.Replace("WSPortalTecnico2.asmx", "") + mantenimiento.ficheroPDF;
                    };


                    await Application.Current.MainPage.Navigation.PushAsync(vistaVisorDoc2);
                    
                    return;

                }
                
                else if (DataManager.DataCollection.clienteSeleccionado != "CLIENTE/BUSCANDO …")
                {
                    await Application.Current.MainPage.Navigation.PushAsync(vistaVisorDoc);
                }


            }
            catch
            {

            }

        }


        public void modificarMantenimiento(object sender, EventArgs e)
        {

            // The switch inherits its BindingContext from the row cell, so it is the Mantenimiento
            // of that row.
            Mantenimiento manto = (Mantenimiento)((Switch)sender).BindingContext;

            // Turning the switch off removes the terminal from favourites and turning it on adds
            // it; both calls block until the service answers.
            if (!((ToggledEventArgs)e).Value)
            {
                eliminarFavorito(manto.terminalId);
            }
            else {
                anadirFavorito(manto.terminalId);
            }



        }

        
        private void eliminarFavorito(string terminalId)
        {
            // A new SOAP client is created for each call, and the request names the company, the
            // logged-in user and the terminal.
            SRFavoritos.WSFavMantenimientosSoapClient wsFavoritos = new SRFavoritos.WSFavMantenimientosSoapClient();

            Usuario usuario = (Usuario)App.Current.Properties["usuario"];
            SRFavoritos.FiltroFavMantenimientos.Eliminar eliminarFavorito = new SRFavoritos.FiltroFavMantenimientos.Eliminar();
            eliminarFavorito.EmpresaId = usuario.idEmpresa;
            eliminarFavorito.UsuarioLogado = usuario.numeroLegajo;
            eliminarFavorito.TerminalId = terminalId;


            SRFavoritos.eliminarMantenimientoFavoritoResponse responseFavorito = wsFavoritos.eliminarMantenimientoFavoritoAsync(eliminarFavorito).Result;

            // A null respuetaFavorito is treated as success; any non-null response shows the
            // failure alert. DisplayAlert is not awaited, so the method returns while the alert is
            // still open.
            if (responseFavorito.respuetaFavorito == null)
            {
                DisplayAlert("", "Favorito eliminado correctamente", "Cerrar");
                return;
            }

            DisplayAlert("", "No se ha podido eliminar el favorito", "Cerrar");
           

        }

        private void anadirFavorito(string terminalId)
        {
            // Same request pattern as eliminarFavorito, using the Agregar filter type and
            // agregarMantenimientoFavoritoAsync.
            SRFavoritos.WSFavMantenimientosSoapClient wsFavoritos = new SRFavoritos.WSFavMantenimientosSoapClient();

            Usuario usuario = (Usuario)App.Current.Properties["usuario"];
            SRFavoritos.FiltroFavMantenimientos.Agregar addFavorito = new SRFavoritos.FiltroFavMantenimientos.Agregar();
            addFavorito.EmpresaId = usuario.idEmpresa;
            addFavorito.UsuarioLogado = usuario.numeroLegajo;
            addFavorito.TerminalId = terminalId;


            SRFavoritos.agregarMantenimientoFavoritoResponse responseRemove = wsFavoritos.agregarMantenimientoFavoritoAsync(addFavorito).Result;

            // As with removal, a null respuestaFavorito counts as success and anything else
            // produces the failure alert.
            if (responseRemove.respuestaFavorito == null)
            {
               DisplayAlert("", "Favorito añadido correctamente", "Cerrar");
               return;
            }

            DisplayAlert("", "No se ha podido añadir el favorito", "Cerrar");
           

        }
        
        public async void abrirObservacion(object sender, EventArgs e)
        {


            // Without a connection the method returns silently, before any download.
            if (!Utils.ComprobarConexion())
            {
                return;
            }


            try
            {
                // The sender is the tapped Image, whose BindingContext is the row's Mantenimiento.
                // The selection is stored in DataCollection as in AbrirPDF.
                Mantenimiento mantenimiento = (Mantenimiento)((Image)sender).BindingContext;
                DataManager.DataCollection.clienteSeleccionado = mantenimiento.nombreCliente;
                DataManager.DataCollection.mantenimientoSeleccionado = mantenimiento;

                var webClient = new System.Net.WebClient();
                // Downloads the observations as JSON synchronously, with the terminal id added as
                // the IdTerminal query parameter to consultaMantenimientoURL.
                var json = webClient.DownloadString(DataManager.DataCollection.consultaMantenimientoURL + "?IdTerminal=" + mantenimiento.terminalId);

                List<ObservacionesCliente> Observaciones = JsonConvert.DeserializeObject<List<ObservacionesCliente>>(json).ToList();



                var vistaObservaciones = new FendaFen.Portable.Observaciones();
                vistaObservaciones.lblTextoObs.Text = MainPage.menslocal("observacionestitulo");
                vistaObservaciones.lblTotaldatosObs.Text = mantenimiento.numhistoricos.ToString();
                vistaObservaciones.botonExitoBuscar.Text = mantenimiento.descTransaccion;
                vistaObservaciones.botonFalloBuscar.Text = mantenimiento.descripcionServicio;
                // For route entries the description shows direccion, or a single space when it is
                // null; other entries show textoPDA.
                vistaObservaciones.labelTextoDescServicio.Text = mantenimiento.esRuta == "true" ? (mantenimiento.direccion == null ? " " : mantenimiento.direccion) : mantenimiento.textoPDA;
                vistaObservaciones.labelTextoDescTecnica.Text = "ID" + mantenimiento.terminalId;

                // Replaces the numhistoricos count set above with the number of observations
                // actually downloaded; for example, a JSON array of 4 items shows "4".
                vistaObservaciones.lblTotaldatosObs.Text = JsonConvert.DeserializeObject<List<ObservacionesCliente>>(json).ToList().Count().ToString();
                // The observations page binds directly to the downloaded list.
                vistaObservaciones.BindingContext = JsonConvert.DeserializeObject<List<ObservacionesCliente>>(json).ToList();
                
                // The refresh handler downloads and rebinds in the same way. It keeps the current
                // description when the new value is null, and it ignores any error so the page
                // stays as it was.
                vistaObservaciones.refreshButton.Clicked += async (s, n) =>
                {
                    try { 

                        var webClient2 = new System.Net.WebClient();
                        var json2 = webClient2.DownloadString(DataManager.DataCollection.consultaMantenimientoURL + "?IdTerminal=" + mantenimiento.terminalId);

                        List<ObservacionesCliente> Observaciones2 = JsonConvert.DeserializeObject<List<ObservacionesCliente>>(json2).ToList();

                        vistaObservaciones.lblTextoObs.Text = MainPage.menslocal("observacionestitulo");
                        vistaObservaciones.lblTotaldatosObs.Text = mantenimiento.numhistoricos.ToString();
                        vistaObservaciones.botonExitoBuscar.Text = mantenimiento.descTransaccion;
                        vistaObservaciones.botonFalloBuscar.Text = mantenimiento.descripcionServicio;
                        var newSource = mantenimiento.esRuta == "true" ? (mantenimiento.direccion == null ? " " : mantenimiento.direccion) : mantenimiento.textoPDA;
                        vistaObservaciones.labelTextoDescServicio.Text = (newSource != null) ? newSource : vistaObservaciones.labelTextoDescServicio.Text;
                        vistaObservaciones.labelTextoDescTecnica.Text = "ID" + mantenimiento.terminalId;

                        vistaObservaciones.lblTotaldatosObs.Text = JsonConvert.DeserializeObject<List<ObservacionesCliente>>(json2).ToList().Count().ToString();
                        vistaObservaciones.BindingContext = JsonConvert.DeserializeObject<List<ObservacionesCliente>>(json2).ToList();
                    }
                    catch(Exception e2)
                    {

                    }
                };

                
                // Pushed only after the download and parsing succeed; any exception before this
                // point shows its message in an alert instead.
                await Application.Current.MainPage.Navigation.PushAsync(vistaObservaciones);

            }
            catch (Exception error)
            {
                await DisplayAlert("", error.Message, "Cerrar");

                return;
            }

        }

        private DataTemplate CrearPlantillaMantenimiento()
        {
            return new DataTemplate(() =>
            {
                // Each row is a grid with a translucent dark background, since the int overload of
                // FromRgba scales 153 to an alpha of 0.6. The eight star columns total 98 parts,
                // so column 1 gets 36/98, about 37% of the row width.
                Grid fila = new Grid { BackgroundColor = Color.FromRgba(49, 49, 57, 153) };
                fila.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                fila.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(36, GridUnitType.Star) });
                fila.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20, GridUnitType.Star) });
                fila.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
                fila.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
                fila.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(7, GridUnitType.Star) });
                fila.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(7, GridUnitType.Star) });
                fila.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(7, GridUnitType.Star) });

                TapGestureRecognizer tapFila = new TapGestureRecognizer();
                // Binding "." passes the row's item itself as the tap parameter.
                tapFila.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                tapFila.Tapped += SeleccionarMantenimiento;
                fila.GestureRecognizers.Add(tapFila);

                Label labelNombre = new Label
                {
                    LineBreakMode = LineBreakMode.WordWrap,
                    Style = ObtenerEstilo("textolistado_key"),
                    VerticalOptions = LayoutOptions.Start
                };
                labelNombre.SetBinding(Label.TextProperty, "nombreMantenimiento");
                // Column order: 0 status mark, 1 name, 2 next date, 3 remaining hours, 4 estimated
                // time, 5 PDF icon, 6 observations icon, 7 favourite switch.
                Grid.SetColumn(labelNombre, 1);
                fila.Children.Add(labelNombre);

                Label labelFecha = new Label
                {
                    Style = ObtenerEstilo("textolistado_key"),
                    VerticalOptions = LayoutOptions.Center
                };
                labelFecha.SetBinding(Label.TextProperty, "fechaProximo");
                Grid.SetColumn(labelFecha, 2);
                fila.Children.Add(labelFecha);

                Label labelHoras = new Label
                {
                    Style = ObtenerEstilo("textolistado_key"),
                    VerticalOptions = LayoutOptions.Center
                };
                labelHoras.SetBinding(Label.TextProperty, "horasRestantesAux");
                Grid.SetColumn(labelHoras, 3);
                fila.Children.Add(labelHoras);

                Label labelTiempo = new Label
                {
                    Style = ObtenerEstilo("textolistado_key"),
                    VerticalOptions = LayoutOptions.Center
                };
                labelTiempo.SetBinding(Label.TextProperty, "tiempoEstimadoAux");
                Grid.SetColumn(labelTiempo, 4);
                fila.Children.Add(labelTiempo);

                Image imagenPdf = new Image
                {
                    HorizontalOptions = LayoutOptions.Center,
                    Source = "descargarpdf.png",
                    WidthRequest = 35
                };
                // Visibility is bound to tienePDF, and the two triggers below also set the icon
                // visible when tienePDF or esRuta equals "true".
                imagenPdf.SetBinding(VisualElement.IsVisibleProperty, "tienePDF");
                Grid.SetColumn(imagenPdf, 5);

                TapGestureRecognizer tapPdf = new TapGestureRecognizer();
                tapPdf.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                // Tapping the icon opens the PDF flow, with the row item passed as
                // TappedEventArgs.Parameter.
                tapPdf.Tapped += AbrirPDF;
                imagenPdf.GestureRecognizers.Add(tapPdf);

                DataTrigger triggerPdf = new DataTrigger(typeof(Image)) { Binding = new Binding("tienePDF"), Value = "true" };
                triggerPdf.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = true });
                imagenPdf.Triggers.Add(triggerPdf);

                DataTrigger triggerRuta = new DataTrigger(typeof(Image)) { Binding = new Binding("esRuta"), Value = "true" };
                triggerRuta.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = true });
                imagenPdf.Triggers.Add(triggerRuta);

                fila.Children.Add(imagenPdf);

                // Rounded status mark in the narrow first column; its color and visibility come
                // from colorEstado and colorVisible.
                Frame marcaEstado = new Frame { CornerRadius = 10 };
                marcaEstado.SetBinding(VisualElement.BackgroundColorProperty, "colorEstado");
                marcaEstado.SetBinding(VisualElement.IsVisibleProperty, "colorVisible");
                Grid.SetColumn(marcaEstado, 0);
                fila.Children.Add(marcaEstado);

                Image imagenObservaciones = new Image
                {
                    Aspect = Aspect.AspectFit,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    Source = "ObservacionesMantenimiento.png",
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                Grid.SetColumn(imagenObservaciones, 6);

                TapGestureRecognizer tapObservaciones = new TapGestureRecognizer();
                tapObservaciones.SetBinding(TapGestureRecognizer.CommandParameterProperty, "textoMantenimiento");
                // abrirObservacion reads the maintenance from the Image's BindingContext, not from
                // this recognizer's parameter.
                tapObservaciones.Tapped += abrirObservacion;
                imagenObservaciones.GestureRecognizers.Add(tapObservaciones);
                fila.Children.Add(imagenObservaciones);

                Grid gridFavorito = new Grid { VerticalOptions = LayoutOptions.Center };
                gridFavorito.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                Grid.SetColumn(gridFavorito, 7);

                // The separator line is white on UWP and transparent on Android and iOS, so it is
                // only visible on UWP.
                OnPlatform<Color> fondoSeparador = new OnPlatform<Color>();
                fondoSeparador.Platforms.Add(new On { Platform = new List<string> { Device.UWP }, Value = Color.White });
                fondoSeparador.Platforms.Add(new On { Platform = new List<string> { Device.Android, Device.iOS }, Value = Color.Transparent });

                // Margin 47 left and right and 7 top and bottom makes a 1-unit-high line inset on
                // both sides.
                Frame separador = new Frame
                {
                    Margin = new Thickness(47, 7),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Padding = new Thickness(0),
                    CornerRadius = 10,
                    HasShadow = false,
                    HeightRequest = 1,
                    BackgroundColor = fondoSeparador
                };
                Grid.SetRow(separador, 0);
                gridFavorito.Children.Add(separador);

                Switch toggleSwitch = new Switch
                {
                    StyleId = "ToggleSwitch",
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    Style = ObtenerEstilo("switch_key"),
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                // Each toggle calls modificarMantenimiento, which immediately adds or removes the
                // favourite through the service.
                toggleSwitch.Toggled += modificarMantenimiento;
                gridFavorito.Children.Add(toggleSwitch);

                fila.Children.Add(gridFavorito);

                // The Telerik list needs its cells wrapped in a ListViewTemplateCell.
                return new ListViewTemplateCell { View = fila };
            });
        }

        private Style ObtenerEstilo(string clave)
        {
            // Looks in the page's own resources first and falls back to the application resources.
            // The application lookup throws if the key is missing there too, and the cast throws
            // if the resource is not a Style.
            if (Resources != null && Resources.TryGetValue(clave, out object estilo))
            {
                return (Style)estilo;
            }

            return (Style)Application.Current.Resources[clave];
        }

    }

}
