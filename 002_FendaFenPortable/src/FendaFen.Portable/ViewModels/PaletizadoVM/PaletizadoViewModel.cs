/*
 * View model for one machine's palletizing screen. It loads the pallet rows for the machine's
 * palletizing system and lets the user select rows, assign or clear an operation on each row, and
 * split preparation time across the selected rows as percentages. Editing a row opens the
 * assign-OF page, whose "operacionSeleccionadaPaletizado" message is handled by actualizarGrid on
 * the remembered row. Saving sends only rows marked editado, starting preparation validates the
 * selection and the percentage sum, and starting palletizing needs exactly one selected row.
 * Several methods assign a new collection to GridPaletizado, which raises its property change.
 */
using System;
using FendaFen.Portable.Idiomas;
using FendaFen.Portable.Models;
using FendaFen.Portable.Models.MaquinaModel;
using FendaFen.Portable.Models.AsignarOFModel;
using FendaFen.Portable.Models.DistribucionTiempos;
using FendaFen.Portable.Models.Paletizado;
using FendaFen.Portable.Services;
using FendaFen.Portable.ViewModels.Maquina;
using FendaFen.Portable.ViewModels.Planificado;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.NetworkInformation;
using System.Windows.Input;
using FendaFen.Portable.FuncionalidadesMaquina;
using Xamarin.Forms;

namespace FendaFen.Portable.ViewModels.PaletizadoVM
{
	public class PaletizadoViewModel : BaseModel, MaquinaModel
	{

		private DatosMaquina maquina;
		public NavegacionMaquina navegacion;

		/// <summary>
		/// Subscribes before loading, so the assign-OF reply is handled however early it arrives.
		/// The navigation helper gets this instance and the machine.
		/// </summary>
		public PaletizadoViewModel(DatosMaquina maquina, bool asignarOperacion, bool iniciarPreparacion, bool empezarOperacion)
		{
			subscribers();
			navegacion = new NavegacionMaquina(maquina, this);
			this.maquina = maquina;
			AsignarOperacion = asignarOperacion;
			IniciarPreparacion = iniciarPreparacion;
			EmpezarOperacion = empezarOperacion;

			// The save button shows only in plain edit mode: with both start flags false,
			// VerGuardar is true.
			VerGuardar = !IniciarPreparacion && !EmpezarOperacion;
			// True only when the machine is neither manual, semi-automatic nor offline.
			MaquinaAutomatica = (!maquina.manual && !maquina.semiAutomatica && !maquina.puestoOffline);
			IsBusy = true;
			// cargarDatos is async void, so the constructor returns before rows arrive. IsBusy
			// stays true until loading clears it.
			cargarDatos();
		}

		private bool _isBusy = false;
		public bool IsBusy
		{
			get
			{
				return _isBusy;
			}
			set
			{
				_isBusy = value;
				OnPropertyChanged("IsBusy");
			}
		}

		private bool _asignarOperacion;
		public bool AsignarOperacion
		{
			get
			{
				return _asignarOperacion;
			}
			set
			{
				_asignarOperacion = value;
				OnPropertyChanged("AsignarOperacion");
			}
		}
		private bool _iniciarPreparacion;
		public bool IniciarPreparacion
		{
			get
			{
				return _iniciarPreparacion;
			}
			set
			{
				_iniciarPreparacion = value;
				OnPropertyChanged("IniciarPreparacion");
			}
		}
		private bool _verGuardar;

		public bool VerGuardar
		{
			get
			{
				return _verGuardar;
			}
			set
			{
				_verGuardar = value;
				OnPropertyChanged("VerGuardar");
			}
		}
		private bool _empezarOperacion;

		public bool EmpezarOperacion
		{
			get
			{
				return _empezarOperacion;
			}
			set
			{
				_empezarOperacion = value;
				OnPropertyChanged("EmpezarOperacion");
			}
		}
		private bool _maquinaAutomatica;

		public bool MaquinaAutomatica
		{
			get
			{
				return _maquinaAutomatica;
			}
			set
			{
				_maquinaAutomatica = value;
				OnPropertyChanged("MaquinaAutomatica");
			}
		}

		private bool _maquinaVisible;
		public bool MaquinaVisible
		{
			get
			{
				return _maquinaVisible;
			}
			set
			{
				_maquinaVisible = value;
				OnPropertyChanged("MaquinaVisible");
			}
		}


		private ObservableCollection<PaletizadoModel> _gridPaletizado;

		public ObservableCollection<PaletizadoModel> GridPaletizado
		{
			get { return _gridPaletizado; }
			set
			{
				_gridPaletizado = value;
				OnPropertyChanged("GridPaletizado");
			}
		}

