// The plant server's replacement: usuarios/* (logging in).
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace FendaFen.Server
{
    public static class Usuarios
    {
        public static void Map(WebApplication app, Plant plant)
        {
            // Logging in: the user of that database with that name and password gets a token.
            app.MapPost("/usuarios/authenticate", (JsonObject body) =>
            {
                var user = plant.Authenticate((string)body["email"], (string)body["password"], (int?)body["idDb"] ?? 0);
                return user == null
                    ? Results.BadRequest(new JsonObject { ["message"] = "Username or password is incorrect" })
                    : Results.Content(user.ToJsonString(), "application/json");
            });
        }
    }
}
