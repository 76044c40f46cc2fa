// The plant server's replacement: HistoricoMaquinasDatos/* (the machines' counters and times).
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using static FendaFen.Server.PlantServer;

namespace FendaFen.Server
{
    public static class HistoricoMaquinasDatos
    {
        public static void Map(WebApplication app, Plant plant)
        {
            // The counters of the operations on the machines asked for (ids separated by commas; no operations: those
            // running now): the pieces of this run and of every run of the operation, made and scrapped.
            app.MapPost("/HistoricoMaquinasDatos/Get_Info_Contador", (JsonObject body) => Json(plant.Read(p =>
            {
                var maquinas = Ids((string)body["idsMaquinas"]);
                var operaciones = Ids((string)body["idsOperaciones"]);
                var historicos = p["historicoOperaciones"].AsArray().OfType<JsonObject>().ToList();
                var contadores = new JsonArray();
                foreach (var actual in historicos.Where(h => maquinas.Contains((int)h["idMaquina"]) && (operaciones.Length == 0 ? h["fin"] == null : operaciones.Contains((int)h["idOperacion"]))))
                {
                    var todas = historicos.Where(h => (int)h["idOperacion"] == (int)actual["idOperacion"]).ToList();
                    int hechas = (int?)actual["hechas"] ?? 0, achatarradas = (int?)actual["achatarradas"] ?? 0;
                    contadores.Add(new JsonObject
                    {
                        ["idMaquina"] = actual["idMaquina"]?.DeepClone(),
                        ["idOperacion"] = actual["idOperacion"]?.DeepClone(),
                        ["contadorManual"] = hechas,
                        ["contadorAutomatico"] = (int?)actual["contadorAutomatico"] ?? hechas,
                        ["contadorManualAchatarradas"] = achatarradas,
                        ["contadorTotalOperacionManual"] = todas.Sum(h => (int?)h["hechas"] ?? 0),
                        ["contadorTotalOperacionAutomatico"] = todas.Sum(h => (int?)h["contadorAutomatico"] ?? (int?)h["hechas"] ?? 0),
                        ["contadorTotalOperacionManualAchatarradas"] = todas.Sum(h => (int?)h["achatarradas"] ?? 0),
                        ["contadorManualApartadas"] = (int?)actual["apartadas"] ?? 0,
                        ["contadorTotalOperacionManualApartadas"] = todas.Sum(h => (int?)h["apartadas"] ?? 0),
                        ["piezasSugeridas"] = p.Sugeridas(actual),
                        ["piezasSugeridasTotal"] = todas.Sum(h => (int?)h["hechas"] ?? 0) + p.Sugeridas(actual),
                    });
                }
                return contadores;
            })));
            // Machines: the times of the operation running on the machine (the machine page's percentage and times).
            app.MapPost("/HistoricoMaquinasDatos/cargar_tiempos", (JsonObject body) => Json(plant.Read(p => XamarinMaquinasHome.Tiempos(p, int.Parse((string)body["idMaquina"])))));
        }

        public static int[] Ids(string text)
            => (text ?? "").Split(',', System.StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToArray();
    }
}
