// The plant server's replacement: XamarinPerdidas/*.
using System;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using static FendaFen.Server.PlantServer;

namespace FendaFen.Server
{
    public static class XamarinPerdidas
    {
        public static void Map(WebApplication app, Plant plant)
        {
            // HMI and installations: the quantities of the processes as the user left them (new ones go to the first
            // process sent), and the run's pieces made and scrapped change by as much.
            app.MapPost("/XamarinPerdidas/Update_HMI_CantidadesPiezasAsignadas", (JsonObject body) =>
            {
                plant.Write(p =>
                {
                    var cantidades = p["cantidadesProcesos"].AsArray();
                    foreach (var fila in body["listaHMICantidades"].AsArray().OfType<JsonObject>())
                    {
                        var guardada = cantidades.OfType<JsonObject>().FirstOrDefault(c => (int)c["id"] == (int)fila["id"]);
                        var nueva = (bool)fila["eliminar"] ? null : new JsonObject
                        {
                            ["id"] = (int?)guardada?["id"] ?? Plant.NextId(cantidades), ["idMaquina"] = fila["idMaquina"]?.DeepClone(), ["idOperario"] = fila["idOperario"]?.DeepClone(),
                            ["idHistoricoProcesos"] = (int?)guardada?["idHistoricoProcesos"] ?? int.Parse(((string)fila["idsHP"]).Split(',')[0]),
                            ["idHistorico_operaciones"] = fila["idHistorico_operaciones"]?.DeepClone(), ["fecha"] = Plant.Date(DateTime.Parse((string)fila["fecha"])),
                            ["cantidadTerminada"] = fila["cantidadTerminada"]?.DeepClone(), ["cantidadAchatarrada"] = fila["cantidadAchatarrada"]?.DeepClone(),
                            ["cantidadApartada"] = fila["cantidadApartada"]?.DeepClone(),
                        };
                        var historico = p.List("historicoOperaciones").FirstOrDefault(h => (int)h["id"] == (int)(guardada ?? fila)["idHistorico_operaciones"]);
                        foreach (var (campo, cantidad) in new[] { ("hechas", "cantidadTerminada"), ("achatarradas", "cantidadAchatarrada") })
                            if (historico != null) historico[campo] = (int)historico[campo] + ((int?)nueva?[cantidad] ?? 0) - ((int?)guardada?[cantidad] ?? 0);
                        if (guardada != null) cantidades.Remove(guardada);
                        if (nueva != null) cantidades.Add(nueva);
                    }
                });
                return Results.Ok();
            });
            // Losses and stops
            // The machine's loss types: groups, their parents and the types.
            string[] niveles = { "Get_GruposTiposObservacionesPorMaquina", "Get_GruposPadresTiposObservacionesPorMaquina", "Get_TiposObservacionesPorMaquina_v2" };
            for (int nivel = 0; nivel < niveles.Length; nivel++)
            {
                int n = nivel;
                app.MapPost("/XamarinPerdidas/" + niveles[n], (JsonObject body) => Json(plant.Read(p => Bonos.TiposDeMaquina(p, n, (int)body["idMaquina"]))));
            }
            // The machine's stops still to justify.
            app.MapPost("/XamarinPerdidas/Get_paradasNoJustificadas", (JsonObject body) =>
                Json(plant.Read(p => new JsonObject { ["data"] = Bonos.Filas(p, new[] { int.Parse((string)body["idMaquina"]) }, DateTime.MaxValue) })));
            // A scrapped piece's loss: counted on the machine's operation, and written on the piece's run.
            app.MapPost("/XamarinPerdidas/Insert_perdida_historico_contador", (JsonObject body) =>
            {
                plant.Write(p =>
                {
                    var lista = (JsonArray)(p["perdidasPiezas"] ??= new JsonArray());
                    var perdida = (JsonObject)body.DeepClone();
                    perdida["id"] = Plant.NextId(lista);
                    perdida["idHistoricoOperaciones"] = (int?)p.OperacionActual((int)body["idMaquina"])?["id"] ?? 0;
                    perdida["fecha"] = Plant.Date(DateTime.Now);
                    lista.Add(perdida);
                });
                return Results.Ok();
            });
            app.MapPost("/XamarinPerdidas/Update_Perdida_Historico_Piezas", (JsonObject body) =>
            {
                bool hecho = false;
                plant.Write(p =>
                {
                    var pieza = p.List("historicoOperaciones").FirstOrDefault(h => (int)h["id"] == (int)body["idHistorico_piezas"]);
                    if (pieza == null) return;
                    pieza["idPerdida"] = int.Parse((string)body["id"]);
                    pieza["observacion"] = (string)body["descripcion"] ?? "";
                    hecho = true;
                });
                return hecho ? Results.Ok() : Results.NotFound();
            });
        }
    }
}
