/*
 * Keeps the toolbar buttons of the loss grid in step with which rows of listaEjecutadosItemsSource
 * are ticked. The rules are: any tick enables most actions, exactly one enables the multi-loss
 * action, and OF assignment needs ticked rows that are all of a type other than 1. The other
 * handlers open modal pages for the ticked rows or the current machine. OnDisappearing resets the
 * shared flag and the timers.
 */
using FendaFen.Portable.Idiomas;
using FendaFen.Portable.Models;
using FendaFen.Portable.Models.AsignarOFModel;
using FendaFen.Portable.Models.PerdidasModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.LocalNotifications;
using Plugin.LocalNotifications.Abstractions;
using Telerik.XamarinForms.DataGrid;
using System.Collections.ObjectModel;
using SharpCifs.Util.Sharpen;

namespace FendaFen.Portable
{
    public partial class Perdidas : ContentPage
    {
        /// <summary>
        /// sender is cast to CheckBox and dereferenced, so it must be the row's checkbox despite
        /// the null default. A row with a program name is unticked again, and an alert is shown,
        /// when the operator may not change automatic operations. The alert is not awaited.
        /// </summary>
        private void Comprobar_Seleccionados(object sender = null, CheckedChangedEventArgs e = null)
        {
            ItemAsignOperacionesNew itemSelec = (ItemAsignOperacionesNew)(((CheckBox)sender).BindingContext);
            
            if (itemSelec != null && !string.IsNullOrEmpty(itemSelec.nombrePrograma) && operarioPuedeCambiarOperacionAutomatica == false)
            {
                itemSelec.seleccionado = false;
                DisplayAlert("", LangFile.OperarioNoPuedeCambiarOperacionAutomatica, LangFile.Aceptar);
            }


            bool algunSeleccionado = false;
            int cantidadSeleccionados = 0;
            for (int i = 0; i <= listaEjecutadosItemsSource.Count - 1; i++)
            {
                if (listaEjecutadosItemsSource[i].seleccionado == true)
                {
                    algunSeleccionado = true;
                    cantidadSeleccionados++;
                }
            }

            if (algunSeleccionado)
            {
                Validador_AsignarMultiPerdida.IsEnabled = false;
                Validador_AsignarPerdida.IsEnabled = true;

                // Example: ticked rows of types 2 and 3 enable it, while types 2 and 1 disable it,
                // because every ticked row must have a type other than 1.
                Validador_AsignarOF.IsEnabled = listaEjecutadosItemsSource.Where(f => f.seleccionado == true && f.idTipoPerdida != 1).ToList().Count() > 0 && listaEjecutadosItemsSource.Where(f => f.seleccionado == true && f.idTipoPerdida == 1).ToList().Count() == 0;

                Validador_AsignarOperario.IsEnabled = true;
                Validador_Repetido.IsEnabled = true;
                Editar_Cantidades.IsEnabled = true;
            }
            else
            {
                Validador_AsignarMultiPerdida.IsEnabled = false;
                Validador_AsignarPerdida.IsEnabled = false;

                // Nothing is ticked in this branch, so this expression always yields false.
                Validador_AsignarOF.IsEnabled = listaEjecutadosItemsSource.Where(f => f.seleccionado == true && f.idTipoPerdida != 1).ToList().Count() > 0 && listaEjecutadosItemsSource.Where(f => f.seleccionado == true && f.idTipoPerdida == 1).ToList().Count() == 0;

                Validador_AsignarOperario.IsEnabled = false;
                Validador_Repetido.IsEnabled = false;
                Editar_Cantidades.IsEnabled = false;
            }

            // Runs after both branches, so a single ticked row enables the multi-loss action,
            // which the branch above had disabled.
            if (cantidadSeleccionados == 1)
            {
                Validador_AsignarMultiPerdida.IsEnabled = true;
            }
        }

        public void Deseleccionar_Grid_Todos()
        {
            for (int i = 0; i <= listaEjecutadosItemsSource.Count - 1; i++)
            {
                listaEjecutadosItemsSource[i].seleccionado = false;
            }
        }

        /// <summary>
        /// Returns true only when the last character of palabra1 and the first character of
        /// palabra2 are both letters or other symbols, that is, neither is a space, underscore,
        /// hyphen or digit. Example: "maqu" and "ina" give true, and "OF1" and "A" give false. Both
        /// strings must be non-empty and non-null, or indexing throws.
        /// </summary>
        public bool PonerleGuionPalabraDosLineas(string palabra1, string palabra2)
        {
            if ((palabra1[palabra1.Length - 1] != ' ' && palabra1[palabra1.Length - 1] != '_' && palabra1[palabra1.Length - 1] != '-' &&
                palabra1[palabra1.Length - 1] != '0' && palabra1[palabra1.Length - 1] != '1' && palabra1[palabra1.Length - 1] != '2' &&
                palabra1[palabra1.Length - 1] != '3' && palabra1[palabra1.Length - 1] != '4' && palabra1[palabra1.Length - 1] != '5' &&
                palabra1[palabra1.Length - 1] != '6' && palabra1[palabra1.Length - 1] != '7' && palabra1[palabra1.Length - 1] != '8' &&
                palabra1[palabra1.Length - 1] != '9') && (
                (palabra2[0] != ' ' && palabra2[0] != '_' && palabra2[0] != '-' &&
                palabra2[0] != '0' && palabra2[0] != '1' && palabra2[0] != '2' &&
                palabra2[0] != '3' && palabra2[0] != '4' && palabra2[0] != '5' &&
                palabra2[0] != '6' && palabra2[0] != '7' && palabra2[0] != '8' &&
                palabra2[0] != '9')))
            {
                return true;
            }
            return false;
        }

