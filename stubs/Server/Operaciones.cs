// The plant server's replacement: Operaciones/* (the validator's combo of the operations of the work orders' parts).
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using static FendaFen.Server.PlantServer;

namespace FendaFen.Server
{
    public static class Operaciones
    {
        public static void Map(WebApplication app, Plant plant)
        {
            app.MapPost("/Operaciones/GetCombo", () => Json(plant.Read(p => Calidad.Array(p.List("operaciones").Select(o => p.List("ofs").First(f => (int)f["id"] == (int)o["idOF"]) is var of ? new JsonObject { ["idOF"] = (int)of["id"], ["idPieza"] = ((int)of["idPieza"]).ToString(), ["idParte"] = (int)of["idParte"], ["value"] = (int)o["id"], ["text"] = (string)o["secuencia"] + " - " + (string)o["nombre"] } : null)))));
        }
    }
}
