/*
 * Shows a maintenance PDF for one item: the constructor stores the item, shows the operator's name
 * and starts fetching in the background. The fetch requests the document named by the item's PDF
 * field, decodes the base64 response body and hands the bytes to the viewer on the main thread.
 * Back closes the page.
 */
using System;
using System.CodeDom.Compiler;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using FendaFen.Portable.Idiomas;
using FendaFen.Portable.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace FendaFen.Portable
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MantenimientosVisor : ContentPage
	{
		itemMantenimiento mantenimiento;
		public MantenimientosVisor(itemMantenimiento item)
		{
			InitializeComponent();
			mantenimiento = item;
			NombreOperario.Text = GlobalObject.UserData.Nombre + " " + GlobalObject.UserData.Apellido1;
			// Running the fetch off the UI thread lets the page open without waiting for the
			// network.
			Task.Run(() =>
			{
				GetMantenimientoPdf();
			});
		}

		public async void GetMantenimientoPdf()
		{
			string url = GlobalObject.UserData.mainPath + "XamarinApp/Get_DocumentoMantenimiento/" + mantenimiento.PDF;
			HttpRequestMessage req = new HttpRequestMessage(HttpMethod.Get, url);
			var res = await GlobalObject.BypassSendAsync(req);
			// Failed responses are ignored, so the viewer stays empty.
			if (res.IsSuccessStatusCode)
			{
				var pdf = await res.Content.ReadAsStringAsync();
				try
				{
					// Text that is not valid base64 throws here and is only logged.
					byte[] array = System.Convert.FromBase64String(pdf);
					// The fetch runs off the UI thread, so the viewer source is set back on the
					// main thread.
					Device.BeginInvokeOnMainThread(() => pdfViewer.Source = array);
				}
				catch (Exception e)
				{
					System.Console.WriteLine(e.Message);
				}
			}
		}

		public void Back(object sender, EventArgs args)
		{
			// This assumes the page was pushed modally.
			Application.Current.MainPage.Navigation.PopModalAsync();
		}
	}

}
