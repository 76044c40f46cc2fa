// The plant server's replacement: XamarinApp/* (configuration, permissions, shifts and the screens' reads and writes).
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using static FendaFen.Server.PlantServer;

namespace FendaFen.Server
{
    public static class XamarinApp
    {
        public static void Map(WebApplication app, Plant plant)
        {
            // A1 start, session and settings
            app.MapGet("/XamarinApp/getConfiguraciones", () => Json(plant.Read(p => new JsonObject { ["data"] = new JsonArray(p["configuracion"].DeepClone()) })));
            app.MapGet("/XamarinApp/getPermisos", (HttpRequest request) =>
                Signed(plant, request, user => new JsonArray(new JsonObject { ["permisoCalidad"] = user["permisoCalidad"]?.DeepClone() })));
            app.MapGet("/XamarinApp/getDatosUsuarios", (HttpRequest request) =>
                Signed(plant, request, user => new JsonArray(new JsonObject { ["numOperario"] = user["numOperario"]?.DeepClone() })));
            // Registering the hours of the operator's shift on a machine: refused (code -2) while another operator's
            // sign-in is open on it.
            app.MapPost("/XamarinApp/RegistrarTurno", (JsonObject turno) =>
            {
                JsonObject answer = null;
                plant.Write(p =>
                {
                    int idMaquina = int.Parse((string)turno["idMaquina"]), numOperario = int.Parse((string)turno["idOperario"]);
                    var otro = p["fichajes"].AsArray().OfType<JsonObject>().FirstOrDefault(f => f["fin"] == null && (int)f["idMaquina"] == idMaquina && (int)f["numOperario"] != numOperario);
                    if (otro != null)
                    {
                        answer = new JsonObject { ["error"] = true, ["code"] = -2, ["operario"] = p.NombreOperario((int)otro["numOperario"]) };
                        return;
                    }
                    var horarios = (JsonArray)(p["horarios"] ??= new JsonArray());
                    horarios.Add(new JsonObject
                    {
                        ["id"] = Plant.NextId(horarios), ["idMaquina"] = idMaquina, ["numOperario"] = numOperario,
                        ["fechaInicio"] = turno["fechaInicio"]?.DeepClone(), ["fechaFin"] = turno["fechaFin"]?.DeepClone(), ["fechaIniTurno"] = turno["fechaIniTurno"]?.DeepClone(),
                    });
                    answer = new JsonObject { ["error"] = false, ["code"] = 0 };
                });
                return Json(answer);
            });
            // A2 machines
            // A3 HMI and installations
            // A4 planning and operations
            // A5 losses and stops
            // A6 quality
            app.MapPost("/XamarinApp/getHistoricoCalidadPadre", (JsonObject r) => Json(plant.Read(p => Calidad.HistoricoPadre(p, r))));
            app.MapPost("/XamarinApp/getHistoricoCalidadPiezas", (JsonObject r) => Json(plant.Read(p => Calidad.HistoricoPiezas(p, r))));
            app.MapPost("/XamarinApp/getHistoricoCalidadCotas", (JsonObject r) => Json(plant.Read(p => Calidad.HistoricoCotas(p, r))));
            app.MapGet("/XamarinApp/getdatosSerieUtillaje/{ids?}", (string ids) => Json(plant.Read(p => Calidad.Utillajes(p, ids))));
            app.MapPost("/XamarinApp/Set_ValoresCalidadHistorico", (JsonObject r) => Calidad.Escribir(plant, p => Calidad.RevisarCotas(p, r, false)));
            app.MapPost("/XamarinApp/Validar_ValoresCalidadHistorico", (JsonObject r) => Calidad.Escribir(plant, p => Calidad.RevisarCotas(p, r, true)));
            app.MapPost("/XamarinApp/Validar_ValoresCalidadHistoricoPiezas", (JsonObject r) => Calidad.Escribir(plant, p => Calidad.ValidarPiezasResponsable(p, r)));
            app.MapPost("/XamarinApp/Validar_ValoresCalidadHistoricoPadre", (JsonObject r) => Calidad.Escribir(plant, p => Calidad.ValidarPiezasResponsable(p, r)));
            app.MapPost("/XamarinApp/SetValoresAuditoriaHistorico", (JsonObject r) => Calidad.Escribir(plant, p => Calidad.Auditoria(p, r)));
            app.MapPost("/XamarinApp/uploadImages", (HttpRequest request) => Calidad.Subir(plant, request));
            app.MapGet("/XamarinApp/Get_ImagenesHistoricoValoresCalidad/{imagen}", (string imagen) => Calidad.Imagen(plant, imagen));
            // A7 consumables and tools
            // A8 documents, manuals, maintenance, notes, incidents, alarms, programs
        }
    }
}
