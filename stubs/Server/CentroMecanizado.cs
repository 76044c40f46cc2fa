// The plant server's replacement: CentroMecanizado/* (the HMI page of a machining centre), and the real-time data
// of a machine that every HMI page reads: its axes (seed "ejesMaquinas"), its controller's values (seed
// "tiempoReal") and what runs on it now.
using System;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using static FendaFen.Server.PlantServer;

namespace FendaFen.Server
{
    public static class CentroMecanizado
    {
        public static void Map(WebApplication app, Plant plant)
        {
            // The machine, its axes, what runs on it and its controller's values, as the HMI page's HmiData reads them.
            app.MapGet("/CentroMecanizado/GetById/{id:int}", (int id) => Json(plant.Read(p => p.Maquina(id) == null ? null : new JsonObject
            {
                ["maquinas"] = new JsonArray(p.Maquina(id).DeepClone()),
                ["ejes"] = Ejes(p, id),
                ["ejecuciones"] = new JsonArray(Ejecucion(p, id)),
                ["tiempoReal"] = new JsonArray(Ejecucion(p, id)),
            })));
        }

        public static JsonObject TiempoReal(JsonObject p, int idMaquina) => p.List("tiempoReal").FirstOrDefault(t => (int)t["idMaquina"] == idMaquina);

        // The machine's axes with their values now, in their order, with their feed's range.
        public static JsonArray Ejes(JsonObject p, int idMaquina) => new JsonArray(p.List("ejesMaquinas").Where(e => (int)e["idMaquina"] == idMaquina).OrderBy(e => (int)e["orden"]).Select(e =>
        {
            var eje = (JsonObject)e.DeepClone();
            (eje["idmaquina"], eje["feedMinimo"], eje["feedMaximo"]) = (idMaquina, e["fmin"]?.DeepClone(), e["fmax"]?.DeepClone());
            return (JsonNode)eje;
        }).ToArray());

        // What runs on the machine now (state, work order, operation, operator, times) over its controller's values and
        // its main axis's, under the names that the HMI pages' models read.
        public static JsonObject Ejecucion(JsonObject p, int idMaquina)
        {
            var datos = p.DatosMaquina(idMaquina);
            var ejecucion = (JsonObject)(p.List("ejesMaquinas").FirstOrDefault(e => (int)e["idMaquina"] == idMaquina && (bool)e["principal"])?.DeepClone() ?? new JsonObject());
            foreach (var valor in TiempoReal(p, idMaquina) ?? new JsonObject()) ejecucion[valor.Key] = valor.Value?.DeepClone();
            var tiempo = XamarinMaquinasHome.Tiempos(p, idMaquina).OfType<JsonObject>().FirstOrDefault();
            int estimado = (int)TimeSpan.Parse((string)datos["tiempoEstimado"]).TotalSeconds, predicho = (int?)tiempo?["tiempoUltimaPieza"] ?? 0;
            foreach (var (nombre, valor) in new (string, JsonNode)[]
            {
                ("idMaquina", idMaquina), ("horaServidor", datos["horaServidor"]), ("inicioPrograma", datos["inicioPrograma"]),
                ("idProcesos_Tipo", datos["idProcesos_Tipo"]), ("of", datos["_OF"]), ("refOF", datos["_OF"]), ("cliente", datos["Cliente"]),
                ("pieza", datos["Pieza"]), ("parte", datos["Parte"]), ("operacion", datos["Operacion"]), ("numeroSerie", datos["numeroSerieHP"]),
                ("operario", datos["Operario"]), ("cantidad", datos["cantidad"]), ("hechas", datos["hechas"]), ("cuantasHechas", datos["hechas"]),
                ("tiempoEstimadoSegundos", estimado), ("tiempoEstimadoEjecucion", estimado), ("tiempoPredSegundos", predicho), ("tiempoPredictivoEjecucion", predicho),
            })
                ejecucion[nombre] = valor?.DeepClone();
            return ejecucion;
        }
    }
}
