using System;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using FendaFen.Portable.Auxiliares;
using FendaFen.Portable.Idiomas;
using FendaFen.Portable.Models;
using Newtonsoft.Json;
using Telerik.XamarinForms.Input;
using Xamarin.Forms;

namespace FendaFen.Portable.localService
{
    // Textos de la edición de cantidades del equipo, tomados del fichero de idiomas.
    public static class AppResources
    {
        public static string Edithmicantidades => LangFile.editarCantidades;
        public static string CommonDate => LangFile.Fecha;
        public static string CommonMachine => LangFile.Maquina;
        public static string CommonOperario => LangFile.Operario;
        public static string CommonDone => LangFile.Terminadas;
        public static string CommonScrap => LangFile.Achatarradas;
        public static string CommonReserved => LangFile.Apartadas;
        public static string CommonAnnadir => LangFile.Añadir;
        public static string CommonEliminar => LangFile.Eliminar;
        public static string CommonGuardar => LangFile.Guardar;
        public static string CommonCancelar => LangFile.Cancelar;
        public static string CommonCantidadNo => "-";
        public static string Seleccionar => LangFile.Seleccionar;
        public static string CommonErrorConxTitle => LangFile.Error;
        public static string CommonErrorConx => LangFile.SinConexion;
        public static string CommonOk => LangFile.Aceptar;
        public static string CommonAviso => LangFile.Aviso;
        public static string CommonEliminarAviso => LangFile.Eliminar + "?";
        public static string CommonSi => LangFile.Si;
        public static string CommonNo => LangFile.No;
    }

    public static class TelerikCambios
    {
        // El botón de cabecera pasa a abrir el menú.
        public static void cambioBotonMenu(ref RadButton boton)
        {
            if (boton != null)
            {
                boton.Text = "\u2261";
                boton.Rotation = 0;
            }
        }
    }

    public class Equipo
    {
        public long id { get; set; }
        public string ev_empresa { get; set; }
    }

    public class modelo_equipo_cantidad
    {
        public DateTime fecha { get; set; }
        public int id_maquina { get; set; }
        public int id_operario { get; set; }
        public int terminadas { get; set; }
        public int achatarradas { get; set; }
        public int apartadas { get; set; }
        public bool seleccionado { get; set; }
    }

    public static class HMICantidadesViewModel
    {
        public static Equipo equipo;
        public static ObservableCollection<modelo_equipo_cantidad> listModelocantidad = new ObservableCollection<modelo_equipo_cantidad>();
        public static bool es_edicion;
        public static int cant_selecciona;
    }

    // Lista de cantidades del equipo.
    public class GridView : StackLayout
    {
        public System.Collections.IEnumerable ItemsSource { get; set; }
    }

    public static class NavigationService
    {
        public static void NavegarEditarHMICantidades(Equipo equipo)
        {
            HMICantidadesViewModel.equipo = equipo;
            HMICantidadesViewModel.es_edicion = true;
            EditarHMICantidades.equipo = equipo;
            Application.Current.MainPage.Navigation.PushModalAsync(new EditarHMICantidades());
        }

        public static void NavegarListaHMICantidades(Equipo equipo)
        {
            HMICantidadesViewModel.equipo = equipo;
            HMICantidadesViewModel.es_edicion = false;
            Application.Current.MainPage.Navigation.PopModalAsync();
        }
    }

    public static class ConexionAPI
    {
        // Avisa al servidor de que las cantidades del equipo se están editando.
        public static async void enviarBloqueo()
        {
            try
            {
                await GlobalObject.BypassPostAsync(GlobalObject.UserData.mainPath + "Bonos/enviarBloqueo", Contenido(HMICantidadesViewModel.equipo));
            }
            catch (Exception)
            {
            }
        }

        public static async Task deleteCantidadesHMI(int idEquipo, string empresa)
        {
            await GlobalObject.BypassPostAsync(GlobalObject.UserData.mainPath + "Bonos/deleteCantidadesHMI", Contenido(new Equipo { id = idEquipo, ev_empresa = empresa }));
        }

        public static async Task<ObservableCollection<modelo_equipo_cantidad>> getUltimaHMICantidades(int idEquipo, string empresa)
        {
            var response = await GlobalObject.BypassPostAsync(GlobalObject.UserData.mainPath + "Bonos/getUltimaHMICantidades", Contenido(new Equipo { id = idEquipo, ev_empresa = empresa }));
            if (!response.IsSuccessStatusCode)
            {
                return new ObservableCollection<modelo_equipo_cantidad>();
            }
            var json = Webservices.getTempJson(await response.Content.ReadAsStringAsync());
            return JsonConvert.DeserializeObject<ObservableCollection<modelo_equipo_cantidad>>(json);
        }

        static StringContent Contenido(object datos)
        {
            var content = new StringContent(JsonConvert.SerializeObject(datos));
            content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            return content;
        }
    }
}
