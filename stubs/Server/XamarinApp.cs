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
            // A7 consumables and tools
            // A8 documents, manuals, maintenance, notes, incidents, alarms, programs
            app.MapPost("/XamarinApp/Get_MantenimientosRecientes_Xamarin", (JsonObject body) => Documentos.Recientes(plant, body));
            app.MapPost("/XamarinApp/RealizarMantenimiento", (JsonObject body, HttpRequest request) => Mantenimiento(plant, body, request, (bool)body["asignarAMaquina"]));
            app.MapPost("/XamarinApp/FinalizarMantenimiento", (JsonObject body, HttpRequest request) => Mantenimiento(plant, body, request, false));
            // The document of a maintenance, as base64 text.
            app.MapGet("/XamarinApp/Get_DocumentoMantenimiento/{pdf}", (string pdf) => plant.Read(p => p["mantenimientos"].AsArray().OfType<JsonObject>()
                .FirstOrDefault(m => (string)m["PDF"] == pdf)?["archivo"]) is JsonNode archivo && Documentos.Archivo((string)archivo) is string base64
                ? Results.Text(base64) : Results.NotFound());
        }

        // Doing a maintenance of a machine: done now, or (empieza) begun now on the machine, where it stays until
        // FinalizarMantenimiento ends it; its last time is when it is done.
        static IResult Mantenimiento(Plant plant, JsonObject body, HttpRequest request, bool empieza)
        {
            var user = plant.UserOf(request);
            JsonObject hecho = null;
            plant.Write(p =>
            {
                int idMaquina = (int)body["idMaquina"], id = (int)body["idMantenimiento"];
                var mantenimiento = p["mantenimientos"].AsArray().OfType<JsonObject>().FirstOrDefault(m => (int)m["id"] == id && (int)m["idMaquina"] == idMaquina);
                if (mantenimiento == null) return;
                var historico = p["historicoMantenimientos"].AsArray();
                string ahora = Plant.Date(System.DateTime.Now);
                hecho = historico.OfType<JsonObject>().LastOrDefault(h => (int)h["idMantenimiento"] == id && h["fin"] == null);
                if (hecho == null) historico.Add(hecho = new JsonObject
                {
                    ["id"] = Plant.NextId(historico), ["idMantenimiento"] = id, ["idMaquina"] = idMaquina, ["numOperario"] = user?["numOperario"]?.DeepClone(),
                    ["inicio"] = ahora, ["fin"] = null, ["esNuevo"] = body["esNuevo"]?.DeepClone(),
                });
                if (empieza) return;
                hecho["fin"] = ahora;
                mantenimiento["fechaUltimo"] = ahora;
            });
            return hecho == null ? Results.NotFound() : Json(plant.Read(p => hecho));
        }
    }
}
