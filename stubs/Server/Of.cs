// The plant server's replacement: Of/* (the validator's combo of the work orders with their client).
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using static FendaFen.Server.PlantServer;

namespace FendaFen.Server
{
    public static class Of
    {
        public static void Map(WebApplication app, Plant plant)
        {
            app.MapPost("/Of/GetComboConCliente", () => Json(plant.Read(p => Calidad.Array(p.List("ofs").Select(o => new JsonObject { ["value"] = (int)o["id"], ["text"] = o["numero"]?.DeepClone(), ["cliente"] = o["cliente"]?.DeepClone() })))));
        }
    }
}
