// The plant server's replacement: XamarinHornosInduccion/* (the panel of an induction oven).
using System;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using static FendaFen.Server.PlantServer;

namespace FendaFen.Server
{
    public static class XamarinHornosInduccion
    {
        public static void Map(WebApplication app, Plant plant)
        {
            app.MapGet("/XamarinHornosInduccion/GetHornoInduccionById/{id:int}", (int id) => Json(plant.Read(p => p.Maquina(id) == null ? null : new JsonArray(Horno(p, id)))));

            // The cycles of the oven's recipe when the oven is of the kind asked, with the pieces made up to each.
            app.MapGet("/XamarinHornosInduccion/GetListaRecetasById/{id:int}/{tipo:int}", (int id, int tipo) => Json(plant.Read(p =>
            {
                var horno = CentroMecanizado.TiempoReal(p, id);
                int total = 0;
                return new JsonArray((horno == null || (int?)horno["tipoMaquinaInduccion"] != tipo ? Enumerable.Empty<JsonObject>() : horno["ciclos"].AsArray().OfType<JsonObject>())
                    .Select(c => { var ciclo = (JsonObject)c.DeepClone(); ciclo["cantidadTotal"] = total += (int)c["piezas"]; return (JsonNode)ciclo; }).ToArray());
            })));
        }

        // The oven as the app's HornoInduccion reads it: the machine and what runs on it, its recipe, and the pieces per
        // hour of the running operation against those its estimated time gives (and their cost).
        internal static JsonObject Horno(JsonObject p, int id)
        {
            var horno = p.DatosMaquina(id);
            foreach (var campo in CentroMecanizado.Ejecucion(p, id)) horno[campo.Key] ??= campo.Value?.DeepClone();
            var historico = p.OperacionActual(id);
            var operacion = p.List("operaciones").FirstOrDefault(o => (int)o["id"] == (int)horno["idOperacion"]);
            var anteriores = p.List("historicoProcesos").Where(h => historico != null && (int)h["idHistoricoOperaciones"] == (int)historico["id"] && h["fin"] != null);
            int ejecucion = (int?)XamarinMaquinasHome.Tiempos(p, id).OfType<JsonObject>().FirstOrDefault()?["tiempoLote"] ?? 0, estimado = (int)horno["tiempoEstimadoEjecucion"];
            double piezasHora = ejecucion == 0 ? 0 : Math.Round((int)horno["hechas"] * 3600.0 / ejecucion, 1);
            double porcentaje = estimado == 0 ? 0 : Math.Round(piezasHora * estimado / 36.0);
            foreach (var (nombre, valor) in new (string, JsonNode)[]
            {
                ("idMaquina", id), ("fecha", horno["inicioPrograma"]), ("nombreOperacion", horno["Operacion"]), ("nombreParte", horno["Parte"]),
                ("numOperario", p.List("fichajes").Where(f => (int)f["idMaquina"] == id && f["fin"] == null).Select(f => (int)f["numOperario"]).FirstOrDefault()),
                ("tiempoEstimadoPreparacion", (int?)operacion?["tiempoPreparacion"] ?? 0),
                ("tiempoAcumuladoOperacion", (int)anteriores.Sum(h => (DateTime.Parse((string)h["fin"]) - DateTime.Parse((string)h["inicio"])).TotalSeconds)),
                ("piezas_hora", piezasHora), ("porcentaje_piezas_hora", (int)porcentaje), ("porcentaje_euros_hora", porcentaje),
                ("euros_hora", Math.Round(piezasHora * ((double?)horno["coste"] ?? 0), 2)),
                ("conteoPiezasManual", true), ("alarma_hmi", true), ("observaciones", (string)horno["observaciones"] ?? "-"),
            })
                horno[nombre] = valor?.DeepClone();
            return horno;
        }
    }
}
