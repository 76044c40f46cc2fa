/*
 * Code-behind for a page whose XAML is compiled ahead of time. The constructor only builds the
 * controls declared in the markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using ZXing.Mobile;
using ZXing.QrCode;
using ZXing.Common;

using FendaFen.Portable;
using System.Security.Cryptography;
using FendaFen.Portable.Idiomas;
using System.Resources;
using FendaFen.Portable.Auxiliares;
using FendaFen.Portable.Services;
using FendaFen.Portable.Controls;

namespace FendaFen.Portable
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ExpedicionPage : ContentPage
	{
		public ExpedicionPage()
		{
			InitializeComponent();
		}
	}
}
