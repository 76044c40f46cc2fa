/*
 * Event handlers for a consumables page keep a `seleccionado` flag on the rows of two grids,
 * warehouses and positions, in step with grid selection and row checkboxes. They also rerun
 * filtrarDatos when the type, warehouse or text filter changes. Checking a row's box clears the
 * flag on every row that does not match it. On iOS, leaving the page subscribes to
 * "volviendoAtras" from three child pages so that coming back reloads the filter data, and a
 * "dispose" message from NavegacionMaquina removes all four subscriptions.
 */
using FendaFen.Portable.FuncionalidadesMaquina;
using FendaFen.Portable.Models.Consumibles;
using FendaFen.Portable.ViewModels;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Telerik.XamarinForms.DataGrid;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FendaFen.Portable
{
	public partial class AltasBajasConsumibles : ContentPage
	{
		/// <summary>
		/// Only items still in the grid's ItemsSource are flagged or unflagged; selection events
		/// for other items change nothing.
		/// </summary>
		async void OnClickSeleccionarRowModalAlmacen(object sender, DataGridSelectionChangedEventArgs e)
		{
			ObservableCollection<itemAlmacen> vm = (ObservableCollection<itemAlmacen>)gridAlmacenes.ItemsSource;

			foreach (itemAlmacen item in e.AddedItems)
			{
				if (vm.Contains(item))
				{
					item.seleccionado = true;
				}
			}

			foreach (itemAlmacen item in e.RemovedItems)
			{
				if (vm.Contains(item))
				{
					item.seleccionado = false;
				}
			}
		}

		void CheckBox_CheckedChangedModalAlmacen(object sender, CheckedChangedEventArgs e)
		{

			if (sender == null)
				return;

			if (e.Value)
			{
				// Assumes the checkbox is bound to an itemAlmacen row; unchecking a box does
				// nothing here, so its flag stays until another box is checked.
				itemAlmacen itemSeleccionado = (itemAlmacen)((sender as CheckBox).BindingContext);

				foreach (itemAlmacen val in (ObservableCollection<itemAlmacen>)gridAlmacenes.ItemsSource)
				{
					if (val.id != itemSeleccionado.id)
					{
						val.seleccionado = false;
					}
					else
					{
						val.seleccionado = true;
					}
				}
			}
		}

		async void OnClickSeleccionarRowModal(object sender, DataGridSelectionChangedEventArgs e)
		{
			ObservableCollection<ConsumiblesActivoItem> vm = (ObservableCollection<ConsumiblesActivoItem>)gridPosiciones.ItemsSource;

			foreach (ConsumiblesActivoItem item in e.AddedItems)
			{
				if (vm.Contains(item))
				{
					item.seleccionado = true;
				}
			}

			foreach (ConsumiblesActivoItem item in e.RemovedItems)
			{
				if (vm.Contains(item))
				{
					item.seleccionado = false;
				}
			}
		}

		void CheckBox_CheckedChangedModal(object sender, CheckedChangedEventArgs e)
		{

			if (sender == null)
				return;

			if (e.Value)
			{
				ConsumiblesActivoItem itemSeleccionado = (ConsumiblesActivoItem)((sender as CheckBox).BindingContext);

				foreach (ConsumiblesActivoItem val in (ObservableCollection<ConsumiblesActivoItem>)gridPosiciones.ItemsSource)
				{
					// Rows are matched by posicion, not by reference, so every row sharing the
					// checked row's position gets the same result.
					if (val.posicion != itemSeleccionado.posicion)
					{
						val.seleccionado = false;
					}
					else
					{
						// A position that already holds a consumable cannot be chosen: its rows
						// are cleared along with all others, leaving no row flagged.
						if (itemSeleccionado.tieneConsumible)
						{
							val.seleccionado = false;
						}
						else
						{
							val.seleccionado = true;
						}
					}
				}
			}
		}

		void handle_cambio_tipo(Object sender, EventArgs e)
		{

			// While appearing is true, filter changes do not trigger filtrarDatos.
			if (appearing)
			{
				return;
			}
			if (sender == null)
				return;

			filtrarDatos();
		}

		void handle_cambio_almacen(Object sender, EventArgs e)
		{

			// Unlike the type and text handlers, this one refilters even while appearing is true.
			if (sender == null)
				return;

			filtrarDatos();
		}

		public async void Entry_TextChanged(object sender, TextChangedEventArgs e)
		{

			if (appearing)
			{
				return;
			}

			if (sender == null)
				return;

			filtrarDatos();
		}

		public void onDisappearingIOS()
		{
			// Subscriptions are only set up on iOS, so elsewhere returns from the child pages are
			// not heard here.
			if (Device.RuntimePlatform != Device.iOS)
				return;

			subscribe2MessaginCenters();
		}

		public void onAppearingIOS()
		{
			// Runs from each "volviendoAtras" handler to reload the filter data once a child page
			// goes back.
			cargarDatosInicialesFiltro();
		}

# region MessagingCenter
		private void subscribe2MessaginCenters()
		{
			MessagingCenter.Subscribe<AltasBajasConsumibles_Alta>(this, "volviendoAtras", (sender) =>
			{
				onAppearingIOS();
			});

			MessagingCenter.Subscribe<AltasBajasConsumibles_Baja>(this, "volviendoAtras", (sender) =>
			{
				onAppearingIOS();
			});

			MessagingCenter.Subscribe<AltasBajasConsumibles_Mover>(this, "volviendoAtras", (sender) =>
			{
				onAppearingIOS();
			});

			// Lets navigation teardown drop this page's subscriptions, this one included.
			MessagingCenter.Subscribe<NavegacionMaquina>(this, "dispose", (sender) =>
			{
				unsubscribeFromMessaginCenters();
			});
		}

		/// <summary>
		/// Removes exactly the four subscriptions made in subscribe2MessaginCenters, matched by
		/// sender type and message name.
		/// </summary>
		private void unsubscribeFromMessaginCenters()
		{
			MessagingCenter.Unsubscribe<AltasBajasConsumibles_Alta>(this, "volviendoAtras");
			MessagingCenter.Unsubscribe<AltasBajasConsumibles_Baja>(this, "volviendoAtras");
			MessagingCenter.Unsubscribe<AltasBajasConsumibles_Mover>(this, "volviendoAtras");
			MessagingCenter.Unsubscribe<NavegacionMaquina>(this, "dispose");
		}
# endregion
	}
}
