// The plant server's replacement: XamarinInstalaciones/* (the panels of an installation: a cooling tower, a
// temperature controller), whose modules keep their readings (seed "modulosInstalacion").
using System;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using static FendaFen.Server.PlantServer;

namespace FendaFen.Server
{
    public static class XamarinInstalaciones
    {
        public static void Map(WebApplication app, Plant plant)
        {
            app.MapGet("/XamarinInstalaciones/GetInstalacionById/{id:int}/{conProcesos:bool}", (int id, bool conProcesos)
                => Json(plant.Read(p => p.Maquina(id) == null ? null : new JsonArray(Instalacion(p, id, conProcesos)))));
            app.MapGet("/XamarinInstalaciones/GetInstalacionesAll", () => Json(plant.Read(p => new JsonArray(p.List("maquinas")
                .Where(m => (int)m["tipo_maquina"] == 13 || (int)m["tipo_maquina"] == 14).Select(m => (JsonNode)Instalacion(p, (int)m["id"], (int)m["tipo_maquina"] == 13)).ToArray()))));
            app.MapGet("/XamarinInstalaciones/GetInstalacionesModulos/{id:int}/{conProcesos:bool}", (int id, bool conProcesos)
                => Json(plant.Read(p => new JsonArray(Modulos(p, id).Select(m => (JsonNode)m).ToArray()))));
        }

        // The modules of the installation, each with its last reading as its value and its readings, newest first.
        public static JsonObject[] Modulos(JsonObject p, int id) => p.List("modulosInstalacion").Where(m => (int)m["idMaquina"] == id).Select(m =>
        {
            var modulo = (JsonObject)m.DeepClone();
            var lecturas = m["lecturas"].AsArray().OfType<JsonObject>().OrderByDescending(l => DateTime.Parse((string)l["fecha"])).ToList();
            modulo.Remove("lecturas");
            modulo["valor"] = lecturas[0]["valor"]?.DeepClone();
            modulo["valoresHistoricos"] = string.Join(",", lecturas.Select(l => l["valor"].ToJsonString()));
            modulo["fechas"] = string.Join(",", lecturas.Select(l => (string)l["fecha"]));
            return modulo;
        }).ToArray();

        // The installation as the app's Instalacion reads it: the machine and what runs on it, and when it was read last.
        static JsonObject Instalacion(JsonObject p, int id, bool conProcesos)
        {
            var instalacion = p.DatosMaquina(id);
            var ejecucion = CentroMecanizado.Ejecucion(p, id);
            foreach (var (nombre, valor) in new (string, JsonNode)[]
            {
                ("tieneHistorico_Procesos", conProcesos), ("tiempoEstimado", ejecucion["tiempoEstimadoEjecucion"]), ("tiempoPredictivo", ejecucion["tiempoPredictivoEjecucion"]),
                ("contadorEstimado", instalacion["hechas"]), ("alarma_hmi", true), ("conteoPiezasManual", true), ("nombreHerramienta", ""),
                ("observaciones", (string)instalacion["observaciones"] ?? "-"),
                ("ultimaLectura", Modulos(p, id).Select(m => ((string)m["fechas"]).Split(',')[0]).DefaultIfEmpty((string)instalacion["horaServidor"]).Max()),
            })
                instalacion[nombre] = valor?.DeepClone();
            return instalacion;
        }
    }
}
