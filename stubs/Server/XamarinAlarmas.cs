// The plant server's replacement: XamarinAlarmas/* (the alarms that are on now).
using System;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using static FendaFen.Server.PlantServer;

namespace FendaFen.Server
{
    public static class XamarinAlarmas
    {
        public static void Map(WebApplication app, Plant plant)
        {
            // The machine's alarms that have not ended.
            app.MapGet("/XamarinAlarmas/getAlarmasByMaquinaId/{id:int}", (int id) =>
                Json(plant.Read(p => Alarmas(p, a => (int)a["idMaquina"] == id && a["fin"] == null))));
        }

        // Alarms as the app's AlarmasClass reads them, the last first.
        public static JsonArray Alarmas(JsonObject p, Func<JsonObject, bool> filtro) => new JsonArray(p["alarmas"].AsArray().OfType<JsonObject>()
            .Where(filtro).OrderByDescending(a => (string)a["fecha"]).Select(a => (JsonNode)new JsonObject
            {
                ["id"] = a["id"].ToString(), ["fec"] = a["fecha"]?.DeepClone(), ["texto"] = a["texto"]?.DeepClone(),
                ["idAlarma_tipo"] = a["idAlarma_tipo"]?.DeepClone(), ["nombre"] = a["nombre"]?.DeepClone(),
            }).ToArray());
    }
}
