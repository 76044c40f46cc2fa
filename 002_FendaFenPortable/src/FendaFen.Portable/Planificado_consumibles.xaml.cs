/*
 * Loads the consumables planned for one operation on one machine from a web service and shows them
 * in a grid, where tapping an item opens its detail page modally. OnAppearing starts the load each
 * time the page is shown. If the request throws, the grid is left unchanged. An empty list, which
 * includes any non-success response, shows an alert that can close this modal page.
 */
using Plugin.Connectivity;
using System;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FendaFen.Portable.Auxiliares;
using FendaFen.Portable.Models;
using FendaFen.Portable.Models.Consumibles;
using FendaFen.Portable.Models.AsignarOFModel;
using FendaFen.Portable.Idiomas;

namespace FendaFen.Portable
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Planificado_consumibles : ContentPage
	{
		DatosMaquina maq;
		OFsResponse operacion;
		 ObservableCollection<itemHerramientaPlanificado> listaConsumibles;
		public Planificado_consumibles(DatosMaquina maquina, OFsResponse ofr)
		{
			maq = maquina;
			operacion = ofr;
			InitializeComponent();
		}

		protected override void OnAppearing()
		{
			cargarDatosIniciales();
		}

		/// <summary>
		/// This is async void, so any exception from get_Consumibles is caught here and the page
		/// silently keeps its previous state.
		/// </summary>
		public async void cargarDatosIniciales()
		{
			try
			{
				listaConsumibles = await get_Consumibles();
			}
			catch (Exception)
			{
				return;
			}

         
            if (listaConsumibles.Count == 0)
            {
                // The page is popped only when the alert returns false, meaning the user chose the
                // cancel button.
                if (!await DisplayAlert("", LangFile.operacionSinHerramientas, "", LangFile.Cancelar))
                {
                    Application.Current.MainPage.Navigation.PopModalAsync();
                }
               
            }
            else
            {
                gridConsumibles.ItemsSource = listaConsumibles;

            }

        }

		private async Task<ObservableCollection<itemHerramientaPlanificado>> get_Consumibles()
		{
			
            ObservableCollection<itemHerramientaPlanificado> listaConsumibles = new ObservableCollection<itemHerramientaPlanificado>();


			string url = GlobalObject.UserData.mainPath + "Consumibles/get_consumibles_planificador";
			// The operation id is held as a string, so Int32.Parse throws on non-numeric text, and
			// that exception reaches the catch in cargarDatosIniciales.
			StringContent jsonConsumibles = new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(new ConsumiblesPlanificadorRequest(Int32.Parse(operacion.idOperacion), maq.id)));
			jsonConsumibles.Headers.ContentType =
						new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
			var content = await GlobalObject.BypassPostAsync(url, jsonConsumibles);

			if (content.IsSuccessStatusCode)
			{
				string result = Webservices.getTempJson(await content.Content.ReadAsStringAsync());
				listaConsumibles = Newtonsoft.Json.JsonConvert.DeserializeObject<ObservableCollection<itemHerramientaPlanificado>>(result);
				return listaConsumibles;
			}
			// A non-success status yields the empty collection, so the caller treats it as an
			// operation with no tools.
			return listaConsumibles;
		}

		public void Back(object sender, EventArgs args)
		{
			Application.Current.MainPage.Navigation.PopModalAsync();
		}

		async void Lupa_clicked(object sender, EventArgs e)
		{
			if (sender == null) { return; };

			// The tap gesture's Parameter must be the row's itemHerramientaPlanificado, or the
			// cast throws.
			AltasBajasConsumibles HerramientaAD = new AltasBajasConsumibles((itemHerramientaPlanificado)((TappedEventArgs)e).Parameter);
			NavigationPage.SetHasNavigationBar(HerramientaAD, false);
			await Navigation.PushModalAsync(HerramientaAD);
		}
}
}
