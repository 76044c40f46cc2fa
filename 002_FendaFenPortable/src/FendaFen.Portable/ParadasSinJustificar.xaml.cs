/*
 * Shows a machine's unjustified stops: justifying pops this page and, unless
 * GlobalObject.estoyEnBonos is set, opens a modal losses page for the stored machine, while
 * exiting only pops back.
 */
using FendaFen.Portable.Idiomas;
using FendaFen.Portable.Models;
using FendaFen.Portable.Models.MaquinaModel;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FendaFen.Portable {

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ParadasSinJustificar : ContentPage {

        /// <summary>
        /// Set only by the machine constructor and null after the parameterless one.
        /// </summary>
        MaquinaModel.MaquinaData maquinaActual;

        // Carga inicial
        public ParadasSinJustificar() {
            InitializeComponent();
        }

        protected override void OnDisappearing() {
        }

        // Carga del contenido adecuado
        public ParadasSinJustificar(MaquinaModel.MaquinaData maq) {
            maquinaActual = maq;
            InitializeComponent();

            // Shares this page's navigation stack through GlobalObject.
            GlobalObject.Navigation = Navigation;
        }

        public void JustificarParada(object sender, EventArgs args) {
            // Not awaited, so the modal push starts before the pop finishes.
            Navigation.PopAsync();
            if (!GlobalObject.estoyEnBonos) {
                Perdidas a = new Perdidas(new DatosMaquina(maquinaActual), false, false, false, false);
                NavigationPage.SetHasNavigationBar(a, false);
                Navigation.PushModalAsync(a);
            }
        }

        public void SalirAMaquinas(object sender, EventArgs args) {
            // Runs the pop on the main thread.
            Device.BeginInvokeOnMainThread(async () => {
                await Navigation.PopAsync().ConfigureAwait(true);
            });
        }
    }
}
