using Xamarin.Forms;
using Xamarin.Essentials;
using System.Net.Http;

using Newtonsoft.Json;
using Telerik.XamarinForms.Chart;
using Telerik.XamarinForms.Input;
using Xamarin.Forms.Xaml;
using Plugin.LocalNotifications;
using Plugin.DeviceInfo;




using FendaFen.Portable;
using ZXing.Mobile;

namespace FendaFen.Portable
{
    public partial class Maquina : ContentPage
    {
    }
}