		/// <summary>
		/// Each read of these expression-bodied properties builds a new Command instance.
		/// </summary>
		public ICommand BackCommand => new Command(() =>
		{
			Back();
		});

		/// <summary>
		/// Remembers the tapped row so actualizarGrid can update that same instance when the
		/// assign-OF page answers.
		/// </summary>
		public ICommand CEditar => new Command<PaletizadoModel>((fila) =>
		{
			selectedPalet = fila;
			navegarAsignarOF();
		});

		public ICommand CEliminar => new Command<PaletizadoModel>((fila) =>
		{
			limpiarValores(fila);
		});

		/// <summary>
		/// Toggling selection changes the split, so percentages are recomputed at once.
		/// </summary>
		public ICommand CSeleccionarPaletizado => new Command<PaletizadoModel>((fila) =>
		{
			fila.seleccionado = !fila.seleccionado;
			actualizarPorcentajes();
		});
		public ICommand CAceptar => new Command(() =>
		{
			Guardar();
		});

		public ICommand CIniciarPreparacion => new Command(() =>
		{
			IniciarPreparacionClick();
		});

		public ICommand CIniciarPaletizado => new Command(() =>
		{
			IniciarPaletizadoClick();
		});

		/// <summary>
		/// The row being edited. CEditar sets it and actualizarGrid reads it.
		/// </summary>
		private PaletizadoModel selectedPalet = new PaletizadoModel();
		private PaletizadoService _paletizadoService = new PaletizadoService();
		private MaquinaService _maquinaService = new MaquinaService();

		public void onAppearing()
		{
		}

		/// <summary>
		/// Fetches rows by machine id and palletizing system id, then builds three display lines
		/// per row. Every row starts at 0 percent and gets a sequential index 0, 1, 2, and so on.
		/// </summary>
		private async void cargarDatos()
		{
			GridPaletizado = await _paletizadoService.GetPaletizadoByMaquinaId(maquina.id, maquina.idSistemaDePaletizado);
			int index = 0;
			foreach (PaletizadoModel p in GridPaletizado)
			{
				p.refOFPrimeraLinea = p.numeroOF + " - " + p.nombreCliente;
				p.refOFSegundaLinea = p.nombrePieza;
				// A part name that is empty or "-" is left off the second line, giving "piece"
				// instead of "piece - part".
				if (!string.IsNullOrEmpty(p.nombreParte) && p.nombreParte != "-")
				{
					p.refOFSegundaLinea = p.nombrePieza + " - " + p.nombreParte;
				}

				p.refOFTerceraLinea = p.nombreOperacion;
				p.porcentaje_editable = true;


				if (Convert.ToInt32(Application.Current.Properties["idDistribucionTiempoPreparacion"]) == 1)
				{
					p.porcentaje_editable = true;
				}
				p.porcentaje = 0;
				p.porcentajeString = "0";
				p.index = index;
				index++;
			}

			// The machine column shows only when rows span several machines: ids {5, 5, 7} give 2
			// distinct values, so it is visible.
			MaquinaVisible = (GridPaletizado.Select(f => f.idMaquina).Distinct().Count() > 1);
			IsBusy = false;
		}

		private void subscribers()
		{
			// Reply from the assign-OF view model carrying the chosen operation data for the row
			// being edited.
			MessagingCenter.Subscribe<Planificado_AsignarOF_ViewModel, PaletizadoModel>
				(this, "operacionSeleccionadaPaletizado",
					(sender, infPaletizado) =>
					{
						actualizarGrid(infPaletizado);
					});
		}

		//True - se ve
		//False - no se ve
		public bool[] visibilidadColumnas()
		{
			// A flag is false when the machine's matching value is null, empty or "-".
			bool nSerie = true;
			bool colada = true;
			bool lote = true;

			if (string.IsNullOrEmpty(maquina.numeroSerieHP) || maquina.numeroSerieHP.Equals("-"))
			{
				nSerie = false;
			}
			if (string.IsNullOrEmpty(maquina.coladaHP) || maquina.coladaHP.Equals("-"))
			{
				colada = false;
			}
			if (string.IsNullOrEmpty(maquina.loteHP) || maquina.loteHP.Equals("-"))
			{
				lote = false;
			}

			// Callers must read the array by position: serial number, colada, lote.
			bool[] columnas = { nSerie, colada, lote };
			return columnas;
		}

