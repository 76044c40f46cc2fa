// Stand-in for the plant's REST server: an ASP.NET Core minimal API over the in-memory plant (Plant.cs), answering
// the paths that the app calls with the JSON shapes its models read and the status codes it checks.
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace FendaFen.Server
{
    public static class PlantServer
    {
        public static WebApplication Create(string[] args, string seed = null)
        {
            var builder = WebApplication.CreateBuilder(args);
            var app = builder.Build();
            var plant = Plant.Load(seed ?? Path.Combine(AppContext.BaseDirectory, "seed.json"));

            // Logging in: the user of that database with that name and password gets a token.
            app.MapPost("/usuarios/authenticate", (JsonObject body) =>
            {
                var user = plant.Authenticate((string)body["email"], (string)body["password"], (int?)body["idDb"] ?? 0);
                return user == null
                    ? Results.BadRequest(new JsonObject { ["message"] = "Username or password is incorrect" })
                    : Results.Content(user.ToJsonString(), "application/json");
            });

            app.MapGet("/XamarinMenuHMI/Get_Actualizaciones/{platform}", (string platform) => Json(plant.Read(p => p["versiones"]?[platform])));
            app.MapGet("/XamarinApp/getConfiguraciones", () => Json(plant.Read(p => new JsonObject { ["data"] = new JsonArray(p["configuracion"].DeepClone()) })));
            app.MapGet("/XamarinApp/getPermisos", (HttpRequest request) =>
                Signed(plant, request, user => new JsonArray(new JsonObject { ["permisoCalidad"] = user["permisoCalidad"]?.DeepClone() })));
            app.MapGet("/XamarinApp/getDatosUsuarios", (HttpRequest request) =>
                Signed(plant, request, user => new JsonArray(new JsonObject { ["numOperario"] = user["numOperario"]?.DeepClone() })));

            // The machines that the operator may sign in on, with whose shift is open on each.
            app.MapPost("/FichajesApp/getfichaje", (HttpRequest request) =>
                Signed(plant, request, user => new JsonObject { ["data"] = plant.Fichajes(user) }));

            // The app's log: each entry is kept.
            app.MapPost("/Log/registrar", (JsonObject entry) =>
            {
                plant.Write(p => ((JsonArray)(p["logs"] ??= new JsonArray())).Add(entry.DeepClone()));
                return Results.Ok();
            });
            return app;
        }

        static IResult Json(JsonNode node) => node == null ? Results.NotFound() : Results.Content(node.ToJsonString(), "application/json");

        // A call made with the token that logging in gave: the answer is about that user; else 401.
        static IResult Signed(Plant plant, HttpRequest request, Func<JsonObject, JsonNode> answer)
        {
            string header = request.Headers.Authorization.ToString();
            var user = header.StartsWith("Bearer ") ? plant.UserOf(header.Substring(7)) : null;
            return user == null ? Results.Unauthorized() : Json(plant.Read(p => answer(user)));
        }
    }
}
