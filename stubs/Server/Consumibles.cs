// The plant server's replacement: Consumibles/* (warehouses, consumable types and catalogue, the consumables booked in,
// out and moved, and the tools of a machine's spindle head with what they hold). A booked consumable is a row of
// historicoConsumibles: in a warehouse (at a position where the warehouse has them) or in another consumable (idPadre).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using static FendaFen.Server.PlantServer;

namespace FendaFen.Server
{
    public static class Consumibles
    {
        public static void Map(WebApplication app, Plant plant)
        {
            app.MapPost("/Consumibles/Get_almacenes", () => Json(plant.Read(p => new JsonObject { ["almacenesTodos"] = Almacenes(p) })));
            app.MapPost("/Consumibles/Get_consumiblesTipos_Xamarin", () => Json(plant.Read(p => new JsonObject { ["data"] = p["consumiblesTipos"].DeepClone() })));
            app.MapPost("/Consumibles/Get_consumibles_Xamarin", () => Json(plant.Read(p => new JsonObject
            {
                ["data"] = new JsonArray(List(p, "consumibles").Select(c => (JsonNode)new JsonObject
                {
                    ["id"] = (int)c["id"], ["idConsumibles_tipos"] = (int)c["idConsumibles_tipos"], ["nombre"] = (string)c["nombre"],
                    ["tipo"] = Tipo(p, c), ["tieneNserie"] = (bool)c["tieneNserie"], ["asignado2"] = (int)c["numContenido"],
                    ["vidaUtil"] = (int)c["vidaUtil"], ["referencia"] = (string)c["referencia"],
                }).ToArray()),
            })));
            app.MapPost("/Consumibles/Get_consumibles", () => Json(plant.Read(p => new JsonArray(List(p, "consumibles").Select(c => (JsonNode)new JsonObject
            {
                ["id"] = (int)c["id"], ["idConsumibles_tipos"] = (int)c["idConsumibles_tipos"], ["nombre"] = (string)c["nombre"],
                ["descripcion"] = (string)c["descripcion"], ["tieneNserie"] = (bool)c["tieneNserie"], ["numContenido"] = (int)c["numContenido"],
                ["vidaUtil"] = (int)c["vidaUtil"], ["fiabilidad"] = (double)c["fiabilidad"], ["idERP"] = (string)c["referencia"],
                ["tipo_consumible"] = Tipo(p, c), ["idsContenido"] = (string)c["idsContenido"],
                ["cantidadNSeries"] = Activos(p).Count(h => (int)h["idConsumible"] == (int)c["id"]),
            }).ToArray()))));
            // The consumables in the warehouses (not those inside another one), by search text, warehouse and type;
            // those without serial number counted together per warehouse.
            app.MapPost("/Consumibles/Get_historico_consumibles_Xamarin", (JsonObject filtro) =>
                Json(plant.Read(p => new JsonObject { ["data"] = Historico(p, filtro, true, c => true) })));
            // What fits in the consumable that the user manages (its catalogue entry lists what it holds).
            app.MapPost("/Consumibles/Get_historico_consumibles_Xamarin_gestion", (JsonObject filtro) => Json(plant.Read(p =>
            {
                var padre = Consumible(p, (int?)filtro["idConsumible"] ?? 0);
                var cabe = ((string)padre?["idsContenido"] ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToList();
                return new JsonObject { ["data"] = Historico(p, filtro, true, c => cabe.Contains((int)c["id"])) };
            })));
            app.MapPost("/Consumibles/Get_historico_consumibles_para_baja_seleccion_xamarin", (JsonObject filtro) =>
                Json(plant.Read(p => Historico(p, filtro, false, c => (int?)filtro["idConsumible"] is not int id || id <= 0 || (int)c["id"] == id))));
            // The number of units of a consumable ever booked in: the app numbers the next ones after it.
            app.MapPost("/Consumibles/Get_consumible_nSerie", (JsonObject body) =>
                Json(plant.Read(p => JsonValue.Create(List(p, "historicoConsumibles").Count(h => (int)h["idConsumible"] == (int)body["id"])))));
            // Booking in: one unit per serial number, in the warehouse; a serial number in use is refused (409).
            app.MapPost("/Consumibles/Insert_historico_consumibles_xamarin", (JsonObject body) =>
            {
                bool hecho = false;
                plant.Write(p =>
                {
                    int idConsumible = (int)body["idConsumible"];
                    var nSeries = body["nSeries"].AsArray().Select(n => (string)n).ToList();
                    if (Activos(p).Any(h => (int)h["idConsumible"] == idConsumible && nSeries.Contains((string)h["nSerie"]))) return;
                    var historico = p["historicoConsumibles"].AsArray();
                    foreach (var nSerie in nSeries)
                        historico.Add(new JsonObject
                        {
                            ["id"] = Plant.NextId(historico), ["idConsumible"] = idConsumible, ["nSerie"] = nSerie, ["idAlmacen"] = (int)body["idAlmacen"],
                            ["posicion"] = null, ["idPadre"] = null, ["tUsado"] = 0, ["fechaIni"] = Plant.Date(DateTime.Now), ["baja"] = false,
                        });
                    hecho = true;
                });
                return hecho ? Results.Ok() : Results.Conflict();
            });
            // The oldest n units of a consumable in a warehouse (first in, first out).
            app.MapPost("/Consumibles/Get_consumibles_ids_xamarin", (JsonObject body) => Json(plant.Read(p => Ids(Activos(p)
                .Where(h => h["idPadre"] == null && (int)h["idConsumible"] == (int)body["idConsumible"] && (int)h["idAlmacen"] == (int)body["idAlmacen"])
                .OrderBy(h => (string)h["fechaIni"]).ThenBy(h => (int)h["id"]).Take((int)body["n"])))));
            app.MapPost("/Consumibles/get_ids_hijos_activos", (JsonObject body) => Json(plant.Read(p => Ids(Hijos(p, (int)body["id"])))));
            app.MapPost("/Consumibles/Deshechar_historico_consumible_ids_xamarin", (JsonObject body) => Change(plant, body["ids"].AsArray().Select(i => (int)i), (p, h) => Baja(h)));
            app.MapPost("/Consumibles/Dar_De_Baja_Hijos", (JsonObject body) => Change(plant, new[] { (int)body["id"] }, (p, h) => Baja(h)));
            app.MapPost("/Consumibles/Dar_De_Baja_Consumible", (JsonObject body) => Change(plant, new[] { (int)body["id"] }, (p, h) => Baja(h)));
            app.MapPost("/Consumibles/Mover_historico_consumibles_xamarin", (JsonObject body) =>
                Change(plant, body["ids"].AsArray().Select(i => (int)i), (p, h) => Poner(h, (int)body["idAlmacen"], (int)body["posicion"], null)));
            app.MapPost("/Consumibles/Mover_A_Almacen_Hijos", (JsonObject body) => Change(plant, new[] { (int)body["id"] }, (p, h) => h["idAlmacen"] = (int)body["idAlmacen"]));
            app.MapPost("/Consumibles/Mover_A_Almacen_Consumible", (JsonObject body) =>
                Change(plant, new[] { (int)body["id"] }, (p, h) => Poner(h, (int)body["idAlmacen"], (int)body["posicion"], null)));
            app.MapPost("/Consumibles/Annadir_Consumible", (JsonObject body) =>
                Change(plant, new[] { (int)body["idHistorico_Consumibles"] }, (p, h) => Poner(h, (int)body["idAlmacen"], (int)body["posicion"], null)));
            app.MapPost("/Consumibles/Annadir_Consumible_A_Consumible", (JsonObject body) => Change(plant, new[] { (int)body["idHistorico_Consumibles"] }, (p, h) =>
            {
                var padre = Activos(p).FirstOrDefault(x => (int)x["id"] == (int)body["idHistoricoConsumiblesPadre"]);
                Poner(h, (int?)padre?["idAlmacen"] ?? (int)h["idAlmacen"], (int)body["posicion"], (int)body["idHistoricoConsumiblesPadre"]);
            }));
            // The positions of a warehouse that has them, each with the consumable in it, if any.
            app.MapPost("/Consumibles/Get_almacenes_con_consumibles_activos", (JsonObject body) => Json(plant.Read(p =>
                new JsonObject { ["consumiblesActivos"] = Posiciones(p, List(p, "almacenes").Where(a => (int)a["id"] == (int)body["id"])) })));
            // The warehouses of a machine (its spindle head) with their positions, and every warehouse to move tools to.
            app.MapPost("/Consumibles/Get_almacenes_con_consumibles_activos_by_idMaquina", (JsonObject body) => Json(plant.Read(p =>
            {
                var suyos = List(p, "almacenes").Where(a => (int?)a["idMaquina"] == (int)body["id"]).ToList();
                return new JsonObject
                {
                    ["almacenesTodos"] = Almacenes(p),
                    ["almacenes"] = new JsonArray(suyos.Select(a => (JsonNode)Almacen(p, a)).ToArray()),
                    ["consumiblesActivos"] = Posiciones(p, suyos),
                };
            })));
            // A consumable with a place for each thing it holds: the one in it, or an empty place.
            app.MapPost("/Consumibles/Get_Consumible_Con_Hijos", (JsonObject body) => Json(plant.Read(p =>
            {
                var h = Activos(p).FirstOrDefault(x => (int)x["id"] == (int)body["id"]);
                if (h == null) return null;
                var c = Consumible(p, (int)h["idConsumible"]);
                var padre = Gestion(p, h, 0, 0);
                var hijos = Hijos(p, (int)h["id"]).ToList();
                padre["listaConsumiblesHijos"] = new JsonArray(Enumerable.Range(1, (int)c["numContenido"]).Select(pos =>
                    hijos.FirstOrDefault(x => (int?)x["posicion"] == pos) is JsonObject hijo ? Gestion(p, hijo, 1, (int)c["id"])
                        : new JsonObject { ["posicion"] = pos, ["nivel"] = 1, ["huecoVacio"] = true, ["idComsumiblePadre"] = (int)c["id"] }).ToArray());
                return padre;
            })));
            // Planning and operations
            // The tools a planned operation needs on the machine, where they are and the life they have left.
            app.MapPost("/Consumibles/get_consumibles_planificador", (JsonObject body) => Json(plant.Read(p => p.Por("operaciones", (int)body["idOperacion"]) is JsonObject operacion
                ? new JsonArray(p.Herramientas(operacion, (int)body["idMaquina"]).Select(h => (JsonNode)h).ToArray()) : new JsonArray())));
        }

        static IEnumerable<JsonObject> List(JsonObject p, string name) => p[name]?.AsArray().OfType<JsonObject>() ?? Enumerable.Empty<JsonObject>();
        static IEnumerable<JsonObject> Activos(JsonObject p) => List(p, "historicoConsumibles").Where(h => (bool?)h["baja"] != true);
        static IEnumerable<JsonObject> Hijos(JsonObject p, int id) => Activos(p).Where(h => (int?)h["idPadre"] == id);
        static JsonObject Consumible(JsonObject p, int id) => List(p, "consumibles").FirstOrDefault(c => (int)c["id"] == id);
        static string Tipo(JsonObject p, JsonObject c) => List(p, "consumiblesTipos").Where(t => (int)t["id"] == (int)c["idConsumibles_tipos"]).Select(t => (string)t["nombre"]).FirstOrDefault();
        static string Ubicacion(JsonObject p, JsonObject h) => List(p, "almacenes").Where(a => (int)a["id"] == (int)h["idAlmacen"]).Select(a => (string)a["nombre"]).FirstOrDefault();
        static JsonArray Ids(IEnumerable<JsonObject> rows) => new JsonArray(rows.Select(h => (JsonNode)new JsonObject { ["id"] = (int)h["id"] }).ToArray());

        static void Baja(JsonObject h)
        {
            h["baja"] = true;
            h["fechaFin"] = Plant.Date(DateTime.Now);
        }

        // Into a warehouse (at a position; none when the app sends -1) or into another consumable.
        static void Poner(JsonObject h, int idAlmacen, int posicion, int? idPadre)
        {
            h["idAlmacen"] = idAlmacen;
            h["posicion"] = posicion > 0 ? posicion : null;
            h["idPadre"] = idPadre;
        }

        // A write on the active rows with these ids: 404 when one is not there.
        static IResult Change(Plant plant, IEnumerable<int> ids, Action<JsonObject, JsonObject> change)
        {
            var list = ids.Distinct().ToList();
            bool hecho = false;
            plant.Write(p =>
            {
                var rows = Activos(p).Where(h => list.Contains((int)h["id"])).ToList();
                if (hecho = rows.Count == list.Count) rows.ForEach(h => change(p, h));
            });
            return hecho ? Results.Ok() : Results.NotFound();
        }

        static JsonArray Almacenes(JsonObject p) => new JsonArray(List(p, "almacenes").Select(a => (JsonNode)Almacen(p, a)).ToArray());

        // A warehouse with what it holds over its capacity ("used/capacity").
        static JsonObject Almacen(JsonObject p, JsonObject a) => new JsonObject
        {
            ["id"] = (int)a["id"], ["nombre"] = (string)a["nombre"], ["descripcion"] = (string)a["descripcion"], ["tienePosiciones"] = (bool)a["tienePosiciones"],
            ["capacidad"] = (int)a["capacidad"], ["idPuesto"] = (int?)a["idMaquina"] ?? 0,
            ["total"] = Activos(p).Count(h => h["idPadre"] == null && (int)h["idAlmacen"] == (int)a["id"]) + "/" + (int)a["capacidad"],
        };

        // A booked consumable as the lists read it (itemHerramienta): what it is, where, its use and what it holds.
        static JsonObject Fila(JsonObject p, JsonObject h, int cantidad)
        {
            var c = Consumible(p, (int)h["idConsumible"]);
            return new JsonObject
            {
                ["id"] = (int)c["id"], ["idHistorico"] = (int)h["id"], ["idConsumibles_tipos"] = (int)c["idConsumibles_tipos"], ["nombre"] = (string)c["nombre"],
                ["cantidad"] = cantidad, ["tipo"] = Tipo(p, c), ["ubicacion"] = Ubicacion(p, h), ["nSerie"] = (string)h["nSerie"], ["tUsado"] = (int)h["tUsado"],
                ["vidaUtil"] = (int)c["vidaUtil"], ["asignado1"] = Hijos(p, (int)h["id"]).Count(), ["asignado2"] = (int)c["numContenido"],
                ["tieneNserie"] = (bool)c["tieneNserie"], ["referencia"] = (string)c["referencia"],
            };
        }

        static JsonArray Historico(JsonObject p, JsonObject filtro, bool agrupar, Func<JsonObject, bool> consumible)
        {
            string busqueda = (string)filtro["busqueda"] ?? "";
            int idAlmacen = (int?)filtro["idAlmacen"] ?? -1, idTipo = (int?)filtro["idTipoConsumible"] ?? -1;
            var rows = Activos(p).Where(h => h["idPadre"] == null && (idAlmacen <= 0 || (int)h["idAlmacen"] == idAlmacen)).Select(h => (h, c: Consumible(p, (int)h["idConsumible"])))
                .Where(x => consumible(x.c) && (idTipo <= 0 || (int)x.c["idConsumibles_tipos"] == idTipo)
                    && new[] { (string)x.c["nombre"], (string)x.h["nSerie"], (string)x.c["referencia"], Tipo(p, x.c) }.Any(t => t?.IndexOf(busqueda, StringComparison.OrdinalIgnoreCase) >= 0))
                .OrderBy(x => (int)x.c["id"]).ThenBy(x => (int)x.h["id"]).ToList();
            var filas = agrupar
                ? rows.GroupBy(x => (bool)x.c["tieneNserie"] ? "h" + x.h["id"] : "c" + x.c["id"] + "a" + x.h["idAlmacen"])
                    .Select(g => { var f = Fila(p, g.First().h, g.Count()); if (!(bool)g.First().c["tieneNserie"]) f["nSerie"] = ""; return f; })
                : rows.Select(x => Fila(p, x.h, 1));
            return new JsonArray(filas.Select(f => (JsonNode)f).ToArray());
        }

        // The positions of the warehouses (ConsumiblesActivoItem): with positions, one row each, empty or not; without, one per consumable.
        static JsonArray Posiciones(JsonObject p, IEnumerable<JsonObject> almacenes)
        {
            var filas = new JsonArray();
            foreach (var a in almacenes)
            {
                var dentro = Activos(p).Where(h => h["idPadre"] == null && (int)h["idAlmacen"] == (int)a["id"]).ToList();
                var sitios = (bool)a["tienePosiciones"]
                    ? Enumerable.Range(1, (int)a["capacidad"]).Select(pos => (pos, h: dentro.FirstOrDefault(h => (int?)h["posicion"] == pos)))
                    : dentro.Select(h => (pos: 0, h));
                foreach (var (pos, h) in sitios)
                {
                    var c = h == null ? null : Consumible(p, (int)h["idConsumible"]);
                    filas.Add(new JsonObject
                    {
                        ["posicion"] = pos, ["idAlmacen"] = (int)a["id"], ["idHistorico_Consumibles"] = (int?)h?["id"], ["tieneConsumible"] = h != null,
                        ["herramienta"] = (string)c?["nombre"], ["tipoHerramienta"] = c == null ? null : Tipo(p, c), ["nSerie"] = (string)h?["nSerie"],
                        ["idConsumible"] = (int?)c?["id"], ["fechaIni"] = (string)h?["fechaIni"], ["tUsado"] = (int?)h?["tUsado"], ["vidaUtil"] = (int?)c?["vidaUtil"],
                        ["fiabilidad"] = (double?)c?["fiabilidad"], ["baja"] = h == null ? null : false, ["asignado1"] = h == null ? null : Hijos(p, (int)h["id"]).Count(),
                        ["asignado2"] = (int?)c?["numContenido"], ["referenciaHerramienta"] = (string)c?["referencia"],
                    });
                }
            }
            return filas;
        }

        // A consumable as the management page reads it (GestionConsumibleItem).
        static JsonObject Gestion(JsonObject p, JsonObject h, int nivel, int idConsumiblePadre)
        {
            var c = Consumible(p, (int)h["idConsumible"]);
            return new JsonObject
            {
                ["idHistorico_Consumibles"] = (int)h["id"], ["nombre"] = (string)c["nombre"], ["tipo"] = Tipo(p, c), ["nSerie"] = (string)h["nSerie"],
                ["idHistorico_ConsumiblesPadre"] = (int?)h["idPadre"] ?? 0, ["tUsado"] = (int)h["tUsado"], ["vidaUtil"] = (int)c["vidaUtil"],
                ["fiabilidad"] = (double)c["fiabilidad"], ["posicion"] = (int?)h["posicion"] ?? 0, ["tieneNserie"] = (bool)c["tieneNserie"],
                ["numContenido"] = (int)c["numContenido"], ["nivel"] = nivel, ["huecoVacio"] = false, ["idComsumible"] = (int)c["id"], ["idComsumiblePadre"] = idConsumiblePadre,
            };
        }
    }
}
