// The plant server's replacement: Menu/* (the user's settings).
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace FendaFen.Server
{
    public static class Menu
    {
        public static void Map(WebApplication app, Plant plant)
        {
            // The user's language: what the next log-in gives the app.
            app.MapPost("/Menu/updateUserLang", (JsonObject body) =>
            {
                plant.Write(p => p["usuarios"].AsArray().OfType<JsonObject>()
                    .Where(u => (int)u["Id"] == (int)body["IdUsuario"] && (int)u["IdDb"] == (int)body["IdDb"])
                    .ToList().ForEach(u => u["Idioma"] = (string)body["Idioma"]));
                return Results.Ok();
            });
        }
    }
}
