/*
 * Handles leaving this page and confirming the finished piece count. volviendo notifies
 * subscribers through MessagingCenter or, with cerrarTurnoDirectamente, deactivates the active
 * ListaFichajes entry and then calls UpdateFichajes and CerrarSesionTotal.
 */
using FendaFen.Portable.Idiomas;
using FendaFen.Portable.Models;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace FendaFen.Portable
{
    /// <summary>
    /// Página para finalizar o parar la operación en la máquina seleccionada
    /// </summary>
    public partial class FinalizarPararOperacion : ContentPage
    {
        private async Task volviendo()
        {
            if (Device.RuntimePlatform == "iOS")
            {
                MessagingCenter.Send(this, "volviendoAtras");
            }
            // cerrarTurno takes priority, so when it is set the direct close below is skipped.
            if (cerrarTurno)
            {
                MessagingCenter.Send(this, "operacionCerrada", maquinaActual.id);
            }
            else if (cerrarTurnoDirectamente)
            {
                //Cerramos el turno con la picada actual
                int idMaquina = GlobalObject.ListaFichajes.data.Where(f => f.activo == true).First().idMaquina;
                // Expects an active entry to exist; activo and activoTemp are both cleared on the
                // entry found here.
                int i = GlobalObject.ListaFichajes.data.FindIndex(x => x.idMaquina == idMaquina);
                GlobalObject.ListaFichajes.data[i].activo = false;
                GlobalObject.ListaFichajes.data[i].activoTemp = false;
                GlobalObject.Turnos.UpdateFichajes(null);
                GlobalObject.Maquinas.CerrarSesionTotal();
            }
        }
        private async Task<bool> avisoManualYAutomaticoDiferentes()
        {
            bool dato = true;
            // Warns only when all three hold, e.g. piezasSugeridas 10 against 12 entered, an
            // automatic counter and the avisoContadorDiferente setting on.
            if (piezasSugeridas != ntry_PiezasTerminadas.Value && maquinaActual.tieneContadorAutomatico && Convert.ToBoolean(Application.Current.Properties["avisoContadorDiferente"]))
            {
                // Cancelar makes this false; otherwise the result stays true.
                dato = await Application.Current.MainPage.DisplayAlert("", $"Las piezas manualmente imputadas son {ntry_PiezasTerminadas.Value}. Y las contabilizadas por el contador" +
                        $" automático son {piezasSugeridas}. ¿Seguro que desea continuar?", LangFile.Aceptar, LangFile.Cancelar);
                return dato;
            }
            return dato;
        }
    }
}
