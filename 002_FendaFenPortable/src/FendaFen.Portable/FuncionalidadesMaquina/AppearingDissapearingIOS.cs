/*
 * Refreshes the machine screen when the user comes back from one of its modal pages on iOS.
 * onDisappearingIOS, called before a page is pushed, registers this object with MessagingCenter
 * for volviendoAtras from each listed page or view-model type, and for dispose from Maquinas and
 * MaquinaViewModel. The first volviendoAtras to arrive removes every registration and then calls
 * onAppearing on the MaquinaModel given at construction. A dispose removes the registrations
 * without any refresh. On other platforms onDisappearingIOS returns at once, so nothing is
 * registered and nothing is refreshed.
 */
using FendaFen.Portable.ViewModels;
using FendaFen.Portable.Models.MaquinaModel;
using FendaFen.Portable.ViewModels.Calidad;
using FendaFen.Portable.ViewModels.Maquina;
using FendaFen.Portable.ViewModels.PaletizadoVM;
using FendaFen.Portable.ViewModels.Planificado;

using System;
using Xamarin.Forms;

namespace FendaFen.Portable.FuncionalidadesMaquina
{
    /// <summary>
    /// MessagingCenter keys registrations by subscriber object, so only this same instance's
    /// unsubscribe call removes what it registered.
    /// </summary>
    public class AppearingDissapearingIOS
    {
        /// <summary>
        /// May be null; a return then only clears the registrations and refreshes nothing.
        /// </summary>
        private readonly MaquinaModel _maquinaModel= null;

        public AppearingDissapearingIOS(MaquinaModel maquinaModel)
        {
            _maquinaModel = maquinaModel;
        }

        /// <summary>
        /// Unsubscribing comes before the refresh, so any later volviendoAtras does nothing until
        /// onDisappearingIOS registers again.
        /// </summary>
        private void onAppearingIOS()
        {
            unsubscribeFromMessaginCenters();
            _maquinaModel?.onAppearing();
        } 

        /// <summary>
        /// The caller runs this just before pushing a modal page, so the handlers are already in
        /// place when that page sends volviendoAtras on its way back.
        /// </summary>
        public void onDisappearingIOS()
        {
            if (Device.RuntimePlatform != Device.iOS)
                return;

            subscribe2MessaginCenters();
        }

