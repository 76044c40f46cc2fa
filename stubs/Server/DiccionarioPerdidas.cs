// The plant server's replacement: DiccionarioPerdidas/* (the groups of the loss dictionary and their losses, which
// the incidents are typed by).
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using static FendaFen.Server.PlantServer;

namespace FendaFen.Server
{
    public static class DiccionarioPerdidas
    {
        public static void Map(WebApplication app, Plant plant)
        {
            app.MapGet("/DiccionarioPerdidas/getGruposDiccionarioPerdidas_diccionarioPerdidas", () => Json(plant.Read(p =>
            {
                var grupos = p["diccionarioPerdidas"].AsArray().OfType<JsonObject>().ToList();
                return new JsonObject
                {
                    ["data"] = new JsonArray(grupos.Select(g => (JsonNode)new JsonObject { ["id"] = g["id"]?.DeepClone(), ["nombre"] = g["nombre"]?.DeepClone(), ["activo"] = g["activo"]?.DeepClone() }).ToArray()),
                    ["data2"] = new JsonArray(grupos.SelectMany(g => g["perdidas"].AsArray().OfType<JsonObject>().Select(d => (JsonNode)new JsonObject
                    {
                        ["idGrupo"] = g["id"]?.DeepClone(), ["nombreGrupo"] = g["nombre"]?.DeepClone(), ["activo"] = g["activo"]?.DeepClone(),
                        ["idPerdida"] = d["id"]?.DeepClone(), ["nombrePerdida"] = d["nombre"]?.DeepClone(), ["gravedad"] = d["gravedad"]?.DeepClone(),
                        ["seguimiento"] = d["seguimiento"]?.DeepClone(), ["observaciones"] = d["observaciones"]?.DeepClone(),
                    })).ToArray()),
                };
            })));
        }
    }
}
