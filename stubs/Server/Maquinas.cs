// The plant server's replacement: Maquinas/*.
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using static FendaFen.Server.PlantServer;

namespace FendaFen.Server
{
    public static class Maquinas
    {
        public static void Map(WebApplication app, Plant plant)
        {
            // A1 start, session and settings
            // A2 machines
            // The machine page's data: the machine as the machines screen reads it, and the values of its axes.
            app.MapPost("/Maquinas/GetDatosMaquinasXamarin_ById", (JsonObject body) => Json(plant.Read(p =>
                p.Maquina(int.Parse((string)body["idMaquina"])) == null ? null : new JsonObject { ["data"] = new JsonArray(p.DatosMaquina(int.Parse((string)body["idMaquina"]))) })));
            app.MapPost("/Maquinas/GetDatosEjesMaquina", (JsonObject body) => Json(plant.Read(p =>
                new JsonObject { ["data"] = new JsonArray(p["ejesMaquinas"].AsArray().Where(e => (int)e["idMaquina"] == int.Parse((string)body["idMaquina"])).Select(e => e.DeepClone()).ToArray()) })));
            // A3 HMI and installations
            // A4 planning and operations
            // A5 losses and stops
            // A6 quality
            // A7 consumables and tools
            // A8 documents, manuals, maintenance, notes, incidents, alarms, programs
            // The machine's manuals (those inside a folder say which in "carpeta"), the manuals of one folder, and one
            // manual with its file.
            app.MapGet("/Maquinas/manuales/{id:int}", (int id) => Json(plant.Read(p => Manuales(p, m => (int)m["idMaquina"] == id))));
            app.MapGet("/Maquinas/manualesCarpeta/{idCarpeta:int}/{idMaquina:int}", (int idCarpeta, int idMaquina) =>
                Json(plant.Read(p => Manuales(p, m => (int)m["idMaquina"] == idMaquina && (string)m["carpeta"] == idCarpeta.ToString()))));
            app.MapPost("/Maquinas/manual/{id:int}", (int id) => Json(plant.Read(p => Manuales(p, m => (int)m["id"] == id, true))));
            // A state of the machine from a moment on (a maintenance begun: 4); the state that was on ends then.
            app.MapPost("/Maquinas/AsignarEstado", (JsonObject body) =>
            {
                plant.Write(p =>
                {
                    int idMaquina = (int)body["idMaquina"];
                    string inicio = Plant.Date(Documentos.Fecha(body["fechaIni"]));
                    if (p.ProcesoActual(idMaquina) is JsonObject actual) actual["fin"] = inicio;
                    var procesos = p["historicoProcesos"].AsArray();
                    procesos.Add(new JsonObject
                    {
                        ["id"] = Plant.NextId(procesos), ["idMaquina"] = idMaquina, ["idHistoricoOperaciones"] = (int?)p.OperacionActual(idMaquina)?["id"] ?? 0,
                        ["idProcesos_Tipo"] = int.Parse((string)body["tipoProceso"]), ["inicio"] = inicio, ["fin"] = null, ["justificado"] = true,
                    });
                });
                return Results.Ok();
            });
            // The machine's alarms, the last first.
            app.MapGet("/Maquinas/historicoAlarmas/{id:int}", (int id) =>
                Json(plant.Read(p => new JsonObject { ["data"] = XamarinAlarmas.Alarmas(p, a => (int)a["idMaquina"] == id) })));
        }

        static JsonObject Manuales(JsonObject p, System.Func<JsonObject, bool> filtro, bool conArchivo = false) => new JsonObject
        {
            ["data"] = new JsonArray(p["manuales"].AsArray().OfType<JsonObject>().Where(filtro).Select(m =>
            {
                var manual = (JsonObject)m.DeepClone();
                manual.Remove("archivo");
                manual["id"] = m["id"].ToString();
                if (conArchivo) manual["archivoBase64"] = Documentos.Archivo((string)m["archivo"]);
                return (JsonNode)manual;
            }).ToArray())
        };
    }
}