		/// <summary>
		/// Removes the remembered row, copies the chosen OF, piece, operation and traceability
		/// fields onto it, and stamps it with this machine. It is then marked editado so Guardar
		/// sends it.
		/// </summary>
		public async void actualizarGrid(PaletizadoModel infPaletizado)
		{
			IsBusy = true;
			GridPaletizado.Remove(selectedPalet);

			selectedPalet.idOperacion = infPaletizado.idOperacion;
			selectedPalet.refOFPrimeraLinea = infPaletizado.numeroOF + " - " + infPaletizado.nombreCliente;
			selectedPalet.refOFSegundaLinea = infPaletizado.nombrePieza;
			if (!string.IsNullOrEmpty(infPaletizado.nombreParte))
			{
				selectedPalet.refOFSegundaLinea = infPaletizado.nombrePieza + " - " + infPaletizado.nombreParte;
			}

			selectedPalet.refOFTerceraLinea = infPaletizado.nombreOperacion;
			selectedPalet.numeroOF = infPaletizado.numeroOF;
			selectedPalet.nombreCliente = infPaletizado.nombreCliente;
			selectedPalet.nombrePieza = infPaletizado.nombrePieza;
			selectedPalet.nombreOperacion = infPaletizado.nombreOperacion;
			selectedPalet.nSerie = infPaletizado.nSerie;
			selectedPalet.colada = infPaletizado.colada;
			selectedPalet.lote = infPaletizado.lote;
			selectedPalet.idMaquina = maquina.id;
			selectedPalet.nombreMaquina = maquina.nombre;
			selectedPalet.editado = true;
			// Re-adding puts the row at the end, so the next line sorts by orden to restore its
			// place.
			GridPaletizado.Add(selectedPalet);
			GridPaletizado = new ObservableCollection<PaletizadoModel>(GridPaletizado.OrderBy(f => f.orden).ToList());
			IsBusy = false;
		}

		/// <summary>
		/// The split mode comes from the application property "idDistribucionTiempoPreparacion".
		/// Unselected rows always get 0. Modes other than 1 to 3 leave percentages unchanged.
		/// </summary>
		public void actualizarPorcentajes()
		{
			double total = 100;
			int column, sum, sumTiempo;
			int tipoDistr = Convert.ToInt32(Application.Current.Properties["idDistribucionTiempoPreparacion"]);
			switch (tipoDistr)
			{
				case 1: //Distribución de tiempos Igual
					// Three selected rows give 100/3, rounded to 33.33 each. With none selected
					// the division is never used.
					column = GridPaletizado.Where(f => f.seleccionado).Count();
					foreach (PaletizadoModel p in GridPaletizado)
					{
						if (p.seleccionado)
						{
							p.porcentaje = (float)System.Math.Round((total / column), 2);
						}
						else
						{
							p.porcentaje = 0;
						}
					}
					break;
				case 2: //Distribución de tiempos por Piezas/OF
					// Proportional to cantidadTotal: quantities 30 and 10 give 75 and 25. If the
					// selected quantities sum to 0, the double division gives NaN.
					sum = GridPaletizado.Where(f => f.seleccionado).Select(f => f.cantidadTotal).Sum();
					foreach (PaletizadoModel p in GridPaletizado)
					{
						if (p.seleccionado)
						{
							p.porcentaje = (float)System.Math.Round((((double)p.cantidadTotal / sum) * 100), 2);
						}
						else
						{
							p.porcentaje = 0;
						}
					}
					break;

				case 3:
					// Same as mode 2 but weighted by tiempoEstimado: times 20 and 60 give 25 and
					// 75.
					sumTiempo = GridPaletizado.Where(f => f.seleccionado).Select(f => f.tiempoEstimado).Sum();
					foreach (PaletizadoModel p in GridPaletizado)
					{
						if (p.seleccionado)
						{

							p.porcentaje = (float)System.Math.Round((((double)p.tiempoEstimado / sumTiempo) * 100), 2);
						}
						else
						{
							p.porcentaje = 0;
						}
					}
					break;
			}
			// A new collection is assigned so the bound grid is notified of the changed
			// percentages.
			GridPaletizado = new ObservableCollection<PaletizadoModel>(GridPaletizado);

		}

		/// <summary>
		/// Marks the navigation helper as no longer in the foreground. On iOS it also sends
		/// "dispose" and "volviendoAtras" before popping the modal page without animation.
		/// </summary>
		private void Back()
		{
			navegacion.setPrimerPlano(false);
			if (Device.RuntimePlatform == "iOS")
			{
				MessagingCenter.Send(this, "dispose");
				MessagingCenter.Send(this, "volviendoAtras");
			}
			Application.Current.MainPage.Navigation.PopModalAsync(false);
		}

