// The plant server's replacement: Piezas/* (the validator's combo of the pieces of the work orders).
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using static FendaFen.Server.PlantServer;

namespace FendaFen.Server
{
    public static class Piezas
    {
        public static void Map(WebApplication app, Plant plant)
        {
            app.MapPost("/Piezas/GetComboXamarin", () => Json(plant.Read(p => Calidad.Array(p.List("ofs").Select(o => new JsonObject { ["idOF"] = (int)o["id"], ["value"] = (int)o["idPieza"], ["text"] = o["pieza"]?.DeepClone() })))));
        }
    }
}
