// Stand-in for the plant's REST server: an ASP.NET Core minimal API over the in-memory plant (Plant.cs), answering
// the paths that the app calls with the JSON shapes its models read and the status codes it checks. The paths are
// grouped by their first segment, one file per controller (Usuarios.cs, XamarinApp.cs ...), each with a
// Map(WebApplication, Plant) that this class calls.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

namespace FendaFen.Server
{
    public static class PlantServer
    {
        public static WebApplication Create(string[] args, string seed = null)
        {
            var builder = WebApplication.CreateBuilder(args);
            var plant = Plant.Load(seed ?? Path.Combine(AppContext.BaseDirectory, "seed.json"));
            builder.Services.AddSingleton(plant);
            var app = builder.Build();
            foreach (var controller in typeof(PlantServer).Assembly.GetTypes().OrderBy(t => t.Name))
                controller.GetMethod("Map", BindingFlags.Public | BindingFlags.Static, new[] { typeof(WebApplication), typeof(Plant) })
                    ?.Invoke(null, new object[] { app, plant });
            return app;
        }

        public static IResult Json(JsonNode node) => node == null ? Results.NotFound() : Results.Content(node.ToJsonString(), "application/json");

        // A call made with the token that logging in gave: the answer is about that user; else 401.
        public static IResult Signed(Plant plant, HttpRequest request, Func<JsonObject, JsonNode> answer)
        {
            var user = plant.UserOf(request);
            return user == null ? Results.Unauthorized() : Json(plant.Read(p => answer(user)));
        }
    }
}
