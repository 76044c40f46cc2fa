// Stand-in for the plant's data behind its REST server: one JSON tree seeded from seed.json and kept in memory.
// Reads take copies; writes change the tree, so what one screen sends, the next reads.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;

namespace FendaFen.Server
{
    public sealed class Plant
    {
        readonly JsonObject data;
        readonly Dictionary<string, JsonObject> sessions = new Dictionary<string, JsonObject>();

        Plant(JsonObject data) => this.data = data;

        public static Plant Load(string path) => new Plant(JsonNode.Parse(File.ReadAllText(path)).AsObject());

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
                var open = data["turnos"]?.AsArray().OfType<JsonObject>().Where(t => t["fin"] == null).ToList() ?? new List<JsonObject>();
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

        public JsonObject UserOf(string token)
        {
            lock (data) return sessions.TryGetValue(token, out var user) ? user : null;
        }
    }
}
