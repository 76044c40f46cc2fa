/*
 * Shows a quality-check form for a piece picked from the list of last validated pieces, bound to a
 * CalidadViewModel built from the machine data and the piece number. Each input handler finds the
 * row Grid that holds the control and reads a key from the label at child index 4 of that grid. It
 * packs that key with the entered value into a message object and publishes it through
 * MessagingCenter under a fixed name. Accepting publishes "guardarDatos" and then closes the modal
 * page, while cancelling only closes it. When the page disappears, it drops its own subscriptions
 * to the four input messages.
 */
using FendaFen.Portable.Models;
using FendaFen.Portable.Models.Calidad;
using FendaFen.Portable.ViewModels.Calidad;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FendaFen.Portable
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Calidad_UltimasValidadas : ContentPage
	{
        public Calidad_UltimasValidadas(DatosMaquina maq, ultimasValidadasInfoGrid item)
        {
            InitializeComponent();
            // The view model receives the machine, the constant 2 and the piece number of the
            // chosen grid item, so a null item makes this line throw.
            BindingContext = new CalidadViewModel(maq, 2, item.numPieza);
            // The operator label shows the logged-in user's first name and first surname,
            // separated by a space.
            NombreOperario.Text = GlobalObject.UserData.Nombre + " " + GlobalObject.UserData.Apellido1;
        }

        protected override void OnDisappearing()
        {
            // Runs every time the page leaves the screen, including when another page covers it,
            // not only when it is closed.
            MessagingCenter.Unsubscribe<Calidad_UltimasValidadas, int>(this, "actualizarCombo");
            MessagingCenter.Unsubscribe<Calidad_UltimasValidadas, int>(this, "actualizarSiNo");
            MessagingCenter.Unsubscribe<Calidad_UltimasValidadas, int>(this, "checkValueComplete");
            MessagingCenter.Unsubscribe<Calidad_UltimasValidadas, int>(this, "checkFocusOut");
        }

        private void Btn_Cancelar_Clicked(object sender, EventArgs e)
        {
            Back(sender, e);
        }

        public void Back(object sender, EventArgs args)
        {
            // Closes the topmost modal page of the app's main page; the returned task is not
            // awaited, so this method returns before the page is gone.
            Application.Current.MainPage.Navigation.PopModalAsync();
        }

        public void combobox_Change1(object sender, Telerik.XamarinForms.Input.ComboBoxSelectionChangedEventArgs e)  // Combobox  // CUANDO SE MODIFICA EL VALOR DEL COMBOBOX
        {
            if (sender == null) return;
            var sen = sender as Telerik.XamarinForms.Input.RadComboBox;
            // The combo and the key label share one row Grid; a null key text ends the handler
            // without sending anything.
            var rad = (sen.Parent as Grid).Children[4] as Label;
            if (rad.Text == null) return;
            var parametroValor = new modeloEnvioDatosCombosUtillaje(rad.Text, sen.SelectedIndex, 5);  // id = 5  ESTO ES UN PARCHE
            try // siempre nos va a dar error al suscribirse con un modelenviodatoscombo y solo funciona con (sger, int)
            {
                MessagingCenter.Send(this, "actualizarCombo", parametroValor);
            }
            catch (Exception w)
            {
                Console.WriteLine(w.Message);
            }
        }

        private void Btn_Si_Clicked(object sender, EventArgs e) // BOTONES SI NO
        {
            if (sender == null) return;
            var sen = sender as Telerik.XamarinForms.Input.RadButton;
            // The button sits one container deeper than the combo or entry, so the row Grid is its
            // grandparent rather than its parent.
            var rad = (sen.Parent.Parent as Grid).Children[4] as Label;
            if (rad.Text == null) return;
            // CommandParameter must be a numeric string; it becomes the id sent with the answer,
            // and Si sends 0 as the value.
            int id = Int32.Parse(sen.CommandParameter as string);
            var parametroValor = new modeloEnvioDatosBotonesSiNo(rad.Text, 0, id);
            try
            {
                MessagingCenter.Send(this, "actualizarSiNo", parametroValor);
            }
            catch (Exception w)
            {
                Console.WriteLine(w.Message);
            }
        }

        private void Btn_No_Clicked(object sender, EventArgs e)
        {
            if (sender == null) return;
            var sen = sender as Telerik.XamarinForms.Input.RadButton;
            var rad = (sen.Parent.Parent as Grid).Children[4] as Label;
            if (rad.Text == null) return;
            int id = Int32.Parse(sen.CommandParameter as string);
            // No sends 1 in the same slot where Si sends 0, with the same key and id.
            var parametroValor = new modeloEnvioDatosBotonesSiNo(rad.Text, 1, id);
            try
            {
                MessagingCenter.Send(this, "actualizarSiNo", parametroValor);
            }
            catch (Exception w)
            {
                Console.WriteLine(w.Message);
            }
        }

        public void ValueChangeCheck(object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            if (sender == null) return;
            var sen = sender as Telerik.XamarinForms.Input.RadEntry;
            try
            {
                // Normalises decimal commas, so typing "3,5" leaves "3.5"; a null Text makes
                // Replace throw, and the field is then reset to an empty string.
                sen.Text = sen.Text.Replace(',','.');
            }
            catch (Exception)
            {
                sen.Text = "";
            }
        }

        public void ValueCompleteCheck(object sender, EventArgs e)
        {
            if (sender == null) return;
            var sen = sender as Telerik.XamarinForms.Input.RadEntry;
            var rad = (sen.Parent as Grid).Children[4] as Label;
            if (rad.Text == null) return;
            // Sent when editing completes, with -1 in the last slot where FocusOutCheck sends the
            // number read from the label at child index 2.
            var parametroValor = new modeloEnvioDatosValores(rad.Text, 5, sen.Text, -1);
            try
            {
                MessagingCenter.Send(this, "checkValueComplete", parametroValor);
            }
            catch (Exception w)
            {
                Console.WriteLine(w.Message);
            }
        }

        public void FocusOutCheck(object sender, Xamarin.Forms.FocusEventArgs e)
        {
            try
            {
                if (sender == null) return;
                var sen = sender as Telerik.XamarinForms.Input.RadEntry;
                var gr = (sen.Parent as Grid);
                var rad = gr.Children[4] as Label;
                var rad2 = gr.Children[2] as Label;
                if (rad.Text == null) return;
                // The label at child index 2 must hold an integer text; a non-numeric text throws
                // inside the try, so the message is only logged and never sent.
                var parametroValor = new modeloEnvioDatosValores(rad.Text, 5, sen.Text, Convert.ToInt32(rad2.Text));    // ID original ES 5   (Para que funcione se ha tenido que modificar el modelosenviodatosvalores)
                MessagingCenter.Send(this, "checkFocusOut", parametroValor);
            }
            catch (Exception w)
            {
                Console.WriteLine(w.Message);
            }
        }

        private void aceptar_Clicked(object sender, EventArgs e) 
        {
            try
            {
                // Published with no argument and before navigating back; even if sending throws,
                // the exception is logged and the page is still closed.
                MessagingCenter.Send(this, "guardarDatos");
            }
            catch (Exception w)
            {
                Console.WriteLine(w.Message);
            }
            Back(sender, e);
        }
    }
}
