// The plant server's replacement: Bonos/* (a machine's processes as the losses page lists them), and the lookups of
// losses and loss types that Perdidas/* and XamarinPerdidas/* share.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using static FendaFen.Server.PlantServer;

namespace FendaFen.Server
{
    public static class Bonos
    {
        public static void Map(WebApplication app, Plant plant)
        {
            // HMI and installations: the pieces made, scrapped and set apart that were assigned to the processes sent
            // (idsHP "3,4"), each with its process's span.
            app.MapPost("/Bonos/getCantidadesByIdHo", (JsonObject body) => Json(plant.Read(p =>
            {
                var ids = ((string)body["idsHP"] ?? "").Split(',', ';').Where(i => i.Length > 0).Select(int.Parse).ToList();
                return new JsonArray(p.List("cantidadesProcesos").Where(c => ids.Contains((int)c["idHistoricoProcesos"])).Select(c =>
                {
                    var cantidad = (JsonObject)c.DeepClone();
                    var proceso = p.List("historicoProcesos").First(h => (int)h["id"] == (int)c["idHistoricoProcesos"]);
                    cantidad["fechaini"] = proceso["inicio"]?.DeepClone();
                    cantidad["fechafin"] = (string)proceso["fin"] ?? Plant.Date(DateTime.Now);
                    cantidad["nombreMaquina"] = p.Maquina((int)c["idMaquina"])["nombre"]?.DeepClone();
                    cantidad["nombreOperario"] = p.NombreOperario((int)c["idOperario"]);
                    return (JsonNode)cantidad;
                }).ToArray());
            })));
            // Losses and stops
            // The processes of the machines asked (idsMaquina "1,2"; "-1" every machine) since the date sent, and those
            // still to justify.
            app.MapPost("/Bonos/Get_bonos_agrupados_general", (JsonObject body) => Json(plant.Read(p =>
            {
                var ids = ((string)body["idsMaquina"] ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToList();
                if (ids.Contains(-1)) ids = p.List("maquinas").Select(m => (int)m["id"]).ToList();
                return new JsonObject { ["data"] = Filas(p, ids, DateTime.TryParse((string)body["fecha"], out var fecha) ? fecha : DateTime.MinValue) };
            })));
        }

        static DateTime Fin(JsonObject h) => h["fin"] == null ? DateTime.Now : DateTime.Parse((string)h["fin"]);

        // A stop still to justify: not justified and at least as long as the plant's TiempoParada (minutes).
        static bool Justificar(JsonObject p, JsonObject h)
            => (bool?)h["justificado"] == false && (Fin(h) - DateTime.Parse((string)h["inicio"])).TotalMinutes >= ((int?)p["configuracion"]?["TiempoParada"] ?? 0);

        // The rows of the losses page, newest first: the machines' processes that end after "desde" or are still to
        // justify, one row for consecutive processes of the same state, operation and justification ("id" "3;12").
        public static JsonArray Filas(JsonObject p, IEnumerable<int> maquinas, DateTime desde)
        {
            var filas = new JsonArray();
            foreach (int idMaquina in maquinas)
            {
                var maquina = p.Maquina(idMaquina);
                if (maquina == null) continue;
                JsonObject fila = null;
                foreach (var h in p.List("historicoProcesos").Where(h => (int)h["idMaquina"] == idMaquina).OrderBy(h => DateTime.Parse((string)h["inicio"])))
                {
                    bool justificar = Justificar(p, h);
                    if (Fin(h) < desde && !justificar) { fila = null; continue; }
                    var historico = p.List("historicoOperaciones").FirstOrDefault(o => (int)o["id"] == (int)h["idHistoricoOperaciones"]);
                    var operacion = historico == null ? null : p.List("operaciones").FirstOrDefault(o => (int)o["id"] == (int)historico["idOperacion"]);
                    var of = operacion == null ? null : p.List("ofs").FirstOrDefault(o => (int)o["id"] == (int)operacion["idOF"]);
                    var tipo = p.List("tiposObservaciones").FirstOrDefault(t => (int)t["id"] == ((int?)h["idObservacion"] ?? 0));
                    string descripcion = ((string)tipo?["titulo"] ?? "") + (string.IsNullOrEmpty((string)h["observacion"]) ? "" : ": " + (string)h["observacion"]);
                    int segundos = (int)(Fin(h) - DateTime.Parse((string)h["inicio"])).TotalSeconds;
                    if (fila != null && (int)fila["idTipoProceso"] == (int)h["idProcesos_Tipo"] && (int)fila["idHO"] == (int)h["idHistoricoOperaciones"]
                        && (bool)fila["justificar"] == justificar && (string)fila["descripcion"] == descripcion)
                    {
                        fila["id"] = (string)fila["id"] + ";" + (int)h["id"];
                        fila["fechafin"] = Plant.Date(Fin(h));
                        fila["tiemporeal"] = (int)fila["tiemporeal"] + segundos;
                        continue;
                    }
                    fila = new JsonObject
                    {
                        ["id"] = ((int)h["id"]).ToString(), ["idMaquina"] = idMaquina, ["nombre_Maquina"] = maquina["nombre"]?.DeepClone(),
                        ["tipoproceso"] = PlantData.estados[(int)h["idProcesos_Tipo"]], ["idTipoProceso"] = h["idProcesos_Tipo"]?.DeepClone(),
                        ["idProcesos_Tipo"] = h["idProcesos_Tipo"]?.DeepClone(), ["justificar"] = justificar, ["descripcion"] = descripcion,
                        ["idTipoPerdida"] = (int?)tipo?["idTipoPerdida"] ?? -1, ["fechaini"] = h["inicio"]?.DeepClone(), ["fechafin"] = Plant.Date(Fin(h)),
                        ["tiemporeal"] = segundos, ["refOF"] = (string)of?["numero"] ?? "", ["numeroPlano"] = (string)of?["numeroPlano"] ?? "",
                        ["parte"] = (string)of?["parte"] ?? "", ["nombrePrograma"] = "", ["colada"] = (string)historico?["colada"] ?? "",
                        ["lote"] = (string)historico?["lote"] ?? "", ["nSerie"] = (string)historico?["nSerie"] ?? "",
                        ["idOperacion"] = (int?)operacion?["id"] ?? -1, ["ordenOperacion"] = int.TryParse((string)operacion?["secuencia"], out int orden) ? orden : -1,
                        ["idHO"] = h["idHistoricoOperaciones"]?.DeepClone(), ["puestoOffline"] = maquina["puestoOffline"]?.DeepClone() ?? false,
                        ["multipuesto"] = maquina["multipuesto"]?.DeepClone() ?? false, ["escaneoPegatina_hmi"] = maquina["escaneoPegatina_hmi"]?.DeepClone() ?? false,
                    };
                    filas.Insert(0, fila);
                }
            }
            return filas;
        }

        // The loss types of one level (0 groups, 1 their parents, 2 the types) that pass the filter, as the app's
        // ItemObservacionesTipo reads them; tieneSubtipos when a type of the next level hangs from them.
        public static JsonObject Tipos(JsonObject p, int nivel, Func<JsonObject, bool> filtro)
        {
            var tipos = p.List("tiposObservaciones").ToList();
            return new JsonObject
            {
                ["data"] = new JsonArray(tipos.Where(t => (int)t["nivel"] == nivel && filtro(t)).Select(t => (JsonNode)new JsonObject
                {
                    ["id"] = ((int)t["id"]).ToString(), ["idTipoPerdida"] = ((int?)t["idTipoPerdida"] ?? 0).ToString(), ["titulo"] = t["titulo"]?.DeepClone(),
                    ["descripcion"] = t["descripcion"]?.DeepClone(), ["requiereExplicacion"] = (int?)t["requiereExplicacion"] ?? 0,
                    ["tieneSubtipos"] = tipos.Any(h => (int)h["idSuperior"] == (int)t["id"]), ["idSuperior"] = t["idSuperior"]?.DeepClone(),
                    ["solicitarOF"] = t["solicitarOF"]?.DeepClone() ?? false, ["solicitarOperacion"] = t["solicitarOperacion"]?.DeepClone() ?? false,
                }).ToArray()),
            };
        }

        // The types of a level linked to a machine; the groups only where the plant uses groups of losses.
        public static JsonObject TiposDeMaquina(JsonObject p, int nivel, int idMaquina)
            => Tipos(p, nivel, t => (nivel > 0 || (bool?)p["configuracion"]?["UsaGruposDePerdidas"] == true) && t["maquinas"].AsArray().Any(m => (int)m == idMaquina));

        // Justifies processes (ids "3;12;" or "3,12") with a loss type and its explanation.
        public static void Justificar(JsonObject p, string ids, int idTipo, string observacion)
        {
            var lista = ids.Split(';', ',').Where(i => i.Length > 0).Select(int.Parse).ToList();
            foreach (var h in p.List("historicoProcesos").Where(h => lista.Contains((int)h["id"])))
            {
                h["justificado"] = true;
                h["idObservacion"] = idTipo;
                h["observacion"] = observacion ?? "";
            }
        }
    }
}
