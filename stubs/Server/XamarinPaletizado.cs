// The plant server's replacement: XamarinPaletizado/* (a machine's palletising system: its pallets, the operation each
// holds, and starting one). A pallet's state: 1 on the machine, 2 waiting with an operation, 5 free.
using System;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using static FendaFen.Server.PlantServer;

namespace FendaFen.Server
{
    public static class XamarinPaletizado
    {
        public static void Map(WebApplication app, Plant plant)
        {
            app.MapGet("/XamarinPaletizado/GetPaletizadoByMaquinaId/{idMaquina:int}/{idSistema:int}", (int idMaquina, int idSistema) => Json(plant.Read(p =>
                new JsonArray(p.Lista("palets").Where(l => (int)l["idSistemaDePaletizado"] == idSistema).OrderBy(l => (int)l["orden"]).Select(l => (JsonNode)Palet(p, l)).ToArray()))));
            // The pallets' runs on the machine, to give them their pieces.
            app.MapGet("/XamarinPaletizado/GetPaletizadoParaImputarByMaquinaId/{idMaquina:int}", (int idMaquina) => Json(plant.Read(p =>
                new JsonArray(Ocupados(p, idMaquina).Where(l => p.Por("historicoOperaciones", (int)l["idHistorico_operaciones"])?["fin"] == null)
                    .Select(l => { var fila = p.Fila(p.Por("historicoOperaciones", (int)l["idHistorico_operaciones"])); fila["idSistemaDePaletizadoPalets"] = l["id"]?.DeepClone(); return (JsonNode)fila; }).ToArray()))));
            // The pallets with an operation, to share a preparation.
            app.MapGet("/XamarinPaletizado/GetPaletizadoParaPreparacionByMaquinaId/{idMaquina:int}", (int idMaquina) => Json(plant.Read(p =>
                new JsonArray(Ocupados(p, idMaquina).Select(l =>
                {
                    var palet = Palet(p, l);
                    var fila = new JsonObject { ["porcentaje"] = 0, ["piezasRestantes"] = palet["cantidadTotal"]?.DeepClone() };
                    foreach (var campo in new[] { "idMaquina", "idOperacion", "idHistorico_operaciones", "numeroOF", "nombreCliente", "nombrePieza", "nombreOperacion", "nSerie", "colada", "lote", "cantidadTotal", "tiempoEstimado" })
                        fila[campo] = palet[campo]?.DeepClone();
                    return (JsonNode)fila;
                }).ToArray()))));
            // The pallets edited: the operation each holds now (none: -1, free).
            app.MapPost("/XamarinPaletizado/ActualizarPaletizado", (JsonArray palets) =>
            {
                plant.Write(p =>
                {
                    foreach (var cambio in palets.OfType<JsonObject>())
                        if (p.Por("palets", OperacionesData.Int(cambio["id"])) is JsonObject palet)
                        {
                            int idOperacion = OperacionesData.Int(cambio["idOperacion"]);
                            bool libre = p.Por("operaciones", idOperacion) == null;
                            palet["idOperacion"] = libre ? -1 : idOperacion;
                            palet["idHistorico_operaciones"] = libre ? -1 : OperacionesData.Int(cambio["idHistorico_operaciones"]);
                            palet["estado"] = libre ? 5 : (int)palet["estado"] == 1 ? 1 : 2;
                            foreach (var campo in new[] { "nSerie", "colada", "lote" }) palet[campo] = (string)cambio[campo] ?? "";
                        }
                });
                return Json(JsonValue.Create(palets.Count));
            });
            // The pallet goes onto the machine: its operation starts there, the pallet that was on it waits.
            app.MapPost("/XamarinPaletizado/IniciarPaletizado", (JsonObject body) =>
            {
                JsonObject run = null;
                plant.Write(p =>
                {
                    var palet = p.Por("palets", OperacionesData.Int(body["id"]));
                    if (palet == null || p.Por("operaciones", (int)palet["idOperacion"]) == null) return;
                    int idMaquina = (int)palet["idMaquina"];
                    var turno = p.Lista("fichajes").LastOrDefault(f => (int)f["idMaquina"] == idMaquina && f["fin"] == null);
                    run = p.Asignar(idMaquina, (int)palet["idOperacion"], (int?)turno?["numOperario"] ?? 0, 1, (string)palet["nSerie"], (string)palet["colada"], (string)palet["lote"]);
                    foreach (var otro in p.Lista("palets").Where(l => (int)l["idMaquina"] == idMaquina && (int)l["estado"] == 1)) otro["estado"] = 2;
                    palet["estado"] = 1;
                    palet["idHistorico_operaciones"] = run["id"]?.DeepClone();
                });
                return run == null ? Microsoft.AspNetCore.Http.Results.NotFound() : Json(JsonValue.Create((int)run["id"]));
            });
        }

        static System.Collections.Generic.IEnumerable<JsonObject> Ocupados(JsonObject p, int idMaquina)
            => p.Lista("palets").Where(l => (int)l["idMaquina"] == idMaquina && (int)l["idOperacion"] > 0).OrderBy(l => (int)l["orden"]);

        // A pallet as the palletising page reads it (PaletizadoModel), with the work order of its operation.
        static JsonObject Palet(JsonObject p, JsonObject l)
        {
            var operacion = p.Por("operaciones", (int)l["idOperacion"]);
            var of = operacion == null ? null : p.OF(operacion);
            var run = p.Por("historicoOperaciones", (int)l["idHistorico_operaciones"]);
            return new JsonObject
            {
                ["id"] = l["id"]?.DeepClone(), ["idMaquina"] = l["idMaquina"]?.DeepClone(), ["orden"] = l["orden"]?.DeepClone(), ["posicion"] = l["posicion"]?.DeepClone(),
                ["estado"] = l["estado"]?.DeepClone(), ["idOperacion"] = l["idOperacion"]?.DeepClone(), ["idHistorico_operaciones"] = l["idHistorico_operaciones"]?.DeepClone(),
                ["nombreMaquina"] = p.Maquina((int)l["idMaquina"])?["nombre"]?.DeepClone(), ["numeroOF"] = (string)of?["numero"] ?? "", ["nombreCliente"] = (string)of?["cliente"] ?? "",
                ["nombrePieza"] = (string)of?["pieza"] ?? "", ["nombreParte"] = (string)of?["parte"] ?? "", ["nombreOperacion"] = (string)operacion?["nombre"] ?? "",
                ["cantidadTotal"] = (int?)operacion?["cantidad"] ?? 0, ["tiempoEstimado"] = (int?)operacion?["tiempoEstimado"] ?? 0,
                ["nSerie"] = (string)run?["nSerie"] ?? (string)l["nSerie"] ?? "", ["colada"] = (string)run?["colada"] ?? (string)l["colada"] ?? "", ["lote"] = (string)run?["lote"] ?? (string)l["lote"] ?? "",
            };
        }
    }
}
