/*
 * Shows a full-screen page while the device has no internet access, and takes it away once access
 * returns. The constructor stores each new instance in GlobalObject.SinConexion.
 * setConnectivityChanged subscribes the handler to connectivity changes. Both the handler and
 * ForcedDisplayError push a fresh page without a navigation bar onto GlobalObject.Navigation when
 * access is not Internet, and pop the top page when it is.
 */
using FendaFen.Portable.Models;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FendaFen.Portable
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NoConection : ContentPage
    {
        

        public NoConection()
        {
            // Each new instance overwrites the shared reference, including the instances the
            // handlers create below.
            GlobalObject.SinConexion = this;
            InitializeComponent();
        }

        private void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            var access = e.NetworkAccess;
            var profiles = e.ConnectionProfiles;

            if (access != NetworkAccess.Internet)
            {
                NoConection sinConexion = new NoConection();
                NavigationPage.SetHasNavigationBar(sinConexion, false);

                // Checking the stack first avoids pushing a second page while one is already
                // shown, even if the event fires repeatedly.
                if (!GlobalObject.Navigation.NavigationStack.Any(p => p is NoConection))
                { 
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        GlobalObject.Navigation.PushAsync(sinConexion);
                    });
                }
            }
            else
            {
                // The pop only happens while such a page is on the stack, so regaining access with
                // no page shown changes nothing.
                if (GlobalObject.Navigation.NavigationStack.Any(p => p is NoConection))
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        var x = await GlobalObject.Navigation.PopAsync().ConfigureAwait(true);
                    });
                }
            }
        }

        public void ForcedDisplayError()
        {
            // Reads the current access state directly, because no event arguments are available
            // here.
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                NoConection sinConexion = new NoConection();
                NavigationPage.SetHasNavigationBar(sinConexion, false);

                if (!GlobalObject.Navigation.NavigationStack.Any(p => p is NoConection))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        GlobalObject.Navigation.PushAsync(sinConexion);
                    });
                }
            }
            else
            {
                if (GlobalObject.Navigation.NavigationStack.Any(p => p is NoConection))
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        var x = await GlobalObject.Navigation.PopAsync().ConfigureAwait(true);
                    });
                }
            }
        }

        internal void setConnectivityChanged()
        {
            try
            {
                // Each call adds another subscription, so calling this twice runs the handler
                // twice per change.
                Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;
            }
            catch { }
        }
    }
}
