// The plant server's replacement: Operarios/* (the validator's combo of the plant's operators).
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using static FendaFen.Server.PlantServer;

namespace FendaFen.Server
{
    public static class Operarios
    {
        public static void Map(WebApplication app, Plant plant)
        {
            app.MapPost("/Operarios/GetCombo", () => Json(plant.Read(p => Calidad.Array(p.List("usuarios").Select(u => new JsonObject { ["valor"] = (int)u["numOperario"], ["text"] = p.NombreOperario((int)u["numOperario"]) })))));
        }
    }
}
