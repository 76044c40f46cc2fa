// The plant server's replacement: Log/* (the app's log).
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace FendaFen.Server
{
    public static class Log
    {
        public static void Map(WebApplication app, Plant plant)
        {
            // Each entry is kept.
            app.MapPost("/Log/registrar", (JsonObject entry) =>
            {
                plant.Write(p => ((JsonArray)(p["logs"] ??= new JsonArray())).Add(entry.DeepClone()));
                return Results.Ok();
            });
        }
    }
}
