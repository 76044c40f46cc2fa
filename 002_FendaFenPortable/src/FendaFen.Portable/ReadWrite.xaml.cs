/*
 * Lets the user choose a read-only or read/write interface: the choice is stored under the
 * "Interface" application property, saved to storage, and shown by giving the chosen button the
 * light colour and the other the dark one.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FendaFen.Portable.Idiomas;
using Nito.AsyncEx;
using Telerik.XamarinForms.Input;

namespace FendaFen.Portable
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReadWrite : ContentPage
    {
        LangFile langFile;

        public ReadWrite()
        {
            langFile = new LangFile();

            // Must run before the colour code below, because the XAML load creates the buttons. If
            // no choice was saved yet, both buttons keep their XAML colours. Any saved value other
            // than "Read" highlights Write.
            InitializeComponent();

            if (Application.Current.Properties.ContainsKey("Interface"))
            {
                if (Application.Current.Properties["Interface"].Equals("Read")) {
                    button_Read.BackgroundColor = Color.FromHex("54BFD3");
                    button_Write.BackgroundColor = Color.FromHex("1B2531");
                }
                else {
                    button_Read.BackgroundColor = Color.FromHex("1B2531");
                    button_Write.BackgroundColor = Color.FromHex("54BFD3");
                }
            }
        }

        public void Back(Object sender, EventArgs args)
        {
            // Only on iOS is "volviendoAtras" sent before the modal page is popped.
            if (Xamarin.Forms.Device.RuntimePlatform == "iOS")
            {
                MessagingCenter.Send(this, "volviendoAtras");
            }
            Application.Current.MainPage.Navigation.PopModalAsync();
        }
        private void ReadOnly_clicked(object sender, EventArgs e)
        {
            button_Read.BackgroundColor = Color.FromHex("54BFD3");
            button_Write.BackgroundColor = Color.FromHex("1B2531");

            Application.Current.Properties["Interface"] = "Read";

            // AsyncContext.Run blocks this handler until the awaited save finishes, so the alert
            // appears only after the choice is stored.
            AsyncContext.Run(save);

            DisplayAlert("", LangFile.InterfazLectura, "Aceptar");
        }
        private void ReadWrite_clicked(object sender, EventArgs e)
        {
            button_Read.BackgroundColor = Color.FromHex("1B2531");
            button_Write.BackgroundColor = Color.FromHex("54BFD3");

            Application.Current.Properties["Interface"] = "Write";

            AsyncContext.Run(save);

            DisplayAlert("", LangFile.InterfazEscritura, "Aceptar");
        }
        async void save()
        {
            await Xamarin.Forms.Application.Current.SavePropertiesAsync();
        }
    }
}
