/*
 * Makes this Maquinas page react to messages sent through the Xamarin.Forms MessagingCenter. One
 * method registers the page for the "volviendoAtras" message from a fixed set of sender types, and
 * each of those handlers calls OnAppearingIOS. The same method also registers a "dispose" message
 * from Turnos, which calls the second method to remove these registrations. Because the
 * registrations are tied to this page instance, they stay active until that teardown runs.
 */
using FendaFen.Portable.Models;
using FendaFen.Portable.ViewModels.Maquina;
using Plugin.Media.Abstractions;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FendaFen.Portable
{
    public partial class Maquinas : ContentPage
    {
        /// <summary>
        /// MessagingCenter matches each registration by sender type and message name. A
        /// "volviendoAtras" sent with a sender type not listed here never reaches this page.
        /// </summary>
        private void subscribe2MessaginCenters()
        {
            MessagingCenter.Subscribe<MaquinaViewModel>(this, "volviendoAtras", (sender) =>
            {
                // Every "volviendoAtras" notification from these senders runs the same
                // OnAppearingIOS path, so its work repeats each time one arrives.
                OnAppearingIOS();
            });
            MessagingCenter.Subscribe<MaquinaOffline>(this, "volviendoAtras", (sender) =>
            {
                OnAppearingIOS();
            });
            MessagingCenter.Subscribe<HMI>(this, "volviendoAtras", (sender) =>
            {
                OnAppearingIOS();
            });
            MessagingCenter.Subscribe<HMIExtrusoras>(this, "volviendoAtras", (sender) => {
                OnAppearingIOS();
            });
            MessagingCenter.Subscribe<HMIImpresoras>(this, "volviendoAtras", (sender) => {
                OnAppearingIOS();
            });
            MessagingCenter.Subscribe<HMIInyectoras>(this, "volviendoAtras", (sender) => {
                OnAppearingIOS();
            });
            MessagingCenter.Subscribe<HMIHornos>(this, "volviendoAtras", (sender) => {
                OnAppearingIOS();
            });
            MessagingCenter.Subscribe<Ajustes>(this, "volviendoAtras", (sender) =>
            {
                OnAppearingIOS();
            });
            MessagingCenter.Subscribe<CambiarServidor>(this, "volviendoAtras", (sender) =>
            {
                OnAppearingIOS();
            });
            MessagingCenter.Subscribe<ReadWrite>(this, "volviendoAtras", (sender) =>
            {
                OnAppearingIOS();
            });
            MessagingCenter.Subscribe<MaquinasActivas>(this, "volviendoAtras", (sender) =>
            {
                OnAppearingIOS();
            });
            MessagingCenter.Subscribe<CalidadHistorico>(this, "volviendoAtras", (sender) => {
                OnAppearingIOS();
            });
            // Only this registration listens for a different message. When a Turnos sender sends
            // "dispose", the page drops all of its subscriptions, including this one.
            MessagingCenter.Subscribe<Turnos>(this, "dispose", (sender) =>
            {
                unsubscribeFromMessaginCenters();
            });
        }
        /// <summary>
        /// Each call must repeat the same sender type and message name used when subscribing, or
        /// that registration stays in place.
        /// </summary>
        private void unsubscribeFromMessaginCenters()
        {
            MessagingCenter.Unsubscribe<MaquinaViewModel>(this, "volviendoAtras");
            MessagingCenter.Unsubscribe<MaquinaOffline>(this, "volviendoAtras");
            MessagingCenter.Unsubscribe<HMI>(this, "volviendoAtras");
            MessagingCenter.Unsubscribe<HMIExtrusoras>(this, "volviendoAtras");
            MessagingCenter.Unsubscribe<HMIImpresoras>(this, "volviendoAtras");
            MessagingCenter.Unsubscribe<HMIInyectoras>(this, "volviendoAtras");
            MessagingCenter.Unsubscribe<HMIHornos>(this, "volviendoAtras");
            MessagingCenter.Unsubscribe<Ajustes>(this, "volviendoAtras");
            MessagingCenter.Unsubscribe<CambiarServidor>(this, "volviendoAtras");
            MessagingCenter.Unsubscribe<ReadWrite>(this, "volviendoAtras");
            MessagingCenter.Unsubscribe<MaquinasActivas>(this, "volviendoAtras");
            MessagingCenter.Unsubscribe<Turnos>(this, "volviendoAtras");
            MessagingCenter.Unsubscribe<CalidadHistorico>(this, "volviendoAtras");
            // The "dispose" handler is removed last. After this runs, the page receives none of
            // these messages until subscribe2MessaginCenters is called again.
            MessagingCenter.Unsubscribe<Turnos>(this, "dispose");
        }

        private void scroll_Scrolled(object sender, ScrolledEventArgs e)
        {
        }
    }
}
