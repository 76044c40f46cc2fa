// The plant server's replacement: XamarinApp/* (configuration, permissions, shifts and the screens' reads and writes).
using System;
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
            // The heats and lots of the pieces (serial numbers) of the operation's part: all, those it finished, and those it has
            // not (on a machine: only those the operation before has finished).
            app.MapGet("/XamarinApp/get_lote_colada/{idOperacion:int}", (int idOperacion) => Json(plant.Read(p => p.LotesColadas(idOperacion, n => true))));
            app.MapGet("/XamarinApp/get_lote_colada_todos/{idOperacion:int}", (int idOperacion) => Json(plant.Read(p => p.LotesColadas(idOperacion, n => true))));
            app.MapGet("/XamarinApp/get_lote_colada_Finalizado/{idOperacion:int}", (int idOperacion) => Json(plant.Read(p => p.LotesColadas(idOperacion, n => p.Estado(n, idOperacion) == 3))));
            app.MapGet("/XamarinApp/get_lote_colada_sinFinalizar/{idOperacion:int}/{idMaquina:int}", (int idOperacion, int idMaquina) => Json(plant.Read(p =>
                p.LotesColadas(idOperacion, n => p.Estado(n, idOperacion) is int e && e != 3 && (idMaquina == -1 || e != 2)))));
            app.MapGet("/XamarinApp/get_sticker_configuration", () => Json(plant.Read(p => p["configuracionPegatina"])));
            // An operation made on the machine between two dates, entered afterwards: a run with its pieces, finished or stopped,
            // that takes the machine's processes of those dates that had no operation.
            app.MapPost("/XamarinApp/asignar_operacion_indiferida", (JsonObject body) =>
            {
                int id = -1;
                plant.Write(p =>
                {
                    int idMaquina = OperacionesData.Int(body["idMaquina"]), idOperacion = OperacionesData.Int(body["idOperacion"]);
                    if (p.Maquina(idMaquina) == null || p.Por("operaciones", idOperacion) == null) return;
                    string inicio = Plant.Date(DateTime.Parse((string)body["fechaInicio"])), fin = Plant.Date(DateTime.Parse((string)body["fechaFin"]));
                    var runs = p["historicoOperaciones"].AsArray();
                    var run = new JsonObject { ["id"] = id = Plant.NextId(runs), ["idMaquina"] = idMaquina, ["idOperacion"] = idOperacion,
                        ["numOperario"] = OperacionesData.Int(body["numoperario"]), ["inicio"] = inicio, ["fin"] = fin, ["hechas"] = 0, ["achatarradas"] = 0,
                        ["nSerie"] = (string)body["nserie"] ?? "", ["colada"] = (string)body["colada"] ?? "", ["lote"] = (string)body["lote"] ?? "" };
                    runs.Add(run);
                    p.Imputar(run, OperacionesData.Int(body["piezasTerminadas"]), OperacionesData.Int(body["piezasAchatarradas"]), OperacionesData.Int(body["piezasApartadas"]),
                        OperacionesData.Bool(body["finalizado"]), !OperacionesData.Bool(body["finalizado"]));
                    foreach (var proceso in p.Lista("historicoProcesos").Where(h => (int)h["idMaquina"] == idMaquina && (int)h["idHistoricoOperaciones"] == 0
                        && string.Compare((string)h["inicio"], fin) < 0 && string.Compare((string)h["fin"] ?? Plant.Date(DateTime.Now), inicio) > 0))
                        proceso["idHistoricoOperaciones"] = id;
                });
                return Json(JsonValue.Create(id));
            });
            // The offline station's run ends with its pieces.
            app.MapPost("/XamarinApp/finalizarAsignacionOffline", (JsonObject body) => Perdidas.Imputar(plant, body, true));
            // A5 losses and stops
            // A6 quality
            // A7 consumables and tools
            // A8 documents, manuals, maintenance, notes, incidents, alarms, programs
        }
    }
}
