// The plant server's replacement: Maquinas/*.
using System;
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
            // Machines
            // The machine page's data: the machine as the machines screen reads it, and the values of its axes.
            app.MapPost("/Maquinas/GetDatosMaquinasXamarin_ById", (JsonObject body) => DatosById(plant, body));
            app.MapPost("/Maquinas/GetDatosEjesMaquina", (JsonObject body) => Ejes(plant, body));
            app.MapPost("/Maquinas/AsignarEstado", (JsonObject body) => CambiarEstado(plant, body, null));
            app.MapPost("/Maquinas/AsignarEstadoAnterior", (JsonObject body) => CambiarEstado(plant, body, p => (int?)p.ProcesoAnterior((int)body["idMaquina"])?["idProcesos_Tipo"] ?? 2));
            app.MapPost("/Maquinas/TerminarEstado", (JsonObject body) => CambiarEstado(plant, body, p => 2));
            app.MapPost("/Maquinas/AchatarrarPieza", (JsonObject body) => Achatarrar(plant, body));
            // Documents, manuals, maintenance, notes, incidents, alarms, programs
            // The machine's manuals (those inside a folder say which in "carpeta"), the manuals of one folder, and one
            // manual with its file.
            app.MapGet("/Maquinas/manuales/{id:int}", (int id) => Json(plant.Read(p => Manuales(p, m => (int)m["idMaquina"] == id))));
            app.MapGet("/Maquinas/manualesCarpeta/{idCarpeta:int}/{idMaquina:int}", (int idCarpeta, int idMaquina) =>
                Json(plant.Read(p => Manuales(p, m => (int)m["idMaquina"] == idMaquina && (string)m["carpeta"] == idCarpeta.ToString()))));
            app.MapPost("/Maquinas/manual/{id:int}", (int id) => Json(plant.Read(p => Manuales(p, m => (int)m["id"] == id, true))));
            // The machine's alarms, the last first.
            app.MapGet("/Maquinas/historicoAlarmas/{id:int}", (int id) =>
                Json(plant.Read(p => new JsonObject { ["data"] = XamarinAlarmas.Alarmas(p, a => (int)a["idMaquina"] == id) })));
        }

        // Machines: the machine (as the machines screen reads it) and the values of its axes.
        public static IResult DatosById(Plant plant, JsonObject body) => Json(plant.Read(p =>
            p.Maquina(int.Parse((string)body["idMaquina"])) == null ? null : new JsonObject { ["data"] = new JsonArray(p.DatosMaquina(int.Parse((string)body["idMaquina"]))) }));

        public static IResult Ejes(Plant plant, JsonObject body) => Json(plant.Read(p => new JsonObject
        {
            ["data"] = new JsonArray(p.List("ejesMaquinas").Where(e => (int)e["idMaquina"] == int.Parse((string)body["idMaquina"])).Select(e => e.DeepClone()).ToArray())
        }));

        // Machines: the machine's state changes (a maintenance begun: 4). The open process ends at fechaIni and one of the kind asked for opens
        // (-1, or ending a state: a stop, which waits to be justified), on the operation that runs on the machine.
        // Refused (409) when the process that the app ends is not the open one any more, or the machine is already
        // in that state.
        public static IResult CambiarEstado(Plant plant, JsonObject body, Func<JsonObject, int> tipoDe)
        {
            IResult answer = Results.Ok(1);
            plant.Write(p =>
            {
                int idMaquina = (int)body["idMaquina"];
                var abierto = p.ProcesoActual(idMaquina);
                int tipo = tipoDe != null ? tipoDe(p) : int.Parse((string)body["tipoProceso"]) is int t && t > 0 ? t : 2;
                int.TryParse((string)body["idHistoricoProcesos"], out int idProceso);
                if (idProceso > 0 && (int?)abierto?["id"] != idProceso || (int?)abierto?["idProcesos_Tipo"] == tipo)
                {
                    answer = Results.Conflict();
                    return;
                }
                var ahora = Plant.Date(Documentos.Fecha(body["fechaIni"]));
                if (abierto != null)
                {
                    abierto["fin"] = ahora;
                    abierto["motivo"] = body["motivoMantenimiento"]?.DeepClone();
                }
                var procesos = p["historicoProcesos"].AsArray();
                procesos.Add(new JsonObject
                {
                    ["id"] = Plant.NextId(procesos), ["idMaquina"] = idMaquina, ["idHistoricoOperaciones"] = (int?)p.OperacionActual(idMaquina)?["id"] ?? 0,
                    ["idProcesos_Tipo"] = tipo, ["inicio"] = ahora, ["fin"] = null, ["justificado"] = tipo != 2,
                });
            });
            return answer;
        }

        // Machines: a piece of the operation that runs is scrapped (its run's count of scrapped pieces grows).
        public static IResult Achatarrar(Plant plant, JsonObject body)
        {
            bool hecho = false;
            plant.Write(p =>
            {
                var historico = p.List("historicoOperaciones").FirstOrDefault(h => (int)h["id"] == (int)body["idHistoricoOperaciones"] && h["fin"] == null);
                if (historico == null) return;
                historico["achatarradas"] = ((int?)historico["achatarradas"] ?? 0) + 1;
                hecho = true;
            });
            return hecho ? Results.Ok(1) : Results.NotFound();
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
