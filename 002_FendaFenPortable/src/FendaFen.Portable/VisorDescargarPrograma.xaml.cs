/*
 * Lets the user pick a program for a machine and operation and hand it to the view model for
 * sending to the machine. The constructor builds the view model and binds it to the page. Typed
 * text is stored, and the view model filters by it only when the button is pressed. Choosing a
 * grid row opens a confirmation popup; confirming copies the row's identifiers into a reusable
 * model and passes it to the view model.
 */
using FendaFen.Portable.Models.VisorProgramas;
using FendaFen.Portable.ViewModels.VisorPrograma;
using System;
using System.Linq;
using Telerik.XamarinForms.DataGrid;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FendaFen.Portable
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class VisorDescargarPrograma : ContentPage
	{
        RepositorioProgramaModel programaSelected;
        public VisorProgramasViewModel vm;
        /// <summary>
        /// A single instance is reused for every confirmed download, with its four fields
        /// overwritten each time.
        /// </summary>
        ProgramaEnMaquina modeloDescargar;
        public int idOperacion;
        public string nombre;

        public VisorDescargarPrograma (int idMaquina, int idOperacion)
		{
			InitializeComponent();
            vm = new VisorProgramasViewModel(idMaquina, idOperacion);
            programaSelected = new RepositorioProgramaModel();
            modeloDescargar = new ProgramaEnMaquina();
            this.idOperacion = idOperacion;
            BindingContext = vm;
            nombre = "";
        }

        public void Back(object sender, EventArgs args) {
            //Cerramos la pagina
            if (Device.RuntimePlatform == Device.iOS)
            {
                // On iOS, subscribers to "volviendoAtras" are notified before the modal page is
                // popped.
                MessagingCenter.Send(this, "volviendoAtras");
            }
            Application.Current.MainPage.Navigation.PopModalAsync();
        }

        public void FiltrarPorNombre(object sender,TextChangedEventArgs args) {
            nombre = args.NewTextValue;
        }

        public void FiltrarPorBoton(object sender, EventArgs e) {
            vm.FiltrarPorNombre(nombre);
        }

        public void SeleccionarPrograma(object sender, DataGridSelectionChangedEventArgs args) {
            // A deselection arrives with no added items, so the popup and the previous selection
            // are left unchanged.
            if (args.AddedItems.ToList().Count > 0){
                programaSelected = (RepositorioProgramaModel)args.AddedItems.ToList()[0];
                PopupPrograma.IsVisible = true;
                txtNombrePrograma.Text = programaSelected.nombrePrograma;
                // A version of 3 displays as "V 3".
                txtVersion.Text = "V "+programaSelected.version.ToString();
                txtOperacion.Text = programaSelected.nombreOperacion;
            }
        }

        public void CancelarDescarga(object sender, EventArgs args) {
            PopupPrograma.IsVisible = false;
        }

        public void IniciarDescarga(object sender, EventArgs args) {
            PopupPrograma.IsVisible = false;
            // Before any row is chosen, programaSelected is the blank instance from the
            // constructor.
            modeloDescargar.idMaquina = programaSelected.idMaquina;
            modeloDescargar.idRepositorio = programaSelected.idRepositorio;
            modeloDescargar.idRepositorioPrograma = programaSelected.idRepositorioProgramas;
            modeloDescargar.nombrePrograma = programaSelected.nombrePrograma;
            vm.SubirProgramaAMaquina(modeloDescargar);
        }
    }
}
