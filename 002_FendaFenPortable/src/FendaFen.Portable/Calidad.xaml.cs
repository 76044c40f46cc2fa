/*
 * Drives a modal quality-inspection page for one machine. The constructor sizes the popup grid
 * from the main page, binds a CalidadViewModel built from the machine, and subscribes to
 * "actualizarTabSeleccionado", whose bool array shows or hides tabs. User input from combo boxes,
 * yes/no buttons and numeric entries goes to listeners through MessagingCenter messages
 * ("actualizarCombo", "actualizarSiNo", "checkValueComplete", "checkFocusOut"). Each handler reads
 * the question id from child 4 of the control's enclosing Grid and, for entries, the order from
 * child 2. The XAML row layout must keep those child positions.
 */
using System;
using System.Globalization;
using System.Linq;
using Telerik.XamarinForms.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FendaFen.Portable.Models.Calidad;
using FendaFen.Portable.Idiomas;

namespace FendaFen.Portable
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Calidad : ContentPage
    {
        /// <summary>
        /// Kept so the accept handler of the last-validated popup can open Calidad_UltimasValidadas
        /// for the same machine.
        /// </summary>
        private Models.DatosMaquina maquinaActual;
        /// <summary>
        /// Serves as the page's BindingContext and also receives the direct call that loads all
        /// quality dimensions.
        /// </summary>
        ViewModels.Calidad.CalidadViewModel vm;

        public Calidad(Models.DatosMaquina maq)
        {
            InitializeComponent();

            // The scaled size is turned into a string, any comma becomes a dot, and only the text
            // before the first dot is parsed, so the result is the integer part whatever the
            // current culture's decimal separator. Example: height 800.5 gives 720.45, which
            // prints as "720,45" or "720.45"; both become "720", so the grid gets 720.
            int alto = Int32.Parse((Application.Current.MainPage.Height * 0.9).ToString().Replace(',', '.').Split('.')[0], CultureInfo.InvariantCulture);
            int ancho = Int32.Parse((Application.Current.MainPage.Width * 0.85).ToString().Replace(',', '.').Split('.')[0], CultureInfo.InvariantCulture);
            PopUpGrid_Grid.HeightRequest = alto;
            PopUpGrid_Grid.WidthRequest = ancho;

            // Shows the logged-in user's first name and first surname, read from the global user
            // data.
            NombreOperario.Text = Models.GlobalObject.UserData.Nombre + " " +
                                  Models.GlobalObject.UserData.Apellido1;
            maquinaActual = maq;
            vm = new ViewModels.Calidad.CalidadViewModel(maq, 1, -1);
            BindingContext = vm;

            // Removes any earlier subscription of this page to the message before adding one, so
            // one instance never handles it twice.
            MessagingCenter.Unsubscribe<ViewModels.Calidad.CalidadViewModel, bool[]>(this, "actualizarTabSeleccionado");

            MessagingCenter.Subscribe<ViewModels.Calidad.CalidadViewModel, bool[]>(this, "actualizarTabSeleccionado",
                (sender, arg) =>
                {
                    try
                    {

                        bool[] tabEnabled = arg;

                        // The array is indexed by tab position. A true entry enables and shows
                        // that tab, and a false one hides, disables and deselects it. If the array
                        // has fewer entries than there are tabs, the index exception is caught
                        // below, and the remaining tabs keep their state. Example: [false, true,
                        // true] hides tab 0 and leaves tabs 1 and 2 on.
                        for(int i=0; i < tabView.Items.Count;i++)
                        {

                            if(tabEnabled[i])
                            {
                                tabView.Items[i].IsEnabled = true;
                                tabView.Items[i].IsVisible = true;
                            }
                            else
                            {
                                tabView.Items[i].IsVisible = false;
                                tabView.Items[i].IsEnabled = false;
                                tabView.Items[i].IsSelected = false;
                            }

                        }

                        // Selects the first enabled tab, so hiding the selected tab moves the
                        // selection (tab 1 in the example above). If no tab is enabled, First
                        // throws, and the exception is only written to the console.
                        tabView.SelectedItem = tabView.Items.First(x => x.IsEnabled);
                        tabView.Items.First(x => x.IsEnabled).IsSelected = true;

                    }
                    catch (Exception e) { Console.WriteLine(e.ToString()); }

                });

        }
        /// <summary>
        /// These removals match subscriptions of this page that use sender type Calidad and
        /// argument type int.
        /// </summary>
        protected override void OnDisappearing()
        {
            MessagingCenter.Unsubscribe<Calidad, int>(this, "actualizarCombo");
            MessagingCenter.Unsubscribe<Calidad, int>(this, "actualizarSiNo");
            MessagingCenter.Unsubscribe<Calidad, int>(this, "checkValueComplete");
            MessagingCenter.Unsubscribe<Calidad, int>(this, "checkFocusOut");
        }


        private void Btn_Cancelar_Clicked(object sender, EventArgs e)
        {
            Back(sender,e);
        }

        /// <summary>
        /// On iOS it sends "volviendoAtras" before closing. PopModalAsync is not awaited, so Back
        /// returns before the modal is gone.
        /// </summary>
        public void Back(object sender, EventArgs args)
        {
            if (Device.RuntimePlatform == Device.iOS) { MessagingCenter.Send<Calidad>(this, "volviendoAtras"); }
            Application.Current.MainPage.Navigation.PopModalAsync();
        }

        /// <summary>
        /// The four combobox_Change handlers differ only in the list number (1 to 4) passed to the
        /// model. Each sends the question id text and the box's selected index. It sends nothing
        /// when that label's text is null.
        /// </summary>
        public void combobox_Change1(object sender, ComboBoxSelectionChangedEventArgs e)
        {
            if (sender == null) return;
            RadComboBox box = sender as RadComboBox;
            Label lblInsp = ((box.Parent as Grid).Children[4] as Label); //recuperamos id pregunta pasada como parámetro
            if (lblInsp.Text == null) return;
            modeloEnvioDatosCombosUtillaje modelo = new modeloEnvioDatosCombosUtillaje(lblInsp.Text, box.SelectedIndex, 1);

            try
            {
                MessagingCenter.Send<Calidad, modeloEnvioDatosCombosUtillaje>(this, "actualizarCombo",modelo);
            }
            catch (Exception ex) { Console.WriteLine(ex.Message); }
        }

        public void combobox_Change2(object sender, ComboBoxSelectionChangedEventArgs e)
        {
            if (sender == null) return;
            RadComboBox box = sender as RadComboBox;
            Label lblInsp = ((box.Parent as Grid).Children[4] as Label); //recuperamos id pregunta pasada como parámetro
            if (lblInsp.Text == null) return;
            modeloEnvioDatosCombosUtillaje modelo = new modeloEnvioDatosCombosUtillaje(lblInsp.Text, box.SelectedIndex, 2);

            try
            {
                MessagingCenter.Send<Calidad, modeloEnvioDatosCombosUtillaje>(this, "actualizarCombo",modelo);
            }
            catch (Exception ex) { Console.WriteLine(ex.Message); }
        }

        public void combobox_Change3(object sender, ComboBoxSelectionChangedEventArgs e)
        {
            if (sender == null) return;
            RadComboBox box = sender as RadComboBox;
            Label lblInsp = ((box.Parent as Grid).Children[4] as Label); //recuperamos id pregunta pasada como parámetro
            if (lblInsp.Text == null) return;
            modeloEnvioDatosCombosUtillaje modelo = new modeloEnvioDatosCombosUtillaje(lblInsp.Text, box.SelectedIndex, 3);

            try
            {
                MessagingCenter.Send<Calidad, modeloEnvioDatosCombosUtillaje>(this, "actualizarCombo",modelo);
            }
            catch (Exception ex) { Console.WriteLine(ex.Message); }
        }

        public void combobox_Change4(object sender, ComboBoxSelectionChangedEventArgs e)
        {
            if (sender == null) return;
            RadComboBox box = sender as RadComboBox;
            Label lblInsp = ((box.Parent as Grid).Children[4] as Label); //recuperamos id pregunta pasada como parámetro
            if (lblInsp.Text == null) return;
            modeloEnvioDatosCombosUtillaje modelo = new modeloEnvioDatosCombosUtillaje(lblInsp.Text, box.SelectedIndex, 4);

            try
            {
                MessagingCenter.Send<Calidad, modeloEnvioDatosCombosUtillaje>(this, "actualizarCombo",modelo);
            }
            catch (Exception ex) { Console.WriteLine(ex.Message); }
        }

        /// <summary>
        /// Yes and no buttons sit one level deeper than combo boxes, so the Grid holding the id is
        /// the button's grandparent. The button's CommandParameter must be an integer string. It
        /// gives the position, and a non-numeric value makes Int32.Parse throw before anything is
        /// sent.
        /// </summary>
        private void Btn_Si_Clicked(object sender, EventArgs e)
        {
            if (sender == null) return;

            RadButton btn = sender as RadButton;
            Label lblInsp = ((btn.Parent.Parent as Grid).Children[4] as Label);
            if (lblInsp.Text == null) return;
            int pos = Int32.Parse(btn.CommandParameter as string);
            // Yes is encoded as 0 here and No as 1 in Btn_No_Clicked, with the same id and
            // position.
            modeloEnvioDatosBotonesSiNo modelo = new modeloEnvioDatosBotonesSiNo(lblInsp.Text, 0, pos);

            try
            {
                MessagingCenter.Send<Calidad, modeloEnvioDatosBotonesSiNo>(this, "actualizarSiNo",modelo);
            }
            catch (Exception ex) { Console.WriteLine(ex.Message); }
        }

        private void Btn_No_Clicked(object sender, EventArgs e)
        {
            if (sender == null) return;

            RadButton btn = sender as RadButton;
            Label lblInsp = ((btn.Parent.Parent as Grid).Children[4] as Label);
            if (lblInsp.Text == null) return;
            int pos = Int32.Parse(btn.CommandParameter as string);
            modeloEnvioDatosBotonesSiNo modelo = new modeloEnvioDatosBotonesSiNo(lblInsp.Text, 1, pos);

            try
            {
                MessagingCenter.Send<Calidad, modeloEnvioDatosBotonesSiNo>(this, "actualizarSiNo",modelo);
            }
            catch (Exception ex) { Console.WriteLine(ex.Message); }
        }

        /// <summary>
        /// Runs on each text change. It turns a decimal comma into a dot, so "3,5" becomes "3.5". A
        /// null Text makes Replace throw, and the catch then empties the entry. Non-empty text is
        /// forwarded through FocusOutCheck, so listeners get the value on each edit, not only when
        /// focus leaves.
        /// </summary>
        public void ValueChangeCheck(object sender, TextChangedEventArgs e)
        {
            if (sender == null) return;
            var value = sender as RadEntry;
            try
            {
                value.Text = value.Text.Replace(',', '.');

                if (!String.IsNullOrEmpty(value.Text))
                                FocusOutCheck(sender, null);
            }
            catch (Exception )
            {
                value.Text = "";
            }
        }

        /// <summary>
        /// Sent when entry is completed. It uses the same lookup as FocusOutCheck but a different
        /// message name, so listeners can tell the two events apart.
        /// </summary>
        public void ValueCompleteCheck(object sender, EventArgs e)
        {
            if (sender == null) return;
            var value = sender as RadEntry;

            Grid gr = value.Parent as Grid;
            Label lblInspId = (gr.Children[4] as Label);
            // The label at child 2 holds the order. Convert.ToInt32 gives 0 for a null string but
            // throws on non-numeric text, and that exception is not caught here.
            Label lblOrden = (gr.Children[2] as Label);


            if (lblInspId.Text == null ) return;
            modeloEnvioDatosValores modelo = new modeloEnvioDatosValores();
            

            // The entry's first style class, "lista1" to "lista4", selects the list number. Any
            // other class leaves the default-constructed model, which is still sent. An entry
            // without style classes throws here.
            switch (value.StyleClass[0])
            {
                case "lista1":
                    modelo = new modeloEnvioDatosValores(lblInspId.Text, 1, value.Text, Convert.ToInt32(lblOrden.Text));
                    break;
                case "lista2":
                    modelo = new modeloEnvioDatosValores(lblInspId.Text, 2, value.Text, Convert.ToInt32(lblOrden.Text));
                    break;
                case "lista3":
                    modelo = new modeloEnvioDatosValores(lblInspId.Text, 3, value.Text, Convert.ToInt32(lblOrden.Text));
                    break;
                case "lista4":
                    modelo = new modeloEnvioDatosValores(lblInspId.Text, 4, value.Text, Convert.ToInt32(lblOrden.Text));
                    break;
            }

            try
            {
                MessagingCenter.Send<Calidad, modeloEnvioDatosValores>(this, "checkValueComplete",modelo);
            }
            catch (Exception ex) { Console.WriteLine(ex.Message); }
        }

        /// <summary>
        /// The event args are optional so that ValueChangeCheck can call this with null. Only the
        /// sender is used.
        /// </summary>
        public void FocusOutCheck(object sender, FocusEventArgs e = null)
        {
            if (sender == null) return;

            var value = sender as RadEntry;

            Grid gr = value.Parent as Grid;
            Label lblInspId = (gr.Children[4] as Label);
            Label lblOrden = (gr.Children[2] as Label);

            if (lblInspId.Text == null ) return;

            modeloEnvioDatosValores modelo = new modeloEnvioDatosValores();    

            switch (value.StyleClass[0])
            {
                case "lista1":
                    modelo = new modeloEnvioDatosValores(lblInspId.Text, 1, value.Text, Convert.ToInt32(lblOrden.Text));
                    break;
                case "lista2":
                    modelo = new modeloEnvioDatosValores(lblInspId.Text, 2, value.Text, Convert.ToInt32(lblOrden.Text));
                    break;
                case "lista3":
                    modelo = new modeloEnvioDatosValores(lblInspId.Text, 3, value.Text, Convert.ToInt32(lblOrden.Text));
                    break;
                case "lista4":
                    modelo = new modeloEnvioDatosValores(lblInspId.Text, 4, value.Text, Convert.ToInt32(lblOrden.Text));
                    break;
            }

            try
            {
                MessagingCenter.Send<Calidad, modeloEnvioDatosValores>(this, "checkFocusOut", modelo);
            }
            catch (Exception ex) { Console.WriteLine(ex.Message); }
        }


        private async void UltimasValidadas_Aceptar(object sender, EventArgs e)
        {

            if (sender == null) return;

                // With a row selected, the popup closes first and then the detail page opens as a
                // modal without a navigation bar. The selected item must be an
                // ultimasValidadasInfoGrid, or the cast throws.
                if (gridUltimasValidadas.SelectedItem!=null)
                {
                PopUpUltimasValidadas.IsOpen = false;
                ultimasValidadasInfoGrid elem = (ultimasValidadasInfoGrid)gridUltimasValidadas.SelectedItem;

                Calidad_UltimasValidadas page = new Calidad_UltimasValidadas(this.maquinaActual,elem);
                NavigationPage.SetHasNavigationBar(page, false);
                await Application.Current.MainPage.Navigation.PushModalAsync(page);
                }
                else
                {
                 // When nothing is selected, the user is told to pick an element, and the popup
                 // stays open.
                 await DisplayAlert("",LangFile.SeleccionarElemento,"",LangFile.Aceptar);
                }

        }

        /// <summary>
        /// The work is delegated entirely to the view model, which updates the bound data itself.
        /// </summary>
        public void OnClickMostrarTodasCotasCalidad(object sender, EventArgs e)
        {
            vm.CargarTodasCotasCalidad();
        }
    }
}
