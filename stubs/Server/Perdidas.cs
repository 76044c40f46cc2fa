// The plant server's replacement: Perdidas/*.
using System;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using static FendaFen.Server.PlantServer;

namespace FendaFen.Server
{
    public static class Perdidas
    {
        public static void Map(WebApplication app, Plant plant)
        {
            // A1 start, session and settings
            // A2 machines
            // A3 HMI and installations
            // A4 planning and operations
            // A5 losses and stops
            // The loss types under a group (0: every parent) and under a parent (-1: every type); the request names
            // the one it hangs from "idMaquina".
            app.MapPost("/Perdidas/Get_GruposTiposObservacionesPorMaquina", (JsonObject body) => Json(plant.Read(p => Bonos.TiposDeMaquina(p, 0, (int)body["idMaquina"]))));
            app.MapPost("/Perdidas/Get_GruposPadresTiposObservacionesPorMaquina", (JsonObject body) =>
                Json(plant.Read(p => Bonos.Tipos(p, 1, t => (int)body["idMaquina"] == 0 || (int)t["idSuperior"] == (int)body["idMaquina"]))));
            app.MapPost("/Perdidas/Get_TiposObservacionesPorMaquina_v2", (JsonObject body) =>
                Json(plant.Read(p => Bonos.Tipos(p, 2, t => (int)body["idMaquina"] == -1 || (int)t["idSuperior"] == (int)body["idMaquina"]))));
            app.MapPost("/Perdidas/guardarObservaciones", (JsonObject body) =>
            {
                plant.Write(p => Bonos.Justificar(p, (string)body["Procesos"], int.Parse((string)body["idTipo"]), (string)body["observacion"]));
                return Results.Ok();
            });
            app.MapPost("/Perdidas/set_Repetido_historico_procesos", (JsonObject body) =>
            {
                var ids = ((string)body["idHistorico_Procesos"]).Split(';').Select(int.Parse).ToList();
                plant.Write(p => p.List("historicoProcesos").Where(h => ids.Contains((int)h["id"])).ToList().ForEach(h => h["repetido"] = true));
                return Results.Ok();
            });
            // A stop split in the stretches of its timeline, each justified with its loss ("-1": none); the last one
            // reaches the end of the stop when asked (justificarHastaFinProceso).
            app.MapPost("/Perdidas/justificarMultiPerdida", (JsonObject body) =>
            {
                var ids = ((string)body["idsHistoricoProceso"]).Split(',').Select(int.Parse).ToList();
                var tramos = body["timelinePerdidas"].AsArray().OfType<JsonObject>().OrderBy(t => DateTime.Parse((string)t["fechaInicio"])).ToList();
                bool hecho = false;
                plant.Write(p =>
                {
                    var lista = p["historicoProcesos"].AsArray();
                    var procesos = p.List("historicoProcesos").Where(h => ids.Contains((int)h["id"])).OrderBy(h => DateTime.Parse((string)h["inicio"])).ToList();
                    if (procesos.Count == 0 || tramos.Count == 0) return;
                    string finOriginal = (string)procesos.Last()["fin"];
                    foreach (var sobra in procesos.Skip(tramos.Count)) lista.Remove(sobra);
                    for (int i = 0; i < tramos.Count; i++)
                    {
                        var h = i < procesos.Count ? procesos[i] : (JsonObject)procesos[0].DeepClone();
                        if (i >= procesos.Count) { h["id"] = Plant.NextId(lista); lista.Add(h); }
                        bool ultimo = i == tramos.Count - 1;
                        h["inicio"] = Plant.Date(DateTime.Parse((string)tramos[i]["fechaInicio"]));
                        h["fin"] = ultimo && (bool?)body["justificarHastaFinProceso"] == true ? finOriginal : Plant.Date(DateTime.Parse((string)tramos[i]["fechaFin"]));
                        var observacion = tramos[i]["observacion"];
                        h["justificado"] = (string)observacion["id"] != "-1";
                        h["idObservacion"] = int.Parse((string)observacion["id"]);
                        h["observacion"] = (string)observacion["descripcion"] ?? "";
                    }
                    hecho = true;
                });
                return Json(JsonValue.Create(hecho));
            });
            // A6 quality
            // A7 consumables and tools
            // A8 documents, manuals, maintenance, notes, incidents, alarms, programs
        }
    }
}