        /// <summary>
        /// Every volviendoAtras handler does the same thing. The generic type only decides which
        /// publishers are heard, because MessagingCenter matches message name and sender type
        /// together. A sender type not listed here triggers no refresh.
        /// </summary>
        private void subscribe2MessaginCenters()
        {
            MessagingCenter.Subscribe<AsignarOF>(this, "volviendoAtras", (sender) =>
            {
                onAppearingIOS();
            });

            MessagingCenter.Subscribe<Planificado_AsignarOF_ViewModel>(this, "volviendoAtras", (sender) =>
            {
                onAppearingIOS();
            });

            MessagingCenter.Subscribe<FinalizarPararOperacion>(this, "volviendoAtras", (sender) =>
            {
                onAppearingIOS();
            });

            MessagingCenter.Subscribe<FinalizarPieza>(this, "volviendoAtras", (sender) =>
            {
                onAppearingIOS();
            });

            MessagingCenter.Subscribe<Planificado>(this, "volviendoAtras", (sender) =>
            {
                onAppearingIOS();
            });
            MessagingCenter.Subscribe<GestorDocumental>(this, "volviendoAtras", (sender) =>
            {
                onAppearingIOS();
            });
            MessagingCenter.Subscribe<CalidadSeriado>(this, "volviendoAtras", (sender) =>
            {
                onAppearingIOS();
            });

            MessagingCenter.Subscribe<CalidadSeriadoViewModel>(this, "volviendoAtras", (sender) =>
            {
                onAppearingIOS();
            });

            MessagingCenter.Subscribe<Calidad>(this, "volviendoAtras", (sender) =>
            {
                onAppearingIOS();
            });

            MessagingCenter.Subscribe<CalidadViewModel>(this, "volviendoAtras", (sender) =>
            {
                onAppearingIOS();
            });

            MessagingCenter.Subscribe<CalidadTiempo>(this, "volviendoAtras", (sender) =>
            {
                onAppearingIOS();
            });

            MessagingCenter.Subscribe<CalidadTiempoViewModel>(this, "volviendoAtras", (sender) =>
            {
                onAppearingIOS();
            });

            MessagingCenter.Subscribe<Perdidas>(this, "volviendoAtras", (sender) =>
            {
                onAppearingIOS();
            });

            MessagingCenter.Subscribe<MantenimientosAsignar>(this, "volviendoAtras", (sender) =>
            {
                onAppearingIOS();
            });

            MessagingCenter.Subscribe<prueba>(this, "volviendoAtras", (sender) =>
            {
                onAppearingIOS();
            });

            // MaquinaViewModel is registered twice: its volviendoAtras refreshes the model, while
            // its dispose below only drops the registrations.
            MessagingCenter.Subscribe<MaquinaViewModel>(this, "volviendoAtras", (sender) =>
            {
                onAppearingIOS();
            });
            MessagingCenter.Subscribe<AltasBajasConsumibles>(this, "volviendoAtras", (sender) =>
            {
                onAppearingIOS();
            });
            MessagingCenter.Subscribe<Roturadeherramienta>(this, "volviendoAtras", (sender) =>
            {
                onAppearingIOS();
            });

            MessagingCenter.Subscribe<Manuales>(this, "volviendoAtras", (sender) =>
            {
                onAppearingIOS();
            });

            MessagingCenter.Subscribe<PaletizadoViewModel>(this, "volviendoAtras", (sender) =>
            {
                onAppearingIOS();
            });

            MessagingCenter.Subscribe<TerminarAsignacionMultipleViewModel>(this, "volviendoAtras", (sender) =>
            {
                onAppearingIOS();
            });

            MessagingCenter.Subscribe<AsignarOF_nSerie_colada_lote_ViewModel>(this, "volviendoAtras", (sender) =>
            {
                onAppearingIOS();
            });

            MessagingCenter.Subscribe<VisorDescargarPrograma>(this, "volviendoAtras", (sender) =>
            {
                onAppearingIOS();
            });

            MessagingCenter.Subscribe<ViewModels.DistribucionTiempos.DistribucionPreparacionViewModel>(this, "volviendoAtras", (sender) =>
            {
                onAppearingIOS();
            });

            // Clears everything, including these two dispose handlers themselves, and leaves the
            // model untouched.
            MessagingCenter.Subscribe<Maquinas>(this, "dispose", (sender) =>
            {
                unsubscribeFromMessaginCenters();
            });

            MessagingCenter.Subscribe<MaquinaViewModel>(this, "dispose", (sender) =>
            {
                unsubscribeFromMessaginCenters();
            });
        }
        /// <summary>
        /// Has to name exactly the same sender types and messages as subscribe2MessaginCenters. A
        /// type added there but not here keeps calling onAppearingIOS on every later message.
        /// </summary>
        private void unsubscribeFromMessaginCenters()
        {
            MessagingCenter.Unsubscribe<AsignarOF>(this, "volviendoAtras");
            MessagingCenter.Unsubscribe<Planificado_AsignarOF_ViewModel>(this, "volviendoAtras");
            MessagingCenter.Unsubscribe<FinalizarPararOperacion>(this, "volviendoAtras");
            MessagingCenter.Unsubscribe<FinalizarPieza>(this, "volviendoAtras");
            MessagingCenter.Unsubscribe<Planificado>(this, "volviendoAtras");
            MessagingCenter.Unsubscribe<GestorDocumental>(this, "volviendoAtras");
            MessagingCenter.Unsubscribe<CalidadSeriado>(this, "volviendoAtras");
            MessagingCenter.Unsubscribe<CalidadSeriadoViewModel>(this, "volviendoAtras");
            MessagingCenter.Unsubscribe<Calidad>(this, "volviendoAtras");
            MessagingCenter.Unsubscribe<CalidadViewModel>(this, "volviendoAtras");
            MessagingCenter.Unsubscribe<CalidadTiempo>(this, "volviendoAtras");
            MessagingCenter.Unsubscribe<CalidadTiempoViewModel>(this, "volviendoAtras");
            MessagingCenter.Unsubscribe<Perdidas>(this, "volviendoAtras");
            MessagingCenter.Unsubscribe<MantenimientosAsignar>(this, "volviendoAtras");
            MessagingCenter.Unsubscribe<prueba>(this, "volviendoAtras");
            MessagingCenter.Unsubscribe<MaquinaViewModel>(this, "volviendoAtras");
            MessagingCenter.Unsubscribe<AltasBajasConsumibles>(this, "volviendoAtras");
            MessagingCenter.Unsubscribe<Roturadeherramienta>(this, "volviendoAtras");
            MessagingCenter.Unsubscribe<Manuales>(this, "volviendoAtras");
            MessagingCenter.Unsubscribe<PaletizadoViewModel>(this, "volviendoAtras");
            MessagingCenter.Unsubscribe<TerminarAsignacionMultipleViewModel>(this, "volviendoAtras");
            MessagingCenter.Unsubscribe<AsignarOF_nSerie_colada_lote_ViewModel>(this, "volviendoAtras");
            MessagingCenter.Unsubscribe<VisorDescargarPrograma>(this, "volviendoAtras");
            MessagingCenter.Unsubscribe<ViewModels.DistribucionTiempos.DistribucionPreparacionViewModel>(this, "volviendoAtras");
            MessagingCenter.Unsubscribe<Maquinas>(this, "dispose");
            MessagingCenter.Unsubscribe<MaquinaViewModel>(this, "dispose");
        }

    }
}
