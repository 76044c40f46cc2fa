/*
 * A modal page where the user picks a loss type from a grid and a start and optional end time
 * within today, then broadcasts a request to create a justified stop for the machine, operation
 * and history record given at construction. Picking a type that has subtypes broadcasts its id
 * instead. Leaving the page sends "dispose", and all contact with other code goes through
 * MessagingCenter messages.
 */
using FendaFen.Portable.Idiomas;
using FendaFen.Portable.Models.PerdidasModel;
using FendaFen.Portable.ViewModel.PerdidasViewModel;
using System;
using System.Linq;
using Telerik.XamarinForms.DataGrid;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FendaFen.Portable
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AsignarParadaJustificada : ContentPage
	{
        /// <summary>
        /// Holds the last grid selection; it stays null until a row is picked.
        /// </summary>
        ItemObservacionesTipo perdida;

        readonly int idMaquina;
        readonly int idOperacion;
        readonly int idHistoricoOperaciones;

        public AsignarParadaJustificada(int idMaquina, int idOperacion, int idHistoricoOperaciones)
		{
            InitializeComponent();
			BindingContext = new AsignarParadaJustificadaViewModel(idMaquina);
            cargarLimitesCalendario();

            this.idMaquina = idMaquina;
            this.idOperacion = idOperacion;
            this.idHistoricoOperaciones = idHistoricoOperaciones;
		}

        private void cargarLimitesCalendario()
		{
            DateTime current = DateTime.Now;

            fechaInicio.MinimumDate = current.Date;
            // The upper limit is 23:59 today: at 10:30, AddDays(1).Date is the next midnight, and
            // one minute less gives 23:59.
            fechaInicio.MaximumDate = current.AddDays(1).Date.AddMinutes(-1);

            fechaFin.MinimumDate = current.Date;
            fechaFin.MaximumDate = current.AddDays(1).Date.AddMinutes(-1);

            fechaInicio.Date = current;
        }

        private void back(object sender, EventArgs e)
		{
            App.Current.MainPage.Navigation.PopModalAsync(false);
		}

        private void asignarParadaJustificada(object sender, EventArgs e)
		{
            // The tap is silently ignored unless a loss type without subtypes is selected.
            if(perdida == null || perdida.tieneSubtipos)
			{
                return; 
			}

            if(!fechaInicio.Date.HasValue)
			{
                DisplayAlert(LangFile.Error, LangFile.seleccioneFechaIniFechaFin, LangFile.Aceptar);
                return;
			}

            if(!fechaFin.Date.HasValue)
			{
                // A missing end time defaults to the current moment.
                fechaFin.Date = DateTime.Now;
			}

            ParadaJustificadaRequest request = new ParadaJustificadaRequest
            {
                fechaInicio = (DateTime)fechaInicio.Date,
                fechaFin = (DateTime)fechaFin.Date,
                observacionPerdida = perdida,
                idOperacion = idOperacion,
                idMaquina = idMaquina,
                idHistoricoOperaciones = idHistoricoOperaciones
            };

            // Subscribers must register for this message with this page type as the sender.
            MessagingCenter.Send(this, "crearParadaJustificada", request);
		}


        private void perdidaSeleccionada(object sender, DataGridSelectionChangedEventArgs e)
        {
            if(sender == null)
			{
                return;
			}

            // Only the first newly added row is kept, and a change with no added rows resets the
            // selection to null.
            perdida = (ItemObservacionesTipo) e.AddedItems.FirstOrDefault();

            if (perdida != null && perdida.tieneSubtipos)
            {
                MessagingCenter.Send(this, "perdidaSeleccionada", Convert.ToInt32(perdida.id));
                return;
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            MessagingCenter.Send<AsignarParadaJustificada>(this, "dispose");
        }
    }
}
