// Stand-in for the plant's data behind its REST server: one JSON tree seeded from seed.json and kept in memory.
// Reads take copies; writes change the tree, so what one screen sends, the next reads.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Http;

namespace FendaFen.Server
{
    public sealed class Plant
    {
        readonly JsonObject data;
        readonly Dictionary<string, JsonObject> sessions = new Dictionary<string, JsonObject>();

        Plant(JsonObject data) => this.data = data;

        public static Plant Load(string path)
        {
            var data = JsonNode.Parse(File.ReadAllText(path)).AsObject();
            Relative(data, DateTime.Now);
            return new Plant(data);
        }

        // Dates that the app compares with now are written in the seed relative to the server's start: "now",
        // "now-2h", "now+1d-30m" (d, h, m) become that moment, as the app's dates are written (yyyy-MM-ddTHH:mm:ss).
        static void Relative(JsonNode node, DateTime now)
        {
            var children = node is JsonObject o ? o.Select(p => p.Value).ToList() : node is JsonArray a ? a.ToList() : new List<JsonNode>();
            foreach (var child in children)
                if (child is JsonValue v && v.TryGetValue(out string text) && Regex.IsMatch(text, @"^now([+-]\d+[dhm])*$"))
                {
                    var moment = now;
                    foreach (Match m in Regex.Matches(text, @"([+-]\d+)([dhm])"))
                        moment += TimeSpan.FromMinutes(int.Parse(m.Groups[1].Value) * (m.Groups[2].Value == "d" ? 1440 : m.Groups[2].Value == "h" ? 60 : 1));
                    v.ReplaceWith(JsonValue.Create(Date(moment)));
                }
                else if (child != null) Relative(child, now);
        }

        // A date as the app's models read it.
        public static string Date(DateTime date) => date.ToString("yyyy-MM-ddTHH:mm:ss");

        // The id that a new entry of a list takes: one more than the largest.
        public static int NextId(JsonArray list) => list.OfType<JsonObject>().Select(e => (int?)e["id"] ?? 0).DefaultIfEmpty(0).Max() + 1;

        public JsonNode Read(Func<JsonObject, JsonNode> query)
        {
            lock (data) return query(data)?.DeepClone();
        }

        public void Write(Action<JsonObject> change)
        {
            lock (data) change(data);
        }

        // The user's data as the app reads it (UserData), with a new token; null when no user has that name and password.
        public JsonObject Authenticate(string name, string password, int idDb)
        {
            lock (data)
            {
                var user = data["usuarios"].AsArray().OfType<JsonObject>().FirstOrDefault(u =>
                    (string)u["NombreDeUsuario"] == name && (string)u["password"] == password && (int)u["IdDb"] == idDb);
                if (user == null) return null;
                string token = Guid.NewGuid().ToString("N");
                sessions[token] = user;
                var answer = (JsonObject)user.DeepClone();
                answer.Remove("password");
                answer["JwtToken"] = token;
                return answer;
            }
        }

