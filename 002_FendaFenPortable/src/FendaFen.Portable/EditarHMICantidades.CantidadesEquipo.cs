/*
 * Shows an equipment's HMI quantity records in a Telerik data grid that has a checkbox column for
 * picking rows. The constructor localizes the labels and builds every grid column in code. Each
 * checkbox change goes through Comprobar_Seleccionados, which writes the state to the row and to
 * listModelocantidad and publishes a selection count to HMICantidadesViewModel. The add, save and
 * cancel handlers navigate through NavigationService with the static equipo, so it must be set
 * before they run. Deletion asks for confirmation, calls ConexionAPI, reloads the list into
 * HMICantidadesViewModel and rebinds the grid.
 */
using Plugin.Connectivity;
using System;
using System.Collections.ObjectModel;
using System.IO;
using FendaFen.Portable.localService;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FendaFen.Portable
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditarHMICantidades : ContentPage
    {
        /// <summary>
        /// Static, so every instance of this page shares it; the add, save and cancel handlers pass
        /// it to NavigationService, and the delete handler reads its id and ev_empresa to reload
        /// the list.
        /// </summary>
        public static Equipo equipo;
        public static bool recuperarCantidades;
        /// <summary>
        /// Per-page collection whose seleccionado flags Comprobar_Seleccionados keeps in step with
        /// the checkbox column, matching rows by id.
        /// </summary>
        public ObservableCollection<modelo_equipo_cantidad> listModelocantidad = new ObservableCollection<modelo_equipo_cantidad>();

        public EditarHMICantidades()
        {
            InitializeComponent();

            Telerik.XamarinForms.Input.RadButton test_Menu_button = this.FindByName<Telerik.XamarinForms.Input.RadButton>("test_Menu_button");
            TelerikCambios.cambioBotonMenu(ref test_Menu_button);
            lbl_tituloVentana.Text = AppResources.Edithmicantidades;
            HMICantidades_fecha.Header = AppResources.CommonDate;
            HMICantidades_maquina.Header = AppResources.CommonMachine;
            HMICantidades_operario.Header = AppResources.CommonOperario;
            HMICantidades_terminadas.Header = AppResources.CommonDone;
            HMICantidades_achatarradas.Header = AppResources.CommonScrap;
            HMICantidades_apartadas.Header = AppResources.CommonReserved;
            Annadir_HMICantidades.Text = AppResources.CommonAnnadir;
            Eliminar_HMICantidades.Text = AppResources.CommonEliminar;
            Guardar_HMICantidades.Text = AppResources.CommonGuardar;
            Cancelar_HMICantidades.Text = AppResources.CommonCancelar;
            // The columns are cleared and then rebuilt below, so afterwards the grid has exactly
            // the seven columns added in this constructor; the empty-content text is what the grid
            // shows when it has no rows.
            gridHMICantidades.Columns.Clear();
            gridHMICantidades.EmptyContent = AppResources.CommonCantidadNo;

            // Template Fecha
            Telerik.XamarinForms.DataGrid.DataGridTextColumn texto = new Telerik.XamarinForms.DataGrid.DataGridTextColumn();
            texto.PropertyName = "fecha";
            texto.Header = AppResources.CommonDate;
            texto.Width = new Telerik.XamarinForms.DataGrid.GridLength(100);
            texto.HeaderTextColor = Color.White;
            texto.HorizontalTextAlignment = Xamarin.Forms.TextAlignment.Center;
            texto.TextColor = Color.Black;
            texto.CellBackgroundColor = Color.White;
            texto.BackgroundColor = Color.White;
            // Every column is inserted at index 0, so each new one goes in front of the one
            // before. The final left-to-right order is Seleccionar, Apartadas, Achatarradas,
            // Terminadas, Operario, Maquina, Fecha, which is the reverse of the order in this
            // constructor.
            gridHMICantidades.Columns.Insert(0, (Telerik.XamarinForms.DataGrid.DataGridColumn)texto);

            // Template Maquina
            Telerik.XamarinForms.DataGrid.DataGridTextColumn texto2 = new Telerik.XamarinForms.DataGrid.DataGridTextColumn();
            texto2.PropertyName = "id_maquina";
            texto2.Header = AppResources.CommonMachine;
            texto2.Width = new Telerik.XamarinForms.DataGrid.GridLength(100);
            texto2.HeaderTextColor = Color.White;
            texto2.HorizontalTextAlignment = Xamarin.Forms.TextAlignment.Center;
            texto2.TextColor = Color.Black;
            texto2.CellBackgroundColor = Color.White;
            texto2.BackgroundColor = Color.White;
            gridHMICantidades.Columns.Insert(0, (Telerik.XamarinForms.DataGrid.DataGridColumn)texto2);

            // Template Operario
            Telerik.XamarinForms.DataGrid.DataGridTextColumn texto3 = new Telerik.XamarinForms.DataGrid.DataGridTextColumn();
            texto3.PropertyName = "id_operario";
            texto3.Header = AppResources.CommonOperario;
            texto3.Width = new Telerik.XamarinForms.DataGrid.GridLength(100);
            texto3.HeaderTextColor = Color.White;
            texto3.HorizontalTextAlignment = Xamarin.Forms.TextAlignment.Center;
            texto3.TextColor = Color.Black;
            texto3.CellBackgroundColor = Color.White;
            texto3.BackgroundColor = Color.White;
            gridHMICantidades.Columns.Insert(0, (Telerik.XamarinForms.DataGrid.DataGridColumn)texto3);

            // Template Terminadas
            Telerik.XamarinForms.DataGrid.DataGridTextColumn texto4 = new Telerik.XamarinForms.DataGrid.DataGridTextColumn();
            texto4.PropertyName = "terminadas";
            // Unlike the date, machine and operator columns, this header and the next two are
            // literal strings, not AppResources values.
            texto4.Header = "Terminadas";
            texto4.Width = new Telerik.XamarinForms.DataGrid.GridLength(100);
            texto4.HeaderTextColor = Color.White;
            texto4.HorizontalTextAlignment = Xamarin.Forms.TextAlignment.Center;
            texto4.TextColor = Color.Black;
            texto4.CellBackgroundColor = Color.White;
            texto4.BackgroundColor = Color.White;
            gridHMICantidades.Columns.Insert(0, (Telerik.XamarinForms.DataGrid.DataGridColumn)texto4);

            // Template Achatarradas
            Telerik.XamarinForms.DataGrid.DataGridTextColumn texto5 = new Telerik.XamarinForms.DataGrid.DataGridTextColumn();
            texto5.PropertyName = "achatarradas";
            texto5.Header = "Achatarradas";
            texto5.Width = new Telerik.XamarinForms.DataGrid.GridLength(100);
            texto5.HeaderTextColor = Color.White;
            texto5.HorizontalTextAlignment = Xamarin.Forms.TextAlignment.Center;
            texto5.TextColor = Color.Black;
            texto5.CellBackgroundColor = Color.White;
            texto5.BackgroundColor = Color.White;
            gridHMICantidades.Columns.Insert(0, (Telerik.XamarinForms.DataGrid.DataGridColumn)texto5);

            // Template Apartadas
            Telerik.XamarinForms.DataGrid.DataGridTextColumn texto6 = new Telerik.XamarinForms.DataGrid.DataGridTextColumn();
            texto6.PropertyName = "apartadas";
            texto6.Header = "Apartadas";
            texto6.Width = new Telerik.XamarinForms.DataGrid.GridLength(100);
            texto6.HeaderTextColor = Color.White;
            texto6.HorizontalTextAlignment = Xamarin.Forms.TextAlignment.Center;
            texto6.TextColor = Color.Black;
            texto6.CellBackgroundColor = Color.White;
            texto6.BackgroundColor = Color.White;
            gridHMICantidades.Columns.Insert(0, (Telerik.XamarinForms.DataGrid.DataGridColumn)texto6);

            // Template Seleccionar
            Telerik.XamarinForms.DataGrid.DataGridTemplateColumn tempColTipo = new Telerik.XamarinForms.DataGrid.DataGridTemplateColumn();
            tempColTipo.PropertyName = "seleccionado";
            tempColTipo.DataMemberBinding = new Binding("seleccionado");
            tempColTipo.Header = AppResources.Seleccionar;
            tempColTipo.Width = new Telerik.XamarinForms.DataGrid.GridLength(50);
            tempColTipo.HeaderTextColor = Color.White;
            tempColTipo.BackgroundColor = Color.White;
            tempColTipo.HorizontalTextAlignment = Xamarin.Forms.TextAlignment.Center;
            // The factory runs for each cell the grid creates, so every generated CheckBox gets
            // its own binding and its own subscription to Comprobar_Seleccionados.
            tempColTipo.CellTemplate = new DataTemplate((Func<object>)(() =>
            {
                CheckBox checkBox = new CheckBox()
                {
                    HorizontalOptions = LayoutOptions.Center
                };
                // TwoWay lets a click write seleccionado back to the row object, as well as show
                // the row's current value.
                checkBox.SetBinding(CheckBox.IsCheckedProperty, (BindingBase)new Binding()
                {
                    Mode = BindingMode.TwoWay,
                    Path = "seleccionado"
                });
                checkBox.SetValue(CheckBox.ColorProperty, (object)Color.Black);
                checkBox.CheckedChanged += new EventHandler<CheckedChangedEventArgs>(Comprobar_Seleccionados);
                return (object)checkBox;
            }));
            gridHMICantidades.Columns.Insert(0, (Telerik.XamarinForms.DataGrid.DataGridColumn)tempColTipo);
        }

        /// <summary>
        /// Handles every checkbox in the Seleccionar column. The row is found through the
        /// checkbox's parent: only a Grid parent's BindingContext is taken as the row. A null
        /// parent, or any other parent type, ends the handler with nothing changed.
        /// </summary>
        public void Comprobar_Seleccionados(object sender, CheckedChangedEventArgs e)
        {
            CheckBox check = (CheckBox)sender;
            modelo_equipo_cantidad cantidad1;
            if (check.Parent == null)
            {
                cantidad1 = (modelo_equipo_cantidad)null;
            }
            else
            {
                object parent = check.Parent;
                cantidad1 = !(parent is Grid) ? (modelo_equipo_cantidad)null : (modelo_equipo_cantidad)((Element)parent).BindingContext;
            }
            modelo_equipo_cantidad cantidad = cantidad1;
            if (cantidad == null)
                return;
            cantidad.seleccionado = e.Value;
            // The count comes from the grid's SelectedItems, which is the grid's own row
            // selection, not from counting ticked checkboxes.
            HMICantidadesViewModel.cant_selecciona = gridHMICantidades.SelectedItems.Count;
            // Copies the new state to every entry in listModelocantidad with the same id, so
            // entries that share an id all change. If the row's id is not in the list, the list
            // stays as it was.
            foreach (modelo_equipo_cantidad modeloEquipoCantidad in listModelocantidad)
            {
                if (modeloEquipoCantidad.id == cantidad.id)
                    modeloEquipoCantidad.seleccionado = e.Value;
            }
        }

        /// <summary>
        /// When offline, this only shows an error alert. When online, it calls
        /// ConexionAPI.enviarBloqueo first and then navigates with the static equipo.
        /// </summary>
        private async void Annadir_HMICantidades_OnClicked(object sender, EventArgs e)
        {
            if (!CrossConnectivity.Current.IsConnected)
            {
                await DisplayAlert(AppResources.CommonErrorConxTitle, AppResources.CommonErrorConx, AppResources.CommonOk);
            }
            else
            {
                ConexionAPI.enviarBloqueo();
                NavigationService.NavegarEditarHMICantidades(equipo);
            }
        }

        /// <summary>
        /// Static, so it cannot use instance members; it reaches the UI through
        /// Application.Current.MainPage and the sender. The whole body is posted with
        /// Device.BeginInvokeOnMainThread, so the method returns before the alerts or API calls
        /// finish.
        /// </summary>
        public static async void Eliminar_HMICantidades_OnClicked(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread((Action)(async () =>
            {
                if (!CrossConnectivity.Current.IsConnected)
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.CommonErrorConxTitle, AppResources.CommonErrorConx, AppResources.CommonOk);
                }
                else if (await Application.Current.MainPage.DisplayAlert(AppResources.CommonAviso, AppResources.CommonEliminarAviso, AppResources.CommonSi, AppResources.CommonNo))
                {
                    // Reached only after the user confirms with CommonSi. Answering CommonNo, like
                    // being offline, leaves both the data and the grid untouched.
                    ConexionAPI.enviarBloqueo();
                    // The delete reads id and ev_empresa from HMICantidadesViewModel.equipo, while
                    // the reload on the next line reads them from this class's static equipo; both
                    // ids are cast to int.
                    await ConexionAPI.deleteCantidadesHMI((int)HMICantidadesViewModel.equipo.id, HMICantidadesViewModel.equipo.ev_empresa);
                    // The reloaded list is stored in HMICantidadesViewModel and bound to the
                    // GridView that is the sender's parent. The casts require the sender to be a
                    // VisualElement whose Parent is a GridView. ItemsSource is set to null first,
                    // so the view gets two assignments and ends bound to the reloaded list.
                    HMICantidadesViewModel.listModelocantidad = await ConexionAPI.getUltimaHMICantidades((int)equipo.id, equipo.ev_empresa);
                    ((GridView)((VisualElement)sender).Parent).ItemsSource = (System.Collections.IEnumerable)null;
                    ((GridView)((VisualElement)sender).Parent).ItemsSource = (System.Collections.IEnumerable)HMICantidadesViewModel.listModelocantidad;
                    // After a delete, the selection state is reset: edit mode goes off and
                    // cant_selecciona goes back to 0.
                    HMICantidadesViewModel.es_edicion = false;
                    HMICantidadesViewModel.cant_selecciona = 0;
                }
            }));
        }

        /// <summary>
        /// Makes no API call itself; it only navigates to the list page for the static equipo,
        /// exactly as Cancelar does.
        /// </summary>
        private void Guardar_HMICantidades_OnClicked(object sender, EventArgs e)
        {
            NavigationService.NavegarListaHMICantidades(equipo);
        }

        private void Cancelar_HMICantidades_OnClicked(object sender, EventArgs e)
        {
            NavigationService.NavegarListaHMICantidades(equipo);
        }
    }
}
