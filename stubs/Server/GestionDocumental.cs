// The plant server's replacement: GestionDocumental/* (the documents of the operations, files of the plant's shared
// folder named by their path inside it).
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using static FendaFen.Server.PlantServer;

namespace FendaFen.Server
{
    public static class GestionDocumental
    {
        public static void Map(WebApplication app, Plant plant)
        {
            // The documents of one operation.
            app.MapPost("/GestionDocumental/GetGestionDocumentalXam", (JsonObject body) =>
                Json(plant.Read(p => Lista(p, d => d["idOperacion"].ToString() == (string)body["idOperacion"]))));
            // Every document, with the work order, customer, part and operation it belongs to (the app filters them).
            app.MapPost("/GestionDocumental/GetGestionDocumentalXam_Todos", () => Json(plant.Read(p => Lista(p, d => true))));
        }

        static JsonObject Lista(JsonObject p, System.Func<JsonObject, bool> filtro) => new JsonObject
        {
            ["data"] = new JsonArray(p["documentos"].AsArray().OfType<JsonObject>().Where(filtro).Select(d =>
            {
                var item = (JsonObject)d.DeepClone();
                var of = InformeProyectos.Of(p, (int)d["idOperacion"]);
                item["ficheroURL"] = d["fichero"]?.DeepClone();
                item["refOF"] = of["numero"]?.DeepClone();
                item["cliente"] = of["cliente"]?.DeepClone();
                item["pieza"] = of["pieza"]?.DeepClone();
                item["operacion"] = InformeProyectos.Operacion(p, (int)d["idOperacion"])["nombre"]?.DeepClone();
                return (JsonNode)item;
            }).ToArray())
        };
    }
}
