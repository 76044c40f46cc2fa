using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Media;
using Plugin.Media.Abstractions;
using ZXing.Net.Mobile.Forms;
using FendaFen.Portable;
using System.Net.Http;

namespace FendaFen.Portable
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Incidencia : ContentPage
	{
	}
}
