/*
 * Adds to the HMI page a test that keeps a TiempoMaquina record only when its idMaquina matches
 * the id of maquinaActual.
 */
using Plugin.LocalNotifications;
using System.Timers;
using Telerik.XamarinForms.Primitives;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing.Net.Mobile.Forms;
using FendaFen.Portable.Models;
using FendaFen.Portable.ViewModels;
using ZXing;
using FendaFen.Portable.Models.MaquinaModel;
using Xamarin.Essentials;

namespace FendaFen.Portable
{
    public partial class HMI : ContentPage
    {

        private bool MaquinaFiltro(TiempoMaquina tiempo)
        {
            // maquinaActual is read on every call, so the records that pass follow whichever
            // machine is current at that moment.
            return tiempo.idMaquina == maquinaActual.id;
        }
    }
}
