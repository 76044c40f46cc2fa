/*
 * Starts the application by filling the shared palette colors and the user-management object in
 * GlobalObject. It then applies the device's installed UI culture to the current thread and to
 * LangFile, and shows the login page inside a navigation stack with its bar hidden.
 */
using System.Threading;
using System.Globalization;
using FendaFen.Portable.Idiomas;
using FendaFen.Portable.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FendaFen.Portable
{
    public partial class App : Application
    {
        /// <summary>
        /// App-wide static UserData slot; the constructor leaves it null.
        /// </summary>
        public static UserData UserInGame;

        public App()
        {
            InitializeComponent();

            GlobalObject.Background = Color.FromHex("#1B2531");
            GlobalObject.Rojo = Color.FromHex("#F35049");

            GlobalObject.Azul = Color.FromHex("#00c0d5");
            // ARGB hex: alpha 8C (140 of 255, about 55% opaque) over the same blue as Azul.
            GlobalObject.AzulTransparente = Color.FromHex("#8C00c0d5");

            GlobalObject.Amarillo = Color.FromHex("#F2BC37");

            GlobalObject.Verde = Color.FromHex("#36A884");

            GlobalObject.Blanco = Color.FromHex("#FFFFFF");

            GlobalObject.Azul2 = Color.FromHex("#4287cc");

            GlobalObject.Gris = Color.FromHex("#64646B");

            GlobalObject.Morado = Color.FromHex("#585892");

            GlobalObject.GestionUsuarios = new GestionUsuarios();

            string idioma = System.Globalization.CultureInfo.InstalledUICulture.Name;

            // The thread and LangFile both get the culture before the login page is built, so its
            // localized strings resolve in that language.
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(idioma);
            LangFile.Culture = new CultureInfo(idioma);

            Login login = new Login(false,"");
            NavigationPage.SetHasNavigationBar(login, false);

            Application.Current.MainPage = new NavigationPage(login);

        }

        protected override void OnStart()
        {
        }       

        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
        }
    }
}