        private void asignarOperacionIndiferida(object sender, EventArgs e)
        {
            // The modal is pushed without awaiting, so this handler returns before the page is
            // shown.
            var asignarOF = new AsignarOF(datosMaq, null, "", true, null, false, false, null, false, false);
            Application.Current.MainPage.Navigation.PushModalAsync(asignarOF, false);
        }

        private void asignarParadaJustificada(object sender, EventArgs e)
        {
            this.PopUpCarga.IsVisible = true;
            this.PopUpCargaStack.IsVisible = true;

            // The grid's ItemsSource must be an ObservableCollection of ItemAsignOperacionesNew,
            // or the cast throws InvalidCastException.
            listaEjecutados.data = (ObservableCollection<ItemAsignOperacionesNew>)gridPerdidas.ItemsSource;
            var asignarParadaJustificada = new AsignarParadaJustificada(maquinaActual.id, maquinaActual.idOperacion, maquinaActual.idHistoricoOperaciones);
            NavigationPage.SetHasNavigationBar(asignarParadaJustificada, false);
            Application.Current.MainPage.Navigation.PushModalAsync(asignarParadaJustificada, false);

            this.PopUpCarga.IsVisible = false;
            this.PopUpCargaStack.IsVisible = false;
        }

        /// <summary>
        /// Clearing continuarTimers is what stops the page's timers. GlobalObject.estoyEnBonos is
        /// reset so other code no longer sees this page as active.
        /// </summary>
        protected override void OnDisappearing()
        {
            this.PopUpCarga.IsVisible = false;
            this.PopUpCargaStack.IsVisible = false;

            GlobalObject.estoyEnBonos = false;
            continuarTimers = false;
        }

        /// <summary>
        /// Reads the ticked rows of listaEjecutados.data; the selection handlers read
        /// listaEjecutadosItemsSource instead. With no ticked row, seleccionados[0] throws. An
        /// unparseable fechaini or fechafin makes DateTime.Parse throw.
        /// </summary>
        public void EditarCantidades(object sender, EventArgs e)
        {
            this.PopUpCarga.IsVisible = true;
            this.PopUpCargaStack.IsVisible = true;

            var seleccionados = listaEjecutados.data.Where(ejecutado => ejecutado.seleccionado).ToList();
            List<string> idsHistoricos = new List<string>();

            foreach (var item in seleccionados)
            {
                // Each id may pack several history ids joined by semicolons. Example: rows with
                // "12;13" and "20" become "12,13,20".
                idsHistoricos.Add(item.id.ReplaceAll(";", ","));
            }

            string listaIdsHistoricos = String.Join(",", idsHistoricos);

            // Only the first ticked row's start and end times are passed, whatever the other rows
            // hold.
            var editarCantidadesHMI = new EditarHMICantidades(maquinaActual, listaIdsHistoricos, DateTime.Parse(seleccionados[0].fechaini), DateTime.Parse(seleccionados[0].fechafin));
            NavigationPage.SetHasNavigationBar(editarCantidadesHMI, false);
            Application.Current.MainPage.Navigation.PushModalAsync(editarCantidadesHMI, false);

            this.PopUpCarga.IsVisible = false;
            this.PopUpCargaStack.IsVisible = false;
        }

        /// <summary>
        /// Applies the header checkbox state to every row. Unlike Comprobar_Seleccionados, it does
        /// not check nombrePrograma against the operator's permission. The same button rules
        /// follow.
        /// </summary>
        private void Seleccionar_Todos(object sender, CheckedChangedEventArgs e)
        {
            bool valorSeleccionado = ((CheckBox)sender).IsChecked;
            for (int i = 0; i <= listaEjecutadosItemsSource.Count - 1; i++)
            {
                listaEjecutadosItemsSource[i].seleccionado = valorSeleccionado;
            }

            if (valorSeleccionado)
            {
                Validador_AsignarMultiPerdida.IsEnabled = false;
                Validador_AsignarPerdida.IsEnabled = true;

                Validador_AsignarOF.IsEnabled = listaEjecutadosItemsSource.Where(f => f.seleccionado == true && f.idTipoPerdida != 1).ToList().Count() > 0 && listaEjecutadosItemsSource.Where(f => f.seleccionado == true && f.idTipoPerdida == 1).ToList().Count() == 0;

                Validador_AsignarOperario.IsEnabled = true;
                Validador_Repetido.IsEnabled = true;
                Editar_Cantidades.IsEnabled = true;
            }
            else
            {
                Validador_AsignarMultiPerdida.IsEnabled = false;
                Validador_AsignarPerdida.IsEnabled = false;

                Validador_AsignarOF.IsEnabled = listaEjecutadosItemsSource.Where(f => f.seleccionado == true && f.idTipoPerdida != 1).ToList().Count() > 0 && listaEjecutadosItemsSource.Where(f => f.seleccionado == true && f.idTipoPerdida == 1).ToList().Count() == 0;

                Validador_AsignarOperario.IsEnabled = false;
                Validador_Repetido.IsEnabled = false;
                Editar_Cantidades.IsEnabled = false;
            }


            // This is true only when the list holds exactly one row and the header box is ticked.
            if (listaEjecutadosItemsSource.Where(f => f.seleccionado == true).Count() == 1)
            {
                Validador_AsignarMultiPerdida.IsEnabled = true;
            }
        }
    }
}
