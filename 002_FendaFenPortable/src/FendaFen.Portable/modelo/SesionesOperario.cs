using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using FendaFen.Portable.Models;
using FendaFen.Portable.modelo;

namespace FendaFen.Portable.modelo
{
    // Datos comunes de la sesión: tamaño de la pantalla (lo pone la plataforma) y el token del usuario
    public static class Constantes
    {
        public static double width;
        public static double height;
        public static string jwt => GlobalObject.UserData?.JwtToken;
    }

    // Operario con la sesión iniciada; error distinto de 0 si no hay ninguno
    public class Operario
    {
        public int error;
        public string nombre;
    }

    // Máquina en la que el operario tiene la sesión (el fichaje) abierta
    public class Operario_Sesion_Maquina_Def
    {
        public int idMaquina;
        public string nombreMaquina;
    }

    // Fila de la lista de máquinas de la página de cierre de sesión
    public class MaquinaSesionDefBloque
    {
        public Operario_Sesion_Maquina_Def maquina;
        public string jwt;
        public CerrarSesionMaquinas control;

        public MaquinaSesionDefBloque(Operario_Sesion_Maquina_Def maquina)
        {
            this.maquina = maquina;
        }
    }
}

namespace FendaFen.Portable.modelo.cargadores
{
    public static class GetOperarioWindows
    {
        // El operario que ha iniciado sesión en la aplicación
        public static Task<Operario> getOperarioWindows()
        {
            UserData usuario = GlobalObject.UserData;
            return Task.FromResult(usuario == null ? new Operario { error = 1 } : new Operario { nombre = usuario.Nombre + " " + usuario.Apellido1 });
        }
    }
}

namespace FendaFen.Portable.CIS
{
    public static class servicioCIS
    {
        public static ObservableCollection<MaquinaSesionDefBloque> testtttttt = new ObservableCollection<MaquinaSesionDefBloque>();
        public static int InspectoresDoubleClick;
        public static OperariosRest OperariosRest = new OperariosRest();
    }

    // Sesiones del operario: los fichajes de máquina de la aplicación
    public class OperariosRest
    {
        // Máquinas con la sesión abierta
        public Task<List<Operario_Sesion_Maquina_Def>> Getooperariossesiones_maquinasdef(string jwt, string idOperarioSesion)
        {
            return Task.FromResult(GlobalObject.ListaFichajes.data.Where(f => f.activo)
                .Select(f => new Operario_Sesion_Maquina_Def { idMaquina = f.idMaquina, nombreMaquina = f.nombre }).ToList());
        }

        // Cierra todas las sesiones abiertas y lo comunica al servidor
        public async Task<string> GetCerrarTodasSesion(string jwt)
        {
            foreach (var fichaje in GlobalObject.ListaFichajes.data)
            {
                fichaje.activo = false;
            }
            await GlobalObject.Turnos.UpdateFichajes(null);
            return "ok";
        }
    }
}
