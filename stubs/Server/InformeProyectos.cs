// The plant server's replacement: InformeProyectos/* (the work orders with their parts, routes and operations).
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using static FendaFen.Server.PlantServer;

namespace FendaFen.Server
{
    public static class InformeProyectos
    {
        public static void Map(WebApplication app, Plant plant)
        {
            // One row per operation of a work order (each work order has one route, named after it).
            app.MapPost("/InformeProyectos/Get_OfsPiezasOperacionesPartesRutas_Xam", () => Json(plant.Read(p => new JsonObject
            {
                ["data"] = new JsonArray(p["operaciones"].AsArray().OfType<JsonObject>().Select(o =>
                {
                    var of = Of(p, (int)o["id"]);
                    return (JsonNode)new JsonObject
                    {
                        ["idOf"] = of["id"]?.DeepClone(), ["nombreOf"] = of["numero"]?.DeepClone(), ["idRuta"] = of["id"]?.DeepClone(), ["nombreRuta"] = of["numero"]?.DeepClone(),
                        ["idPieza"] = of["idPieza"]?.DeepClone(), ["nombrePieza"] = of["pieza"]?.DeepClone(), ["idParte"] = of["idParte"]?.DeepClone(),
                        ["nombreParte"] = of["parte"]?.DeepClone(), ["idOperacion"] = o["id"]?.DeepClone(), ["nombreOperacion"] = o["nombre"]?.DeepClone(),
                    };
                }).ToArray())
            })));
        }

        public static JsonObject Operacion(JsonObject p, int idOperacion) => p["operaciones"].AsArray().OfType<JsonObject>().FirstOrDefault(o => (int)o["id"] == idOperacion);

        // The work order of an operation.
        public static JsonObject Of(JsonObject p, int idOperacion) => Operacion(p, idOperacion) is JsonObject o
            ? p["ofs"].AsArray().OfType<JsonObject>().FirstOrDefault(f => (int)f["id"] == (int)o["idOF"]) : null;
    }
}