        // One entry per machine (FichajesApp/getfichaje): visible where the user may work, active where the user's
        // own shift is open, taken by another where someone else's is.
        public JsonArray Fichajes(JsonObject user)
        {
            lock (data)
            {
                var allowed = ((string)user["idMaquinas"] ?? "").Split(',').Select(id => id.Trim()).ToHashSet();
                var open = data["fichajes"]?.AsArray().OfType<JsonObject>().Where(t => t["fin"] == null).ToList() ?? new List<JsonObject>();
                var list = new JsonArray();
                foreach (var machine in data["maquinas"].AsArray().OfType<JsonObject>())
                {
                    int id = (int)machine["id"];
                    var mine = open.FirstOrDefault(t => (int)t["idMaquina"] == id && (int)t["numOperario"] == (int)user["numOperario"]);
                    var other = open.FirstOrDefault(t => (int)t["idMaquina"] == id && (int)t["numOperario"] != (int)user["numOperario"]);
                    var otherName = other == null ? null : data["usuarios"].AsArray().OfType<JsonObject>()
                        .Where(u => (int)u["numOperario"] == (int)other["numOperario"]).Select(u => (string)u["Nombre"] + " " + (string)u["Apellido1"]).FirstOrDefault();
                    list.Add(new JsonObject
                    {
                        ["id"] = (int?)mine?["id"] ?? 0,
                        ["idMaquina"] = id,
                        ["nombre"] = machine["nombre"]?.DeepClone(),
                        ["imagenMarca"] = machine["imagenMarca"]?.DeepClone(),
                        ["imagenModelo"] = machine["imagenModelo"]?.DeepClone(),
                        ["activo"] = mine != null,
                        ["activoOtro"] = other != null,
                        ["operario"] = otherName,
                        ["turnoOcupadoPor"] = otherName,
                        ["nota"] = machine["nota"]?.DeepClone(),
                        ["visible"] = allowed.Contains(id.ToString()),
                        ["puestoOffline"] = machine["puestoOffline"]?.DeepClone() ?? false,
                        ["horaServidor"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                        ["distribuirTiempoPreparacion"] = machine["distribuirTiempoPreparacion"]?.DeepClone() ?? false,
                        ["distribuirTiempoOperacion"] = machine["distribuirTiempoOperacion"]?.DeepClone() ?? false,
                        ["justificar_paradas_app"] = machine["justificar_paradas_app"]?.DeepClone() ?? false,
                    });
                }
                return list;
            }
        }

        // The user whose token the call carries (Authorization: Bearer), if any.
        public JsonObject UserOf(HttpRequest request)
        {
            string header = request.Headers.Authorization.ToString();
            lock (data) return header.StartsWith("Bearer ") && sessions.TryGetValue(header.Substring(7), out var user) ? user : null;
        }
    }

    // Lookups over the plant's tree that the controllers share.
    public static class PlantData
    {
        public static JsonObject Maquina(this JsonObject plant, int id)
            => plant["maquinas"].AsArray().OfType<JsonObject>().FirstOrDefault(m => (int)m["id"] == id);

        public static JsonObject Usuario(this JsonObject plant, int numOperario)
            => plant["usuarios"].AsArray().OfType<JsonObject>().FirstOrDefault(u => (int)u["numOperario"] == numOperario);

        // "Nombre Apellido1", as the app shows an operator.
        public static string NombreOperario(this JsonObject plant, int numOperario)
            => plant.Usuario(numOperario) is JsonObject u ? (string)u["Nombre"] + " " + (string)u["Apellido1"] : null;
    
        public static IEnumerable<JsonObject> List(this JsonObject plant, string name)
            => plant[name]?.AsArray().OfType<JsonObject>() ?? Enumerable.Empty<JsonObject>();

        // Whether a machine is active on a device: those it saved, all until it saves some.
        public static bool Activa(this JsonObject plant, string dispositivo, int idMaquina)
            => !(plant["dispositivos"]?[dispositivo] is JsonNode guardadas) || ((string)guardadas).Split(',').Contains(idMaquina.ToString());

        // The process (state) that is open on the machine now, and the operation running on it, if any.
        public static JsonObject ProcesoActual(this JsonObject plant, int idMaquina)
            => plant.List("historicoProcesos").LastOrDefault(h => (int)h["idMaquina"] == idMaquina && h["fin"] == null);

        public static JsonObject OperacionActual(this JsonObject plant, int idMaquina)
            => plant.List("historicoOperaciones").LastOrDefault(h => (int)h["idMaquina"] == idMaquina && h["fin"] == null);

        // The process that ended last on the machine (by its end: the list is not in time order).
        public static JsonObject ProcesoAnterior(this JsonObject plant, int idMaquina)
            => plant.List("historicoProcesos").Where(h => (int)h["idMaquina"] == idMaquina && h["fin"] != null).OrderBy(h => (string)h["fin"], StringComparer.Ordinal).LastOrDefault();

