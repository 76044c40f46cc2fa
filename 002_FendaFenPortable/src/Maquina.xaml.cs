using FendaFen.WS;
using FendaFen.WSDTO;
using Xamarin.Forms;
using Xamarin.Essentials;
using System.Net.Http;

using Newtonsoft.Json;
using Telerik.XamarinForms.Chart;
using Telerik.XamarinForms.Input;
using Xamarin.Forms.Xaml;
using Plugin.LocalNotifications;
using Plugin.DeviceInfo;


using FendaFen.Localizations;


using FendaFen.scripts;
using FendaFen.Servicio;
using FendaFen.SQLite;
using FendaFen.Models;
using FendaFen.Portable;
using ZXing.Mobile;

namespace FendaFen.Portable
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Maquina : ContentPage
    {
    }
}
