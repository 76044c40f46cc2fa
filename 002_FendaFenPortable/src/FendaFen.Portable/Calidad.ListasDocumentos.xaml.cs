/*
 * A Xamarin.Forms page that fetches five document lists through CalidadViewModel and shows one of
 * them in a data grid, chosen by the selected portal button. OnAppearing picks a page path from
 * the tab index and builds a caret-separated header string. Only while the static busquedainttime
 * flag is false does it clear the lists, start MostrarCargando (which replaces the collections and
 * rebinds the grid), run Checkupdates (which sets getsize) and bind the current list. Devolver
 * resets that flag before leaving, so the next appearance reloads. Every size change rebuilds the
 * grid's columns and commands through SetColumns.
 */
using FendaFen.Portable.Auxiliares;
using FendaFen.Portable.Idiomas;
using FendaFen.Portable.Interfaces;
using FendaFen.Portable.Modelos;
using FendaFen.Portable.ViewModels.Calidad;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Telerik.XamarinForms.DataGrid;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FendaFen.Portable
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Calidad : ContentPage
    {
        /// <summary>
        /// Set by Checkupdates; SyncAsync only opens a list for editing while this is true. It is
        /// static, so all instances of the page share it.
        /// </summary>
        static bool getsize;
        static bool orden = false;
        private string listado = "";
        private ObservableCollection<CDocumentosSistemaGestion> precalificadoraitems;
        private ObservableCollection<CDocumentosSistemaGestion> protitems;
        private ObservableCollection<CDocumentosSistemaGestion> tecnicaitems;
        private ObservableCollection<CDocumentosSistemaGestion> medioambienteitems;
        private ObservableCollection<CDocumentosSistemaGestion> certificadositems;
        private string direccion = "";
        /// <summary>
        /// Static and public, so it is shared by every Calidad instance. It is true once a load has
        /// started, and Devolver sets it back to false.
        /// </summary>
        public static bool busquedainttime;
        private string cabeceras = "";
        private CalidadViewModel viewModel;

        public Calidad()
        {
            InitializeComponent();
            Title = Literals.GetText("txtTitleApp");
            precalificadoraitems = new ObservableCollection<CDocumentosSistemaGestion>();
            protitems = new ObservableCollection<CDocumentosSistemaGestion>();
            tecnicaitems = new ObservableCollection<CDocumentosSistemaGestion>();
            medioambienteitems = new ObservableCollection<CDocumentosSistemaGestion>();
            certificadositems = new ObservableCollection<CDocumentosSistemaGestion>();
            CargarBotones();
            // Indexing [1] needs at least two grouping items. SelectedButton 1 matches the
            // precalificadora list in CogerListasYAsignarlistas.
            groupingDocument.SelectedGroupingItem = groupingDocument.GroupingItems[1];
            portalbuttontabs.SelectedButton = 1;
            viewModel = new CalidadViewModel();
        }

        protected override void OnAppearing()
        {
            // Any other tab index keeps the previous direccion, which is "" on a new page.
            if (tab.SelectedIndex == 0)
            {
                direccion = "_layouts/15/CalidadManager/DocsPrecualificadora.aspx";
            }
            else if (tab.SelectedIndex == 1)
            {
                direccion = "_layouts/15/CalidadManager/DocsProyectos.aspx";
            }

            // The view model gets these field names joined by '^' together with the list title and
            // page path.
            cabeceras = "pathfile^cp^rating^filename^zentaria0_apcccavcodigo^versionlabel^zentaria0_cccavestado^expirationdate" +
                        "^id^effectivedate^zentaria0_apVersionxpatron^zentaria0_apCodigoxpatron^zentaria0_apDescargaxpatron^zentaria0_apdocobsoleto^zentaria0_apfechanulo^zentaria0_apobservacionnulo^zentaria0_apusuarionulo^zentaria0_apUrlxpatron^zentaria0_apDocAnulado";
            if (!busquedainttime)
            {
                // The grid is unbound before the clear, so emptying the bound collections does not
                // feed it item-by-item removals.
                dataGridDocumentos.ItemsSource = null;
                LimpiarListas();
                busquedainttime = true;
                base.OnAppearing();
                getsize = false;
                // This runs synchronously only until its first await. The calls below start while
                // loading is still going on.
                Task<bool> result = MostrarCargando();
                Checkupdates();
                // This binds the collections that were just emptied. MostrarCargando later swaps
                // in new instances and binds again.
                CogerListasYAsignarlistas();
            }
        }

        /// <summary>
        /// Returns true only when at least one of the five lists has items. On false the grid keeps
        /// whatever it was bound to before.
        /// </summary>
        public async Task<bool> MostrarCargando()
        {
            try
            {
                await auxLoading.FadeTo(1, 10);
                await Task.Delay(50);
                // Checkupdates sets the grid visible again when it finishes its checks.
                dataGridDocumentos.IsVisible = false; ;
                // Android uses GetDocumentsandroid and every other platform uses
                // GetDocumentsCalidad, with the same five titles and arguments.
                if (Device.RuntimePlatform == Device.Android)
                {
                    precalificadoraitems = viewModel.GetDocumentsandroid("Lista de Documentación de Precalificadora de Obras", direccion, cabeceras);
                    protitems = viewModel.GetDocumentsandroid("Lista de Documentación del PRO", direccion, cabeceras);
                    tecnicaitems = viewModel.GetDocumentsandroid("Lista de Documentación de Pliego de Condiciones Particulares Técnicas", direccion, cabeceras);
                    medioambienteitems = viewModel.GetDocumentsandroid("Lista de Documentación de Medio Ambiente", direccion, cabeceras);
                    certificadositems = viewModel.GetDocumentsandroid("Lista de Documentación de Certificados", direccion, cabeceras);
                }
                else
                {
                    precalificadoraitems = viewModel.GetDocumentsCalidad("Lista de Documentación de Precalificadora de Obras", direccion, cabeceras);
                    protitems = viewModel.GetDocumentsCalidad("Lista de Documentación del PRO", direccion, cabeceras);
                    tecnicaitems = viewModel.GetDocumentsCalidad("Lista de Documentación de Pliego de Condiciones Particulares Técnicas", direccion, cabeceras);
                    medioambienteitems = viewModel.GetDocumentsCalidad("Lista de Documentación de Medio Ambiente", direccion, cabeceras);
                    certificadositems = viewModel.GetDocumentsCalidad("Lista de Documentación de Certificados", direccion, cabeceras);
                }
                // If all five counts are 0, the loader fades out and the grid is not rebound.
                if (precalificadoraitems.Count == 0 && protitems.Count == 0 && tecnicaitems.Count == 0 && medioambienteitems.Count == 0 && certificadositems.Count == 0)
                {
                    await auxLoading.FadeTo(0, 10);
                    return false;
                }
                else
                {
                    // A rebind is needed because the fields now hold new collection instances, not
                    // the ones the grid was bound to.
                    CogerListasYAsignarlistas();
                    await auxLoading.FadeTo(0, 10);
                    return true;
                }
            }
            catch
            {
                await auxLoading.FadeTo(0, 10);
                return false;
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // Layout can run many times. SetColumns clears the grid before adding, so commands and
            // columns are not duplicated.
            SetColumns();
        }

        async Task Checkupdates()
        {
            try
            {
                // With no network, getsize stays as it was, which is false after OnAppearing, so
                // SyncAsync will refuse to open lists.
                if (Xamarin.Essentials.Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.None)
                {
                    await this.DisplayAlert(Literals.GetText("txtError"), Literals.GetText("txtSIN_CONEXION"), Literals.GetText("txtOk"));

                    await auxLoading.FadeTo(0, 10);
                }
                else
                {
                    var result = await App.PositionService.GetPositionAsync(direccion);
                    // When IsValid is true, the comment is shown and editing is blocked. Otherwise
                    // getsize becomes true.
                    if (result.IsValid)
                    {
                        await this.DisplayAlert(Literals.GetText("txtError"), result.Comment, Literals.GetText("txtOk"));
                        getsize = false;
                    }
                    else
                    {
                        getsize = true;
                    }
                }
                dataGridDocumentos.IsVisible = true;
            }
            catch (Exception)
            {
                getsize = false;
            }
        }

        /// <summary>
        /// Opens the matching list by the title given, waits 100 ms, then reloads all five lists. A
        /// title that matches no case skips the edit but still reloads.
        /// </summary>
        async Task SyncAsync(string documento)
        {
            if (getsize == true)
            {
                switch (documento)
                {
                    case "Lista de Documentación de Precalificadora de Obras":
                        await DependencyService.Get<IDocumentEditingService>().EditAsync(Constants.UrlSharePoint + "" + Constants.UrlSite + "/Lists/Lista de Documentacin de Precalificadora de Obras");
                        break;

                    case "Lista de Documentación del PRO":
                        await DependencyService.Get<IDocumentEditingService>().EditAsync(Constants.UrlSharePoint + "" + Constants.UrlSite + "/Lists/Lista de Documentacin del PRO");
                        break;

                    case "Lista de Documentación de Pliego de Condiciones Particulares Técnicas":
                        await DependencyService.Get<IDocumentEditingService>().EditAsync(Constants.UrlSharePoint + "" + Constants.UrlSite + "/Lists/Lista de Documentacin de Pliego de");
                        break;

                    case "Lista de Documentación de Medio Ambiente":
                        await DependencyService.Get<IDocumentEditingService>().EditAsync(Constants.UrlSharePoint + "" + Constants.UrlSite + "/Lists/Lista de Documentación de Medio Ambiente");
                        break;

                    case "Lista de Documentación de Certificados":
                        await DependencyService.Get<IDocumentEditingService>().EditAsync(Constants.UrlSharePoint + "" + Constants.UrlSite + "/Lists/Lista de Documentación de Certificados");
                        break;
                }
                await Task.Delay(100);
                await MostrarCargando();
            }
            else
            {
                await this.DisplayAlert(Literals.GetText("txtError"), Literals.GetText("txtNewVersionError"), Literals.GetText("txtOk"));
            }
        }

        /// <summary>
        /// The order matters. Clear removes every command, CargarBotones adds the three again, and
        /// only then can the Group command be found and enabled. Without CargarBotones,
        /// FirstOrDefault at the Group lookup would return null.
        /// </summary>
        public void SetColumns()
        {
            dataGridDocumentos.Columns.Clear();
            dataGridDocumentos.Commands.Clear();
            dataGridDocumentos.GroupingItems.Clear();
            CargarBotones();
            // FirstOrDefault leaves the selection null if no grouping item has ValuePath
            // "TituloListado".
            groupingDocument.SelectedGroupingItem = groupingDocument.GroupingItems.FirstOrDefault(gi => gi.ValuePath == "TituloListado");
            dataGridDocumentos.Commands.FirstOrDefault(hi => hi.Id == CommandIds.Group).IsEnabled = true;

            // The grid gets a single text column, bound to nSerie and sorted ascending.
            DataGridColumn column = new DataGridTextColumn
            {
                HeaderText = string.Format(Literals.GetText("txtHeaderDocdesc")),
                ValueBinding = new Binding("nSerie", BindingMode.OneWay),
            };

            column.AreTotalsVisible = true;
            column.SortingDirection = ListSortDirection.Ascending;
            column.CellStyle = (Style)Resources["ColumnDocName_key"];

            // The bands are 340–399, 400–449 and 450–499, with everything else falling to the last
            // branch. Each branch assigns the header style from the same resource key.
            if (globalsettings.WidthScreen >= 340 & globalsettings.WidthScreen < 400)
            {
                column.ColumnHeaderStyle = (Style)Resources["ColumnHeaderCenterStyle_key"];
            }
            else if (globalsettings.WidthScreen >= 400 & globalsettings.WidthScreen < 450)
            {
                column.ColumnHeaderStyle = (Style)Resources["ColumnHeaderCenterStyle_key"];
            }
            else if (globalsettings.WidthScreen >= 450 & globalsettings.WidthScreen < 500)
            {
                column.ColumnHeaderStyle = (Style)Resources["ColumnHeaderCenterStyle_key"];
            }
            else
            {
                column.ColumnHeaderStyle = (Style)Resources["ColumnHeaderCenterStyle_key"];
            }
            dataGridDocumentos.Columns.Add(column);

            // CargarBotones adds none of these three commands. The null checks let the method go
            // on when they are not present.
            var columnChooser = dataGridDocumentos.Commands.FirstOrDefault(hi => hi.Id == CommandIds.ShowColumnChooser);
            if (columnChooser != null) columnChooser.IsEnabled = false;
            var filterEditor = dataGridDocumentos.Commands.FirstOrDefault(hi => hi.Id == CommandIds.ShowFilterEditor);
            if (filterEditor != null) filterEditor.IsEnabled = false;
            var groupByColumn = dataGridDocumentos.Commands.FirstOrDefault(hi => hi.Id == CommandIds.GroupByColumn);
            if (groupByColumn != null) groupByColumn.IsEnabled = false;
        }

        /// <summary>
        /// Buttons 1 to 5 map to precalificadora, PRO, técnica, medio ambiente and certificados.
        /// Any other value leaves ItemsSource unchanged.
        /// </summary>
        private void CogerListasYAsignarlistas()
        {
            if (portalbuttontabs.SelectedButton == 1)
            {
                dataGridDocumentos.ItemsSource = precalificadoraitems;
            }
            else if (portalbuttontabs.SelectedButton == 2)
            {
                dataGridDocumentos.ItemsSource = protitems;
            }
            else if (portalbuttontabs.SelectedButton == 3)
            {
                dataGridDocumentos.ItemsSource = tecnicaitems;
            }
            else if (portalbuttontabs.SelectedButton == 4)
            {
                dataGridDocumentos.ItemsSource = medioambienteitems;
            }
            else if (portalbuttontabs.SelectedButton == 5)
            {
                dataGridDocumentos.ItemsSource = certificadositems;
            }
        }

        /// <summary>
        /// This clears the instances the fields hold now. Any grid bound to one of them is emptied
        /// through collection notifications.
        /// </summary>
        private void LimpiarListas()
        {
            precalificadoraitems.Clear();
            protitems.Clear();
            tecnicaitems.Clear();
            medioambienteitems.Clear();
            certificadositems.Clear();
        }

        /// <summary>
        /// Adds three commands: sort editor, group, and close dialog with a localized icon. Each
        /// call appends again, so callers clear the command list first.
        /// </summary>
        private void CargarBotones()
        {
            DataGridCommand buttonSort;
            buttonSort = new DataGridCommand(CommandIds.ShowSortEditor) { Title = string.Format(Literals.GetText("txtCommandListado")) };
            dataGridDocumentos.Commands.Add(buttonSort);
            DataGridCommand buttonGroup;
            buttonGroup = new DataGridCommand(CommandIds.Group) { Title = string.Format(Literals.GetText("txtCommandGroup")) };
            dataGridDocumentos.Commands.Add(buttonGroup);
            DataGridCommand closeButtonDialog;
            closeButtonDialog = new DataGridCommand(CommandIds.CloseDialog);
            closeButtonDialog.Icon = Literals.GetText("txtCommandCloseDialogIconCalidad");
            dataGridDocumentos.Commands.Add(closeButtonDialog);
        }

        void TapGestureRecognizer_Tapped(object sender, System.EventArgs e)
        {
            // This sets the static orden flag before going back.
            orden = true;
            Devolver();
        }

        void Devolver(object sender, System.EventArgs e)
        {
            Devolver();
        }

        void Devolver()
        {
            // Resetting the shared flag makes the next appearance of a Calidad page fetch again.
            // The pop is started but not awaited.
            busquedainttime = false;
            Navigation.PopAsync();
        }

        /// <summary>
        /// For tab 0 or 1, the grouping falls back to the second item when nothing is selected or
        /// the selection has no property descriptor. Changing tabs does not change direccion; only
        /// OnAppearing sets it.
        /// </summary>
        void Tab_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            if (this.tab.SelectedIndex == 0)
            {
                if (groupingDocument.SelectedGroupingItem == null || groupingDocument.SelectedGroupingItem.PropertyDescriptor == null)
                {
                    groupingDocument.SelectedGroupingItem = groupingDocument.GroupingItems[1];
                }
            }
            if (this.tab.SelectedIndex == 1)
            {
                if (groupingDocument.SelectedGroupingItem == null || groupingDocument.SelectedGroupingItem.PropertyDescriptor == null)
                {
                    groupingDocument.SelectedGroupingItem = groupingDocument.GroupingItems[1];
                }
            }
        }

        void PortalButtonTabs_ButtonTapped(object sender, ButtonTappedEventArgs e)
        {
            // The new list is bound first, then the columns, commands and grouping are rebuilt for
            // it.
            CogerListasYAsignarlistas();
            SetColumns();
        }
    }
}