        internal static readonly string[] estados = { "", "Ejecucion", "Parada", "Preparacion", "Mantenimiento", "Otro", "Alarma", "Alarma", "Apagada" };
        static readonly string[] imagenes = { "", "estadoejecucion.png", "estadoparada.png", "estadopreparacion.png", "estadomantenimiento.png", "estadoapagada.png", "estadoalarma.png", "estadoalarma.png", "estadoapagada.png" };
        static readonly string[] graficos = { "", "ejecucion", "parada", "preparacion", "mantenimiento", "apagado", "alarma", "alarma", "apagado" };

        // The name of a kind of process (state).
        public static string Estado(int tipo) => tipo > 0 && tipo < estados.Length ? estados[tipo] : "";

        // A machine as the app's MaquinaData reads it: the machine, its state now, and the operation, work order and
        // quantities of what runs on it.
        public static JsonObject DatosMaquina(this JsonObject plant, int idMaquina)
        {
            var maquina = plant.Maquina(idMaquina);
            var datos = (JsonObject)maquina.DeepClone();
            var proceso = plant.ProcesoActual(idMaquina);
            int tipo = (int?)proceso?["idProcesos_Tipo"] ?? 8;
            datos["activa"] = true;
            datos["horaServidor"] = Plant.Date(DateTime.Now);
            datos["idProceso"] = (int?)proceso?["id"] ?? 0;
            datos["idProcesos_Tipo"] = tipo;
            datos["inicioPrograma"] = (string)proceso?["inicio"] ?? Plant.Date(DateTime.Now);
            datos["estadoNombre"] = estados[tipo];
            datos["imagenestado"] = imagenes[tipo];
            datos[graficos[tipo] + "ChartVisible"] = true;
            datos["idProcesos_tipoAnterior"] = (int?)plant.ProcesoAnterior(idMaquina)?["idProcesos_Tipo"] ?? 0;
            datos["sinJustificar"] = plant.List("historicoProcesos").Any(h => (int)h["idMaquina"] == idMaquina && (int)h["idProcesos_Tipo"] == 2 && (bool?)h["justificado"] == false);
            foreach (var permiso in new[] { "asignarOperaciones_hmi", "preparacion_hmi", "calidad_hmi", "perdidas_hmi", "camara_hmi", "gestorDocumental_hmi",
                "planificado_hmi", "mantenimiento_hmi", "herramientas_hmi", "cabezal_hmi", "cambioPlaca_hmi", "roturaHerramienta_hmi", "observaciones_hmi" })
                datos[permiso] ??= true;
            var historico = plant.OperacionActual(idMaquina);
            var operacion = historico == null ? null : plant.List("operaciones").FirstOrDefault(o => (int)o["id"] == (int)historico["idOperacion"]);
            var of = operacion == null ? null : plant.List("ofs").FirstOrDefault(o => (int)o["id"] == (int)operacion["idOF"]);
            datos["hasOperacion"] = operacion != null;
            datos["_OF"] = (string)of?["numero"] ?? "-";
            datos["Cliente"] = (string)of?["cliente"] ?? "";
            datos["Pieza"] = (string)of?["pieza"] ?? "";
            datos["idPieza"] = (int?)of?["idPieza"] ?? 0;
            datos["referenciaPieza"] = (string)of?["referenciaPieza"] ?? "";
            datos["numeroPlano"] = (string)of?["numeroPlano"] ?? "";
            datos["Parte"] = (string)of?["parte"] ?? "";
            datos["Operacion"] = (string)operacion?["nombre"] ?? "-";
            datos["secuencia"] = (string)operacion?["secuencia"] ?? "";
            datos["idOperacion"] = (int?)operacion?["id"] ?? 0;
            datos["idOperacion_Tipo"] = (int?)operacion?["idOperacion_Tipo"] ?? 0;
            // The work order's next operation by sequence, after the one running (0: none).
            datos["existeSiguiente"] = (int?)plant.List("operaciones").Where(o => operacion != null && (int)o["idOF"] == (int)operacion["idOF"]
                && string.CompareOrdinal((string)o["secuencia"], (string)operacion["secuencia"]) > 0).OrderBy(o => (string)o["secuencia"]).FirstOrDefault()?["id"] ?? 0;
            datos["idHistoricoOperaciones"] = (int?)historico?["id"] ?? 0;
            datos["Operario"] = historico == null ? "" : plant.NombreOperario((int)historico["numOperario"]) ?? "";
            datos["idOperario"] = (int?)historico?["numOperario"] ?? 0;
            datos["observaciones"] = (string)operacion?["observaciones"] ?? "-";
            datos["nombrePrograma"] = (string)maquina["programa"] ?? "-";
            datos["hechasCantidad"] = historico == null ? "" : (int?)historico["hechas"] + "/" + (int?)operacion?["cantidad"];
            datos["labelNumeroSerieHP"] = (string)historico?["nSerie"] ?? "";
            datos["hayFotoOperacion"] = historico != null && plant.List("imagenesOperacion").Any(i => (int)i["idHistoricoOperaciones"] == (int)historico["id"]);
            var corridas = historico == null ? new List<JsonObject>() : plant.List("historicoOperaciones").Where(h => (int)h["idOperacion"] == (int)historico["idOperacion"]).ToList();
            datos["contadorManualTotal"] = corridas.Sum(h => (int?)h["hechas"] ?? 0);
            datos["contadorAutomaticoTotal"] = corridas.Sum(h => (int?)h["contadorAutomatico"] ?? (int?)h["hechas"] ?? 0);
            datos["cantidad"] = (int?)operacion?["cantidad"] ?? 0;
            datos["hechas"] = (int?)historico?["hechas"] ?? 0;
            datos["piezasAchatarradas"] = (int?)historico?["achatarradas"] ?? 0;
            datos["numeroSerieHP"] = string.IsNullOrEmpty((string)historico?["nSerie"]) ? "-" : (string)historico["nSerie"]; // "-": no serial number, as the app compares it
            datos["numSerie"] = (string)historico?["nSerie"] ?? "";
            datos["idHistorico_piezas"] = (int?)historico?["id"] ?? 0;
            datos["coladaHP"] = (string)historico?["colada"] ?? "";
            datos["loteHP"] = (string)historico?["lote"] ?? "";
            var mantenimiento = plant.List("historicoMantenimientos").LastOrDefault(h => (int)h["idMaquina"] == idMaquina && h["fin"] == null);
            datos["idMantenimiento"] = (int?)mantenimiento?["idMantenimiento"] ?? 0;
            datos["textoMantenimiento"] = (string)plant.List("mantenimientos").FirstOrDefault(m => (int)m["id"] == (int)datos["idMantenimiento"])?["nombre"] ?? "";
            int segundos = (int?)operacion?["tiempoEstimado"] ?? 0;
            datos["tiempoEstimadoSegundos"] = segundos * ((int?)operacion?["cantidad"] ?? 0);
            datos["tiempoEstimado"] = TimeSpan.FromSeconds(segundos).ToString(@"hh\:mm\:ss");
            foreach (var pide in new[] { "solicitar_N_Serie", "solicitar_Colada", "solicitar_Lote" })
                datos[pide] = (bool?)operacion?[pide] ?? false;
            datos["idRuta"] = (int?)of?["id"] ?? 0;
            datos["sugerirPiezas"] = (bool?)plant["configuracion"]?["sugerirPiezasTerminadas"] ?? false;
            datos["ordenOperacion"] = int.TryParse((string)operacion?["secuencia"], out int orden) ? orden : -1;
            datos["idOperacionManual"] = (int?)historico?["idOperacionManual"] ?? 0;
            datos["fechaIni"] = (string)proceso?["inicio"] ?? Plant.Date(DateTime.Now);
            return datos;
        }
    }
}
