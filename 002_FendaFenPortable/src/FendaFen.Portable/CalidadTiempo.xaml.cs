/*
 * A popup page for entering quality data for one machine, bound to a CalidadTiempoViewModel. Its
 * combo boxes, yes/no buttons and text entries each find a Label at child index 4 of their row's
 * Grid, which identifies the row. Each handler packs that label's text with the user's input into
 * a model object and publishes it through MessagingCenter under a string key, for subscribers
 * outside this page. When the page disappears, it removes its subscriptions for those keys and, if
 * it was opened from finishing an operation, sends "GuardarDatos". The page closes by popping the
 * modal stack, and a chosen last-validated row opens a further modal page.
 */
using FendaFen.Portable.Idiomas;
using FendaFen.Portable.Models;
using FendaFen.Portable.Models.Calidad;
using FendaFen.Portable.ViewModels.Calidad;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FendaFen.Portable
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CalidadTiempo : ContentPage
    {
        /// <summary>
        /// Kept so UltimasValidadas_Aceptar can pass the same machine to the page it opens.
        /// </summary>
        DatosMaquina maquinaActual;
        CalidadTiempoViewModel vm;
        /// <summary>
        /// desdeTerminarOperacion is read again in OnDisappearing to decide whether "GuardarDatos"
        /// is sent.
        /// </summary>
        bool desdeTerminarOperacion, desdeTerminarPreparacion;

        public CalidadTiempo(DatosMaquina maq, bool desdeTerminarOperacion, bool desdeTerminarPreparacion)
        {
            InitializeComponent();

            #region Dinamify
            // The size is truncated, not rounded, by cutting the formatted number at its decimal
            // separator, with ',' first turned into '.' so any culture works. For example, a
            // height of 733 gives 659.7, which formats as "659,7" or "659.7", and parses as 659.
            // The width uses 85% the same way.
            int height = int.Parse((global::Xamarin.Forms.Application.Current.MainPage.Height * 0.90).ToString().Replace(',', '.').Split('.')[0], System.Globalization.CultureInfo.InvariantCulture);
            int width = int.Parse((global::Xamarin.Forms.Application.Current.MainPage.Width * 0.85).ToString().Replace(',', '.').Split('.')[0], System.Globalization.CultureInfo.InvariantCulture);
            PopUpGrid_Grid.HeightRequest = height;
            PopUpGrid_Grid.WidthRequest = width;
            #endregion

            maquinaActual = maq;
            // The view model becomes the binding context, so the XAML bindings resolve against it.
            vm = new CalidadTiempoViewModel(maq, 1, -1, desdeTerminarOperacion, desdeTerminarPreparacion);
            BindingContext = vm;

            this.desdeTerminarOperacion = desdeTerminarOperacion;
            this.desdeTerminarPreparacion = desdeTerminarPreparacion;
            // Shows Nombre and Apellido1 joined by one space.
            NombreOperario.Text = GlobalObject.UserData.Nombre + " " + GlobalObject.UserData.Apellido1;
        }

        protected override void OnDisappearing()
        {
            // Removes any subscriptions this page holds under these keys for sender type
            // CalidadTiempo with an int argument.
            MessagingCenter.Unsubscribe<CalidadTiempo, int>(this, "actualizarCombo");
            MessagingCenter.Unsubscribe<CalidadTiempo, int>(this, "actualizarSiNo");
            MessagingCenter.Unsubscribe<CalidadTiempo, int>(this, "checkValueComplete");
            MessagingCenter.Unsubscribe<CalidadTiempo, int>(this, "checkFocusOut");
            if (desdeTerminarOperacion)
            {
                // Sent with no payload and only when the page came from finishing an operation, so
                // this message fires every time such a page disappears.
                MessagingCenter.Send(this, "GuardarDatos");
            }
        }

        void Btn_Cancelar_Clicked(System.Object sender, System.EventArgs e)
        {
            Back(sender, e);
        }

        /// <summary>
        /// Back button event.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="args">Arguments.</param>
        public void Back(object sender, EventArgs args)
        {
            // "volviendoAtras" is sent only on iOS, and before the pop.
            if (Device.RuntimePlatform == Device.iOS)
            {
                MessagingCenter.Send(this, "volviendoAtras");
            }
            // The pop is not awaited, so Back returns before the page has closed.
            Application.Current.MainPage.Navigation.PopModalAsync();
        }

        /// <summary>
        /// Combo 1 of four handlers that are alike except for the last constructor argument, 1 to
        /// 4, which tells receivers which combo changed. The combo's parent must be the row Grid
        /// whose fifth child is the key Label. A null label text stops the handler without sending.
        /// </summary>
        public void combobox_Change1(System.Object sender, Telerik.XamarinForms.Input.ComboBoxSelectionChangedEventArgs e)
        {
            if (sender is null)
                return;
            Telerik.XamarinForms.Input.RadComboBox box = sender as Telerik.XamarinForms.Input.RadComboBox;
            Label lbl = (box.Parent as Grid).Children[4] as Label;

            if (lbl.Text is null)
                return;
            modeloEnvioDatosCombosUtillaje dataToSend = new modeloEnvioDatosCombosUtillaje(lbl.Text, box.SelectedIndex, 1);
            try
            {
                // MessagingCenter calls subscribers inside Send, so an exception they throw is
                // caught here and only written to the console.
                MessagingCenter.Send(this, "actualizarCombo", dataToSend);
            }
            catch (Exception ex)
            { Console.WriteLine(ex.Message); }
        }

        /// <summary>
        /// Same as combobox_Change1, tagged 2.
        /// </summary>
        public void combobox_Change2(System.Object sender, Telerik.XamarinForms.Input.ComboBoxSelectionChangedEventArgs e)
        {
            if (sender is null)
                return;
            Telerik.XamarinForms.Input.RadComboBox box = sender as Telerik.XamarinForms.Input.RadComboBox;
            Label lbl = (box.Parent as Grid).Children[4] as Label;

            if (lbl.Text is null)
                return;
            modeloEnvioDatosCombosUtillaje dataToSend = new modeloEnvioDatosCombosUtillaje(lbl.Text, box.SelectedIndex, 2);
            try
            {
                MessagingCenter.Send(this, "actualizarCombo", dataToSend);
            }
            catch (Exception ex)
            { Console.WriteLine(ex.Message); }
        }

        /// <summary>
        /// Same as combobox_Change1, tagged 3.
        /// </summary>
        public void combobox_Change3(System.Object sender, Telerik.XamarinForms.Input.ComboBoxSelectionChangedEventArgs e)
        {
            if (sender is null)
                return;
            Telerik.XamarinForms.Input.RadComboBox box = sender as Telerik.XamarinForms.Input.RadComboBox;
            Label lbl = (box.Parent as Grid).Children[4] as Label;

            if (lbl.Text is null)
                return;
            modeloEnvioDatosCombosUtillaje dataToSend = new modeloEnvioDatosCombosUtillaje(lbl.Text, box.SelectedIndex, 3);
            try
            {
                MessagingCenter.Send(this, "actualizarCombo", dataToSend);
            }
            catch (Exception ex)
            { Console.WriteLine(ex.Message); }
        }

        /// <summary>
        /// Same as combobox_Change1, tagged 4.
        /// </summary>
        public void combobox_Change4(System.Object sender, Telerik.XamarinForms.Input.ComboBoxSelectionChangedEventArgs e)
        {
            if (sender is null)
                return;
            Telerik.XamarinForms.Input.RadComboBox box = sender as Telerik.XamarinForms.Input.RadComboBox;
            Label lbl = (box.Parent as Grid).Children[4] as Label;

            if (lbl.Text is null)
                return;
            modeloEnvioDatosCombosUtillaje dataToSend = new modeloEnvioDatosCombosUtillaje(lbl.Text, box.SelectedIndex, 4);
            try
            {
                MessagingCenter.Send(this, "actualizarCombo", dataToSend);
            }
            catch (Exception ex)
            { Console.WriteLine(ex.Message); }
        }

        private void Btn_Si_Clicked(System.Object sender, System.EventArgs e)
        {
            if (sender is null)
                return;

            Telerik.XamarinForms.Input.RadButton button = sender as Telerik.XamarinForms.Input.RadButton;
            // The button sits one level deeper than the combos, so the row Grid is its
            // grandparent.
            Label lbl = (button.Parent.Parent as Grid).Children[4] as Label;

            if (lbl.Text is null)
                return;

            // CommandParameter must be a numeric string naming the data item. int.Parse runs
            // before the try, so a missing or non-numeric parameter throws out of the handler.
            int numDato = int.Parse(button.CommandParameter as string);

            // 0 marks "yes"; Btn_No_Clicked sends 1 for the same row and item.
            modeloEnvioDatosBotonesSiNo dataToSend = new modeloEnvioDatosBotonesSiNo(lbl.Text, 0, numDato);
            try
            {
                MessagingCenter.Send(this, "actualizarSiNo", dataToSend);
            }
            catch (Exception ex)
            { Console.WriteLine(ex.Message); }
        }

        private void Btn_No_Clicked(System.Object sender, System.EventArgs e)
        {
            if (sender is null)
                return;
            Telerik.XamarinForms.Input.RadButton button = sender as Telerik.XamarinForms.Input.RadButton;
            Label lbl = (button.Parent.Parent as Grid).Children[4] as Label;

            if (lbl.Text is null)
                return;

            int numDato = int.Parse(button.CommandParameter as string);

            // 1 marks "no", matching the 0 sent by Btn_Si_Clicked.
            modeloEnvioDatosBotonesSiNo dataToSend = new modeloEnvioDatosBotonesSiNo(lbl.Text, 1, numDato);
            try
            {
                MessagingCenter.Send(this, "actualizarSiNo", dataToSend);
            }
            catch (Exception ex)
            { Console.WriteLine(ex.Message); }
        }

        // Cuando se actualiza el parámetro por cambio de texto
        public void ValueChangeCheck(object sender, TextChangedEventArgs e)
        {
            // Runs on every keystroke. A changed, non-empty value is forwarded as if focus had
            // left the entry, so the value is checked while typing.
            Console.WriteLine("ValueChangeCheck____________________________________________________");
            Console.WriteLine("OLD: " + e.OldTextValue + " NEW: " + e.NewTextValue);
            if (sender is null)
                return;

            Telerik.XamarinForms.Input.RadEntry entry = sender as Telerik.XamarinForms.Input.RadEntry;

            try
            {
                if (entry.Text != null)
                    entry.Text = entry.Text.Replace(',', '.');
                // Empty text, a null new value and an unchanged value are all ignored.
                if (!string.IsNullOrEmpty(entry.Text)
                    && e.NewTextValue != null
                    && !e.NewTextValue.Equals(e.OldTextValue))
                {
                    // The handler is detached around the call, so a Text change made while
                    // "checkFocusOut" is handled does not re-enter this method; it is reattached
                    // right after.
                    entry.TextChanged -= ValueChangeCheck;
                    FocusOutCheck(sender, null);
                    entry.TextChanged += ValueChangeCheck;
                }
            }
            catch (Exception)
            {
                // Any exception in the steps above clears the entry; the empty text then fails the
                // IsNullOrEmpty test on the next pass.
                entry.Text = "";
            }
        }

        // Se realiza cuando se completa el texto del parámetro.
        public void ValueCompleteCheck(object sender, EventArgs e)
        {
            // Sends the completed entry value under "checkValueComplete". Child 4 of the row Grid
            // is the key label and child 2 holds the data item number. Convert.ToInt32 throws on a
            // non-numeric number label.
            System.Console.WriteLine("ValueCompleteCheck____________________________________________________");
            if (sender is null)
                return;
            Telerik.XamarinForms.Input.RadEntry entry = sender as Telerik.XamarinForms.Input.RadEntry;
            Grid entryGrid = entry.Parent as Grid;
            Label lbl = entryGrid.Children[4] as Label;
            Label lblNumDatoUtillaje = (entryGrid.Children[2] as Label);

            if (lbl.Text is null)
                return;

            modeloEnvioDatosValores dataToSend = new modeloEnvioDatosValores();
            // The first style class picks list 1 or list 4. Any other class leaves dataToSend
            // default-constructed, and it is still sent.
            switch (entry.StyleClass[0])
            {
                case "lista1":
                    dataToSend = new modeloEnvioDatosValores(lbl.Text, 1, entry.Text, Convert.ToInt32(lblNumDatoUtillaje.Text));
                    break;
                case "lista4":
                    dataToSend = new modeloEnvioDatosValores(lbl.Text, 4, entry.Text, Convert.ToInt32(lblNumDatoUtillaje.Text));
                    break;
                default:
                    break;
            }
            try
            {
                MessagingCenter.Send(this, "checkValueComplete", dataToSend);
            }
            catch (Exception ex)
            { System.Console.WriteLine(ex.Message); }
        }

        public void FocusOutCheck(System.Object sender, Xamarin.Forms.FocusEventArgs e = null)
        {
            // Builds the same payload as ValueCompleteCheck but sends it under "checkFocusOut".
            // The event argument defaults to null so ValueChangeCheck can call it directly.
            Console.WriteLine("FocusOutCheck____________________________________________________");
            // Nothing is sent on UWP.
            if (sender is null || "UWP".Equals(Device.RuntimePlatform))
                return;
            Telerik.XamarinForms.Input.RadEntry entry = sender as Telerik.XamarinForms.Input.RadEntry;
            Grid entryGrid = entry.Parent as Grid;
            Label lbl = entryGrid.Children[4] as Label;
            Label lblNumDatoUtillaje = (entryGrid.Children[2] as Label);

            if (lbl.Text is null)
                return;

            modeloEnvioDatosValores dataToSend = new modeloEnvioDatosValores();
            System.Console.WriteLine("STYLECLASS: " + entry.StyleClass[0]);
            switch (entry.StyleClass[0])
            {
                case "lista1":
                    dataToSend = new modeloEnvioDatosValores(lbl.Text, 1, entry.Text, Convert.ToInt32(lblNumDatoUtillaje.Text));
                    break;
                case "lista4":
                    dataToSend = new modeloEnvioDatosValores(lbl.Text, 4, entry.Text, Convert.ToInt32(lblNumDatoUtillaje.Text));
                    break;
                default:
                    break;
            }
            try
            {
                MessagingCenter.Send(this, "checkFocusOut", dataToSend);
            }
            catch (Exception ex)
            { Console.WriteLine("ERROR: " + ex.Message); }
        }

        async void UltimasValidadas_Aceptar(System.Object sender, System.EventArgs e)
        {
            if (sender is null)
                return;
            // Nothing is done unless a row of the last-validated grid is selected; otherwise an
            // alert asks for a selection.
            if (gridUltimasValidadas.SelectedItem != null)
            {
                // The popup is closed before the new page is pushed.
                PopUpUltimasValidadas.IsOpen = false;
                // The selected item must be an ultimasValidadasInfoGrid, or the cast throws.
                ultimasValidadasInfoGrid datosSel = (ultimasValidadasInfoGrid)gridUltimasValidadas.SelectedItem;

                Calidad_UltimasValidadas calidad_Ultimas = new Calidad_UltimasValidadas(maquinaActual, datosSel);

                NavigationPage.SetHasNavigationBar(calidad_Ultimas, false);
                await Application.Current.MainPage.Navigation.PushModalAsync(calidad_Ultimas);
            }
            else
            {
                // The accept text is empty, so the alert offers only LangFile.Aceptar as its
                // cancel button.
                await DisplayAlert("", LangFile.SeleccionarElemento, "", LangFile.Aceptar);
            }
        }

        // Función para llamar al método del viewmodel que carga o no la lista con todas las cotas de calidad
        public void OnClickMostrarTodasCotasCalidad(object sender, EventArgs e)
        {
            // Throws InvalidCastException if the handler is attached to anything but a Switch. The
            // toggle state is not read, so every toggle makes the same view-model call.
            var switchButton = (Switch)sender;
            vm.CargarTodasCotasCalidad();
        }

    }
}
