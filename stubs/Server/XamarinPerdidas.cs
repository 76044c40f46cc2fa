// The plant server's replacement: XamarinPerdidas/*.
using System;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using static FendaFen.Server.PlantServer;

namespace FendaFen.Server
{
    public static class XamarinPerdidas
    {
        public static void Map(WebApplication app, Plant plant)
        {
            // A1 start, session and settings
            // A2 machines
            // A3 HMI and installations
            // A4 planning and operations
            // A5 losses and stops
            // The machine's loss types: groups, their parents and the types.
            string[] niveles = { "Get_GruposTiposObservacionesPorMaquina", "Get_GruposPadresTiposObservacionesPorMaquina", "Get_TiposObservacionesPorMaquina_v2" };
            for (int nivel = 0; nivel < niveles.Length; nivel++)
            {
                int n = nivel;
                app.MapPost("/XamarinPerdidas/" + niveles[n], (JsonObject body) => Json(plant.Read(p => Bonos.TiposDeMaquina(p, n, (int)body["idMaquina"]))));
            }
            // The machine's stops still to justify.
            app.MapPost("/XamarinPerdidas/Get_paradasNoJustificadas", (JsonObject body) =>
                Json(plant.Read(p => new JsonObject { ["data"] = Bonos.Filas(p, new[] { int.Parse((string)body["idMaquina"]) }, DateTime.MaxValue) })));
            // A scrapped piece's loss: counted on the machine's operation, and written on the piece's run.
            app.MapPost("/XamarinPerdidas/Insert_perdida_historico_contador", (JsonObject body) =>
            {
                plant.Write(p =>
                {
                    var lista = (JsonArray)(p["perdidasPiezas"] ??= new JsonArray());
                    var perdida = (JsonObject)body.DeepClone();
                    perdida["id"] = Plant.NextId(lista);
                    perdida["idHistoricoOperaciones"] = (int?)p.OperacionActual((int)body["idMaquina"])?["id"] ?? 0;
                    perdida["fecha"] = Plant.Date(DateTime.Now);
                    lista.Add(perdida);
                });
                return Results.Ok();
            });
            app.MapPost("/XamarinPerdidas/Update_Perdida_Historico_Piezas", (JsonObject body) =>
            {
                bool hecho = false;
                plant.Write(p =>
                {
                    var pieza = p.List("historicoOperaciones").FirstOrDefault(h => (int)h["id"] == (int)body["idHistorico_piezas"]);
                    if (pieza == null) return;
                    pieza["idPerdida"] = int.Parse((string)body["id"]);
                    pieza["observacion"] = (string)body["descripcion"] ?? "";
                    hecho = true;
                });
                return hecho ? Results.Ok() : Results.NotFound();
            });
            // A6 quality
            // A7 consumables and tools
            // A8 documents, manuals, maintenance, notes, incidents, alarms, programs
        }
    }
}
