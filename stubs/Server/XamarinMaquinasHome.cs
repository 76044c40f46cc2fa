// The plant server's replacement: XamarinMaquinasHome/* (the machines screen).
using System;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using static FendaFen.Server.PlantServer;

namespace FendaFen.Server
{
    public static class XamarinMaquinasHome
    {
        public static void Map(WebApplication app, Plant plant)
        {
            // Every machine of the plant with its state and what runs on it (the app keeps those the user may see).
            app.MapGet("/XamarinMaquinasHome/GetDatosMaquinasXamarin/{dispositivo}", (string dispositivo) => Json(plant.Read(p =>
                new JsonObject { ["data"] = new JsonArray(p["maquinas"].AsArray().OfType<JsonObject>().Select(m => (JsonNode)Activa(p.DatosMaquina((int)m["id"]), p, dispositivo)).ToArray()) })));

            app.MapGet("/XamarinMaquinasHome/getTiemposMaquinas", () => Json(plant.Read(p => Tiempos(p, null))));
            app.MapGet("/XamarinMaquinasHome/getTiemposMaquinasById/{idMaquina:int}", (int idMaquina) => Json(plant.Read(p => Tiempos(p, idMaquina))));
        }

        // Machines: a machine shows on this device's machines screen while it is active on it (MaquinasActivas).
        static JsonObject Activa(JsonObject datos, JsonObject p, string dispositivo)
        {
            datos["activa"] = p.Activa(dispositivo, (int)datos["id"]);
            return datos;
        }

        // Seconds of execution and of preparation that the operation running on each machine has taken, in all and
        // per piece made.
        public static JsonArray Tiempos(JsonObject p, int? idMaquina)
        {
            var tiempos = new JsonArray();
            foreach (var historico in p["historicoOperaciones"].AsArray().OfType<JsonObject>().Where(h => h["fin"] == null && (idMaquina == null || (int)h["idMaquina"] == idMaquina)))
            {
                var procesos = p["historicoProcesos"].AsArray().OfType<JsonObject>().Where(h => (int)h["idHistoricoOperaciones"] == (int)historico["id"]).ToList();
                int Segundos(int tipo) => (int)procesos.Where(h => (int)h["idProcesos_Tipo"] == tipo)
                    .Sum(h => ((h["fin"] == null ? DateTime.Now : DateTime.Parse((string)h["fin"])) - DateTime.Parse((string)h["inicio"])).TotalSeconds);
                int piezas = Math.Max((int?)historico["hechas"] ?? 0, 1);
                tiempos.Add(new JsonObject
                {
                    ["idMaquina"] = historico["idMaquina"]?.DeepClone(),
                    ["tiempoLote"] = Segundos(1),
                    ["tiempoUltimaPieza"] = Segundos(1) / piezas,
                    ["tiempoLotePrep"] = Segundos(3),
                    ["tiempoUltimaPiezaPrep"] = Segundos(3) / piezas,
                });
            }
            return tiempos;
        }
    }
}
