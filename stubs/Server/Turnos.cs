// The plant server's replacement: turnos/* (the plant's theoretical shifts).
using System;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using static FendaFen.Server.PlantServer;

namespace FendaFen.Server
{
    public static class Turnos
    {
        public static void Map(WebApplication app, Plant plant)
        {
            // The shift of the plant's calendar that is on now (one that starts at night ends the next day).
            app.MapPost("/turnos/getultimaoperacionturno", (JsonObject body) => Json(plant.Read(p =>
            {
                var now = DateTime.Now;
                var turno = new JsonObject { ["idMaquina"] = body["idMaquina"]?.DeepClone(), ["horaActual"] = Plant.Date(now), ["tieneTurno"] = false };
                foreach (var shift in p["calendario"]?.AsArray().OfType<JsonObject>() ?? Enumerable.Empty<JsonObject>())
                {
                    var start = now.Date + TimeSpan.Parse((string)shift["inicio"]);
                    var end = now.Date + TimeSpan.Parse((string)shift["fin"]);
                    if (end <= start) end = end.AddDays(1);
                    if (now < start) { start = start.AddDays(-1); end = end.AddDays(-1); }
                    if (now < start || now >= end) continue;
                    turno["fechaInicio"] = Plant.Date(start);
                    turno["fechaIniTurno"] = Plant.Date(start);
                    turno["fechaFin"] = Plant.Date(end);
                    turno["tieneTurno"] = true;
                }
                return new JsonObject { ["data"] = turno };
            })));
        }
    }
}
