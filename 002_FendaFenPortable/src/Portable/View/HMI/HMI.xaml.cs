using Plugin.LocalNotifications;
using System.Timers;
using Telerik.XamarinForms.Primitives;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing.Net.Mobile.Forms;
using FendaFen.Portable.Models;
using FendaFen.Portable.ViewModels;
using FendaFen.Portable.Resources;
using ZXing;
using FendaFen.Portable.Models.MaquinaModel;
using FendaFen.Portable.Helpers;
using Xamarin.Essentials;

namespace FendaFen.Portable
{
    public partial class HMI : ContentPage
    {
        public MaquinaModel.MaquinaData maquinaActual;

        private bool MaquinaFiltro(TiempoMaquina tiempo)
        {
            return tiempo.idMaquina == maquinaActual.id;
        }
    }
}
