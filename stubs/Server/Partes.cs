// The plant server's replacement: Partes/* (the validator's combo of the parts of the work orders' pieces).
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using static FendaFen.Server.PlantServer;

namespace FendaFen.Server
{
    public static class Partes
    {
        public static void Map(WebApplication app, Plant plant)
        {
            app.MapPost("/Partes/GetComboXamarin", () => Json(plant.Read(p => Calidad.Array(p.List("ofs").Select(o => new JsonObject { ["idOF"] = (int)o["id"], ["idPieza"] = ((int)o["idPieza"]).ToString(), ["value"] = (int)o["idParte"], ["text"] = o["parte"]?.DeepClone(), ["cantidadLotesParte"] = 0 })))));
        }
    }
}