		/// <summary>
		/// Copies the machine data the assign-OF page needs and opens it as a modal page without a
		/// navigation bar. desdePaletizado is true and the other options are off.
		/// </summary>
		private void navegarAsignarOF()
		{
			DatosMaquinaAsignarOF datosMaquinaAsignarOF = new DatosMaquinaAsignarOF();
			datosMaquinaAsignarOF.nombre = maquina.nombre;
			datosMaquinaAsignarOF.id = maquina.id;
			datosMaquinaAsignarOF.idProceso = maquina.idProceso;
			datosMaquinaAsignarOF.idProcesosTipo = maquina.idProcesos_Tipo;
			datosMaquinaAsignarOF.puestoOffline = maquina.puestoOffline;
			datosMaquinaAsignarOF.multipuesto = maquina.multipuesto;
			datosMaquinaAsignarOF.nSerie = maquina.numeroSerieHP;

			var firstPage = new AsignarOF(datosMaquinaAsignarOF, idOFPlanificada: null, desdePlanificado: "",
				 estAsigarOF: false, datosPaletizado: null, asignarOFSAT:false, modificarOperacion:false, 
				 parteAbiertaId:null,operacionManual:false,desdePaletizado: true);
			NavigationPage.SetHasNavigationBar(firstPage, false);
			Application.Current.MainPage.Navigation.PushModalAsync(firstPage,false);
		}

