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

        public JsonObject UserOf(string token)
        {
            lock (data) return sessions.TryGetValue(token, out var user) ? user : null;
        }
    }
}
