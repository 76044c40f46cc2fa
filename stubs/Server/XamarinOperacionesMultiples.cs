// The plant server's replacement: XamarinOperacionesMultiples/* (an offline station's multiple assignment).
using System;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using static FendaFen.Server.PlantServer;

namespace FendaFen.Server
{
    public static class XamarinOperacionesMultiples
    {
        public static void Map(WebApplication app, Plant plant)
        {
            // The preparation since Fechaini is split between the operations of the multiple assignment by their share.
            app.MapPost("/XamarinOperacionesMultiples/PartirPreparaciónMultiple", (JsonObject body) =>
            {
                int partidas = 0;
                plant.Write(p =>
                {
                    double segundos = Math.Max((DateTime.Now - DateTime.Parse((string)body["Fechaini"])).TotalSeconds, 0);
                    int grupo = OperacionesData.Int(body["IdOperacionManual"]);
                    foreach (var run in p.Lista("historicoOperaciones").Where(h => grupo > 0 ? (int?)h["idOperacionManual"] == grupo : (int)h["id"] == OperacionesData.Int(body["IdHistorico_operaciones"])))
                    {
                        run["segundosPreparacion"] = ((double?)run["segundosPreparacion"] ?? 0) + Math.Round(segundos * ((double?)run["porcentaje"] ?? 100) / 100);
                        partidas++;
                    }
                });
                return Json(JsonValue.Create(partidas));
            });
        }
    }
}
