// The plant server's replacement: usuarios/* (logging in).
using System.Linq;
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

            // The plant's users of the type asked (0 administrator, 1 supervisor, 2 operator), as UsuariosResponse reads them.
            app.MapPost("/Usuarios/getAllUsers", (JsonObject body) => PlantServer.Json(plant.Read(p => new JsonObject
            {
                ["data"] = new JsonArray(p["usuarios"].AsArray().OfType<JsonObject>().Where(u => (string)u["Usuarios_TiposId"] == (string)body["type"]).Select(u =>
                {
                    var usuario = (JsonObject)u.DeepClone();
                    usuario.Remove("password");
                    usuario["NombreUsuario"] = u["NombreDeUsuario"]?.DeepClone();
                    usuario["Activo"] = true;
                    return (JsonNode)usuario;
                }).ToArray()),
            })));
        }
    }
}
