// The plant server's replacement: Validador/* (the validator: a machine's processes of a day, as a supervisor reviews,
// corrects and validates them) and the serial numbers it offers.
using System;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using static FendaFen.Server.PlantServer;

namespace FendaFen.Server
{
    public static class Validador
    {
        public static void Map(WebApplication app, Plant plant)
        {
            // The machine's processes that touch the day asked, with their run's work order, part and operation.
            app.MapPost("/Validador/GetValidadorXam", (JsonObject r) => Json(plant.Read(p =>
            {
                var dia = DateTime.Parse((string)r["Fecha"]).Date;
                string[] tipos = { "", (string)r["SEjecucion"], (string)r["SParada"], (string)r["SPreparacion"], (string)r["SMantenimiento"], "", (string)r["SAlarma"], (string)r["SAlarma"], (string)r["SApagada"] };
                var procesos = p.List("historicoProcesos").Where(h => (int)h["idMaquina"] == (int)r["IdMaquina"]
                    && DateTime.Parse((string)h["inicio"]) < dia.AddDays(1) && (h["fin"] == null || DateTime.Parse((string)h["fin"]) >= dia)).ToList();
                return new JsonObject { ["data"] = Calidad.Array(procesos.Select((h, i) => Fila(p, h, i + 1, tipos))) };
            })));
            // The rows the supervisor saved (validated or not) change the processes: state, loss, operation, operator, times.
            app.MapPost("/Validador/Update", (JsonObject r) => Calidad.Escribir(plant, p => r["dt"].AsArray().OfType<JsonObject>().Count(f =>
            {
                var h = p.List("historicoProcesos").FirstOrDefault(x => (int)x["id"] == (int)f["iDhistorico"]);
                if (h == null) return false;
                h["idProcesos_Tipo"] = (int)f["idProcesos_Tipo"];
                h["inicio"] = Calidad.Fecha(f["fechaini"]);
                if (h["fin"] != null) h["fin"] = Calidad.Fecha(f["fechafin"]);
                foreach (var campo in new[] { "idPerdida", "observacion", "descripcion" }) h[campo] = f[campo]?.DeepClone();
                h["idOperacion"] = (int?)f["idCamprint_programa"] > 0 ? (int)f["idCamprint_programa"] : null;
                h["numOperario"] = (int?)f["idOperario"] > 0 ? (int)f["idOperario"] : null;
                h["validado"] = (bool?)r["validado"] == true;
                return true;
            })));
            // The serial numbers of the parts, with the work order and run that made each, if any.
            app.MapPost("/Validador/Get_piezas_Nserie_SinParte", () => Json(plant.Read(p => Calidad.Array(p.List("numerosSerie").Select((n, i) =>
            {
                var of = p.List("ofs").FirstOrDefault(o => (int)o["idParte"] == (int)n["idParte"]);
                var run = p.List("historicoOperaciones").LastOrDefault(h => (string)h["nSerie"] == (string)n["numeroSerie"]);
                return new JsonObject { ["rn"] = i + 1, ["idOF"] = (int?)of?["id"] ?? 0, ["idPieza"] = ((int?)of?["idPieza"] ?? 0).ToString(), ["idParte"] = (int)n["idParte"],
                    ["idHP"] = (int?)run?["id"] ?? 0, ["idPans"] = (int)n["id"], ["nSerie"] = n["numeroSerie"]?.DeepClone() };
            })))));
        }

        // A process as the validator's row (ItemValidador): the run's operation unless the supervisor set another.
        static JsonObject Fila(JsonObject p, JsonObject h, int fila, string[] tipos)
        {
            var run = p.List("historicoOperaciones").FirstOrDefault(x => (int)x["id"] == (int)h["idHistoricoOperaciones"]);
            int? idOperacion = h.ContainsKey("idOperacion") ? (int?)h["idOperacion"] : (int?)run?["idOperacion"];
            var o = p.List("operaciones").FirstOrDefault(x => (int)x["id"] == idOperacion);
            var of = o == null ? null : p.List("ofs").First(x => (int)x["id"] == (int)o["idOF"]);
            int? numOperario = h.ContainsKey("numOperario") ? (int?)h["numOperario"] : (int?)run?["numOperario"];
            DateTime inicio = DateTime.Parse((string)h["inicio"]), fin = h["fin"] == null ? DateTime.Now : DateTime.Parse((string)h["fin"]);
            var perdida = p.List("diccionarioPerdidas").SelectMany(g => g["perdidas"].AsArray().OfType<JsonObject>()).FirstOrDefault(x => (int)x["id"] == ((int?)h["idPerdida"] ?? 0));
            int tipo = (int)h["idProcesos_Tipo"];
            return new JsonObject
            {
                ["numFila"] = fila, ["iDhistorico"] = (int)h["id"], ["idHO"] = (int?)run?["id"] ?? 0, ["idProcesos_Tipo"] = tipo, ["procesos_Tipo"] = tipo < tipos.Length ? tipos[tipo] : "",
                ["idCamprint_proyecto"] = (int?)of?["id"] ?? -1, ["refOF"] = (string)of?["numero"] ?? "", ["cliente"] = (string)of?["cliente"] ?? "",
                ["idCamprint_pieza"] = (int?)of?["idPieza"] ?? -1, ["pieza"] = (string)of?["pieza"] ?? "", ["refPieza"] = (string)of?["referenciaPieza"] ?? "",
                ["idCamprint_parte"] = (int?)of?["idParte"] ?? -1, ["parte"] = (string)of?["parte"] ?? "", ["idCamprint_programa"] = (int?)o?["id"] ?? -1, ["programa"] = (string)o?["nombre"] ?? "",
                ["fechaini"] = Plant.Date(inicio), ["fechafin"] = Plant.Date(fin), ["horaIni"] = inicio.ToString("HH:mm"), ["horaFin"] = h["fin"] == null ? "" : fin.ToString("HH:mm"),
                ["tiemporeal"] = (int)(fin - inicio).TotalSeconds, ["tiempoRealHH"] = (fin - inicio).ToString(@"hh\:mm\:ss"),
                ["idOperario"] = numOperario ?? 0, ["operario"] = numOperario == null ? "" : p.NombreOperario(numOperario.Value) ?? "",
                ["idPerdida"] = (int?)perdida?["id"] ?? 0, ["perdida"] = (string)perdida?["nombre"] ?? "", ["observacion"] = (string)h["observacion"] ?? "", ["descripcion"] = (string)h["descripcion"] ?? "",
                ["numeroSerie"] = (string)run?["nSerie"] ?? "", ["validado"] = (bool?)h["validado"] == true, ["cantidadParte"] = 1,
            };
        }
    }
}