		/// <summary>
		/// Only rows flagged editado are sent, and an empty list is still sent. On an exception an
		/// alert is shown and the page stays open. On success the page closes.
		/// </summary>
		private async void Guardar()
		{
			IsBusy = true;
			ObservableCollection<PaletizadoModel> gridPaletizadoEditados = new ObservableCollection<PaletizadoModel>();
			foreach (PaletizadoModel p in GridPaletizado)
			{
				if (p.editado)
				{
					gridPaletizadoEditados.Add(p);
				}
			}

			try
			{
				await _paletizadoService.ActualizarPaletizado(gridPaletizadoEditados);
			}
			catch (Exception)
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.AlgunError, LangFile.Aceptar);
				});
				IsBusy = false;
				return;
			}
			IsBusy = false;
			Back();
		}

		private async void IniciarPreparacionClick()
		{
			IsBusy = true;
			// Rejects an empty selection, and any selected row whose operation was cleared to -1
			// by limpiarValores.
			if (GridPaletizado.Where(f => f.seleccionado).Count() == 0 || GridPaletizado.Where(f => f.seleccionado && f.idOperacion == -1).Count() > 0)
			{
				Device.BeginInvokeOnMainThread(() => //Asegura de que se ejecute en el hilo principal de la aplicacion (UI)
				{
					Application.Current.MainPage.DisplayAlert
					(
						LangFile.Aviso,
						LangFile.SeleccionarElemento + " " + LangFile.TodasConOperacion,
						LangFile.Aceptar
					);
				});
				IsBusy = false;
				return;
			}

			// Fixed start date passed to asignarEstado, with the current time as the end date.
			DateTime fechaInicio = new DateTime(1950, 1, 1, 0, 0, 0);
			DateTime fechaFin = DateTime.Now;
			double sum = 0;
			ObservableCollection<DistribucionTiemposModel> observbleDistrTiempos = new ObservableCollection<DistribucionTiemposModel>();

			String idOperacion = "-1";
			String nombreOperacion = "";
			foreach (PaletizadoModel p in GridPaletizado)
			{

				if (p.seleccionado)
				{
					// A value above 100 is scaled down by 100, so 5000 becomes 50.
					if (p.porcentaje > 100)
					{
						p.porcentaje = p.porcentaje / 100;
					}
					// Forces a point as the decimal separator whatever the culture formats, so
					// 33,33 becomes "33.33".
					p.porcentajeString = p.porcentaje.ToString().Replace(',', '.');
					// "-" placeholders become empty strings before the rows are sent.
					if (p.colada == "-")
						p.colada = "";
					if (p.nSerie == "-")
						p.nSerie = "";
					if (p.lote == "-")
						p.lote = "";
					sum += p.porcentaje;
					// Only the first selected row's operation id and name are passed as the
					// state's main operation. Every selected row still goes into the distribution
					// list.
					if (idOperacion == "-1")
					{
						idOperacion = p.idOperacion.ToString();
						nombreOperacion = p.nombreOperacion;
					}

					DistribucionTiemposModel disTiempo = new DistribucionTiemposModel();
					disTiempo.idMaquina = p.idMaquina;
					disTiempo.numeroOF = p.numeroOF;
					disTiempo.nombreCliente = p.nombreCliente;
					disTiempo.nombrePieza = p.nombrePieza;
					disTiempo.idOperacion = p.idOperacion;
					disTiempo.idHistorico_operaciones = p.idHistorico_operaciones;
					disTiempo.nombreOperacion = p.nombreOperacion;
					disTiempo.porcentajeString = p.porcentajeString; //tiene que ser porcentaje en cadena
					disTiempo.cantidadTotal = p.cantidadTotal;
					disTiempo.tiempoEstimado = p.tiempoEstimado;
					disTiempo.nSerie = p.nSerie;
					disTiempo.colada = p.colada;
					disTiempo.lote = p.lote;
					disTiempo.porcentaje = p.porcentaje;

					observbleDistrTiempos.Add(disTiempo);
				}
			}
			// The sum may deviate by 0.5 to allow for rounding: three rows of 33.33 give 99.99 and
			// pass.
			if ((sum < 99.5 || sum > 100.5))
			{
				Device.BeginInvokeOnMainThread(() => //Asegura de que se ejecute en el hilo principal de la aplicacion (UI)
				{
					Application.Current.MainPage.DisplayAlert
					(
						LangFile.Error,
						LangFile.PorcentajeIncorrecto,
						LangFile.Aceptar
					);
				});
				IsBusy = false;
				return;
			}

			// Requests state "3" with the preparation label and the per-row time distribution.
			int result = await _maquinaService.asignarEstado(maquina.id, "3",
										LangFile.Preparacion, fechaInicio, fechaFin, idOperacion, "-1", "-1",
										nombreOperacion, maquina.puestoOffline, "0", fechaFin,
										4, false, observbleDistrTiempos,"","","",false);


			// A result of 1 notifies listeners with "preparacion" and closes the page. Any other
			// result shows an error, then Guardar saves the edited rows and closes the page if the
			// save succeeds.
			if (result == 1)
			{
				MessagingCenter.Send(this, "preparacion");
				Application.Current.MainPage.Navigation.PopModalAsync(false);
			}
			else
			{
				Device.BeginInvokeOnMainThread(() => 
				{
					Application.Current.MainPage.DisplayAlert
					(
						LangFile.Error,
						LangFile.ErrorPreparacionIni,
						LangFile.Aceptar
					);
				});
				Guardar();
			}
		}

		private async void IniciarPaletizadoClick()
		{
			IsBusy = true;
			// Exactly one row must be selected. Zero or two or more show the selection warning.
			if (GridPaletizado.Where(f => f.seleccionado).Count() != 1)
			{
				Device.BeginInvokeOnMainThread(() => //Asegura de que se ejecute en el hilo principal de la aplicacion (UI)
				{
					Application.Current.MainPage.DisplayAlert
					(
						LangFile.Aviso,
						LangFile.SeleccionarElemento,
						LangFile.Aceptar
					);
				});
				IsBusy = false;
				return;
			}

			PaletizadoModel palet = GridPaletizado.FirstOrDefault(f => f.seleccionado);
			if (palet != null)
			{
				try
				{
					// A service exception keeps the page open with an error alert. Otherwise the
					// page closes.
					await _paletizadoService.IniciarPaletizado(palet);
				}
				catch (Exception)
				{
					Device.BeginInvokeOnMainThread(() =>
					{
						Application.Current.MainPage.DisplayAlert(LangFile.Error, LangFile.AlgunError, LangFile.Aceptar);
					});
					IsBusy = false;
					return;
				}
			}

			IsBusy = false;
			Back();
		}

		/// <summary>
		/// Unassigns the row. An idOperacion of -1 makes IniciarPreparacionClick refuse the row if
		/// it is selected, and editado makes Guardar send the cleared row.
		/// </summary>
		public void limpiarValores(PaletizadoModel fila)
		{
			fila.idOperacion = -1;
			fila.idHistorico_operaciones = -1;
			fila.refOFPrimeraLinea = "";
			fila.refOFSegundaLinea = "";
			fila.refOFTerceraLinea = "";
			fila.estado = 5; //Disponible
			fila.editado = true;
			GridPaletizado = new ObservableCollection<PaletizadoModel>(GridPaletizado);
		}

		/// <summary>
		/// Sets every row's selection, then recomputes the percentages for the new selection.
		/// </summary>
		public void SeleccionarTodos(bool isChecked)
		{
			foreach (PaletizadoModel p in GridPaletizado)
			{
				p.seleccionado = isChecked;
			}
			GridPaletizado = new ObservableCollection<PaletizadoModel>(GridPaletizado);
			actualizarPorcentajes();
		}
	};
}
