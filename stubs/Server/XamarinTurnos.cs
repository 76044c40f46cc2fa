// The plant server's replacement: XamarinTurnos/* (the hours of the operators' sign-ins).
using System;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using static FendaFen.Server.PlantServer;

namespace FendaFen.Server
{
    public static class XamarinTurnos
    {
        public static void Map(WebApplication app, Plant plant)
        {
            // Whole hours since the operator's last sign-in on the machine ended (0 while it is open; 1000: never).
            app.MapGet("/XamarinTurnos/getHorasUltimoFichaje/{idMaquina:int}/{numOperario:int}", (int idMaquina, int numOperario) => Json(plant.Read(p =>
            {
                var mine = p["fichajes"].AsArray().OfType<JsonObject>().Where(f => (int)f["idMaquina"] == idMaquina && (int)f["numOperario"] == numOperario).ToList();
                if (mine.Count == 0) return 1000;
                if (mine.Any(f => f["fin"] == null)) return 0;
                return (int)(DateTime.Now - mine.Max(f => DateTime.Parse((string)f["fin"]))).TotalHours;
            })));
            // Seconds that the operator's sign-ins open on these machines (ids separated by commas) have lasted.
            app.MapGet("/XamarinTurnos/getHorasFichadas/{idsMaquinas}/{numOperario:int}", (string idsMaquinas, int numOperario) => Json(plant.Read(p =>
                new JsonArray(p["fichajes"].AsArray().OfType<JsonObject>()
                    .Where(f => f["fin"] == null && (int)f["numOperario"] == numOperario && HistoricoMaquinasDatos.Ids(idsMaquinas).Contains((int)f["idMaquina"]))
                    .Select(f => (JsonNode)new JsonObject { ["idMaquina"] = (int)f["idMaquina"], ["tiempo"] = (int)(DateTime.Now - DateTime.Parse((string)f["inicio"])).TotalSeconds })
                    .ToArray()))));
        }
    }
}
