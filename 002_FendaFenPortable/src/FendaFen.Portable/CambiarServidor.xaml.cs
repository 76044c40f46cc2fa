/*
 * Lets the user switch between two server addresses kept on the shared user data, and then logs
 * the user out. The constructor highlights the button for the current server. Each click handler
 * then sets mainPath, swaps the colours, shows a notice and calls cerrarSesion with the chosen
 * path. cerrarSesion clears the session state and replaces the app's main page with a new Login
 * for that path.
 */
using FendaFen.Portable.Models;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FendaFen.Portable
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CambiarServidor : ContentPage
    {
        /// <summary>
        /// Reference read from GlobalObject.UserData when the page is built, used here only to read
        /// the server addresses.
        /// </summary>
        private UserData user;

        public CambiarServidor()
        {
            InitializeComponent();
            user = GlobalObject.UserData;
            // Only an exact match with server2 highlights the second button; any other mainPath
            // highlights the first.
            if(user.mainPath == user.server2)
            {
                button_Servidor1.BackgroundColor = Color.FromHex("1B2531");
                button_Servidor2.BackgroundColor = Color.FromHex("54BFD3");
            }
            else
            {
                button_Servidor1.BackgroundColor = Color.FromHex("54BFD3");
                button_Servidor2.BackgroundColor = Color.FromHex("1B2531");
            }
        }

        private void Servidor1_clicked(object sender, EventArgs e)
        {
            button_Servidor1.BackgroundColor = Color.FromHex("54BFD3");
            button_Servidor2.BackgroundColor = Color.FromHex("1B2531");
            GlobalObject.UserData.mainPath = user.server1;
            // Not awaited, so the logout runs straight away without waiting for the user to accept
            // the alert.
            DisplayAlert("", "Conectado a servidor principal", "Aceptar");
            cerrarSesion(user.server1);
        }
        private void Servidor2_Clicked(object sender, EventArgs e)
        {
            button_Servidor1.BackgroundColor = Color.FromHex("1B2531");
            button_Servidor2.BackgroundColor = Color.FromHex("54BFD3");
            GlobalObject.UserData.mainPath = user.server2;
            DisplayAlert("", "Conectado a servidor secuncario", "Aceptar");
            cerrarSesion(user.server2);
        }

        private async void cerrarSesion(string path)
        {
            //Reseteamos las listas de usuario en el gestionUsuarios
            GlobalObject.GestionUsuarios.userList = new List<UserData>();
            // Paired with the emptied userList, so that no stored user stays selected.
            GlobalObject.GestionUsuarios.usuarioActivo = -1;
            //Eliminamos la key "email" de las variables locales de la app
            if (Application.Current.Properties.ContainsKey("email")) { Application.Current.Properties.Remove("email"); }
            // Not awaited, so the removal of "email" is saved in the background while the logout
            // continues.
            Application.Current.SavePropertiesAsync();
            //Creamos la ventana de login
            Login Login = new Login(true, path);

            //Desconectamos la máquina primaria
            if (GlobalObject.Maquina != null)
            {
                // Tells the primary machine view it is no longer in the foreground.
                GlobalObject.Maquina.vm.navegacion.setPrimerPlano(false);
            }

            //Desconectamos la máquina secundaria
            if (GlobalObject.Maquinas != null)
            {
                // Clears the flag that lets the secondary machine keep its timers running.
                GlobalObject.Maquinas.vm.continuarTimers = false;
            }
            //Eliminamos el menú de navegación de arriba
            NavigationPage.SetHasNavigationBar(Login, false);
            //Igualamos la MainPage al nuevo Login
            Device.BeginInvokeOnMainThread(() =>
                Application.Current.MainPage = new NavigationPage(Login)
            );
        }
    }
}
