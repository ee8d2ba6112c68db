// Ersatz für das Spiel-Backend (sc_auth_url): Spielstand, Skills, Missionen, Sektoren,
// Tutorial-Schritte, Feedback und Bug Reports; Spieler nach Bearer-Token aus seed.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace StandIn.Servers
{
    sealed class Backend
    {
        internal static readonly JsonSerializerOptions Out = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        sealed class Player
        {
            public JsonObject Load;
            public JsonArray Skills;
            public HashSet<int> Done = new HashSet<int>();
            public Dictionary<(int, int), int> Progress = new Dictionary<(int, int), int>();
        }

        readonly object _lock = new object();
        readonly Dictionary<string, Player> _players = new Dictionary<string, Player>();
        readonly JsonArray _missions, _sectors, _steps;
        public readonly List<string> Saves = new List<string>(), Feedback = new List<string>(), BugReports = new List<string>();

        public Backend(JsonObject seed)
        {
            foreach (var (token, node) in seed["players"].AsObject())
            {
                var p = new Player { Load = node["load"].DeepClone().AsObject(), Skills = node["skills"].DeepClone().AsArray() };
                foreach (var skill in p.Skills.Select(s => s.AsObject()))
                    if (skill.Remove("trainingSecondsLeft", out var left))
                        skill["trainingFinishesAt"] = DateTime.UtcNow.AddSeconds(left.GetValue<double>()).ToString("o");
                foreach (var id in node["completedMissions"]?.AsArray() ?? new JsonArray()) p.Done.Add(id.GetValue<int>());
                foreach (var pr in node["missionProgress"]?.AsArray() ?? new JsonArray()) p.Progress[((int)pr["missionId"], (int)pr["objectiveId"])] = (int)pr["progress"];
                _players[token] = p;
            }
            _missions = seed["missions"].AsArray();
            _sectors = seed["sectors"].AsArray();
            _steps = seed["tutorialSteps"].AsArray();
        }

        /// <summary>Chat-Identität (userId, username) zu einem Token, null wenn unbekannt.</summary>
        public (int, string)? User(string token)
        {
            lock (_lock)
                return token != null && _players.TryGetValue(token, out var p)
                    ? ((int)p.Load["userId"], (string)p.Load["username"]) : null;
        }

        public void Map(WebApplication app)
        {
            app.MapGet("/api/player/load", (HttpContext c) => WithPlayer(c, p => LoadOf(p).ToJsonString(Out)));
            app.MapPost("/api/player/save", async (HttpContext c) =>
            {
                string body = await Body(c);
                return WithPlayer(c, p => { ApplySave(p, JsonNode.Parse(body).AsObject()); Saves.Add(body); return "{\"ok\":true}"; });
            });
            app.MapGet("/api/skills", (HttpContext c) => WithPlayer(c, p => new JsonObject { ["skills"] = p.Skills.DeepClone() }.ToJsonString(Out)));
            app.MapGet("/api/missions/active", (HttpContext c) => WithPlayer(c, p => new JsonObject { ["missions"] = ActiveMissions(p) }.ToJsonString(Out)));
            app.MapPost("/api/missions/progress", async (HttpContext c) =>
            {
                string body = await Body(c);
                return WithPlayer(c, p => Progress(p, JsonNode.Parse(body).AsObject()));
            });
            app.MapGet("/api/sectors", () => Results.Text(new JsonObject { ["sectors"] = _sectors.DeepClone() }.ToJsonString(Out), "application/json"));
            app.MapGet("/api/tutorial/steps", () => Results.Text(new JsonObject { ["steps"] = _steps.DeepClone() }.ToJsonString(Out), "application/json"));
            app.MapPost("/api/feedback", async Task<IResult> (HttpContext c) => await Store(c, Feedback));
            app.MapPost("/api/bugreport", async Task<IResult> (HttpContext c) => await Store(c, BugReports));
        }

        static async Task<string> Body(HttpContext c)
        {
            using var reader = new StreamReader(c.Request.Body);
            return await reader.ReadToEndAsync();
        }

        // Unbekanntes Token: 401; kaputtes JSON: 400; eine Antwort null: 404.
        IResult WithPlayer(HttpContext c, Func<Player, string> handle)
        {
            string auth = c.Request.Headers.Authorization.ToString();
            string token = auth.StartsWith("Bearer ") ? auth.Substring(7) : null;
            lock (_lock)
            {
                if (token == null || !_players.TryGetValue(token, out var p)) return Results.StatusCode(401);
                try
                {
                    string json = handle(p);
                    return json == null ? Results.NotFound() : Results.Text(json, "application/json");
                }
                catch (Exception e) when (e is JsonException || e is InvalidOperationException || e is FormatException || e is NullReferenceException)
                {
                    return Results.BadRequest();
                }
            }
        }

        async Task<IResult> Store(HttpContext c, List<string> into)
        {
            string body = await Body(c);
            if (string.IsNullOrWhiteSpace(body)) return Results.BadRequest();
            lock (_lock) into.Add(body);
            return Results.Text("{\"ok\":true}", "application/json");
        }

        // Der Save schreibt Sektor, Position, Hülle/Energie, Munition je Slot und die Fracht zurück.
        static void ApplySave(Player p, JsonObject save)
        {
            var load = p.Load;
            load["lastSectorId"] = (string)save["sectorKey"];
            foreach (var key in new[] { "posX", "posY", "posZ", "rotY" })
                if (save[key] != null) load[key] = save[key].DeepClone();
            if (load["activeShip"] is JsonObject ship)
            {
                if (save["hullCurrent"] != null) ship["hullCurrent"] = save["hullCurrent"].DeepClone();
                if (save["energyCurrent"] != null) ship["energyCurrent"] = save["energyCurrent"].DeepClone();
            }
            foreach (var w in save["weapons"]?.AsArray() ?? new JsonArray())
            {
                var slot = load["weapons"]?.AsArray().FirstOrDefault(x => (int)x["slotIndex"] == (int)w["slotIndex"]);
                if (slot != null) slot["ammoCurrent"] = (int)w["ammoCurrent"];
            }
            if (save["cargo"] is JsonArray cargo)
            {
                var old = load["cargo"]?.AsArray();
                load["cargo"] = new JsonArray(cargo.Select(c => (JsonNode)new JsonObject
                {
                    ["mineralId"] = (int)c["mineralId"],
                    ["quantity"] = (int)c["quantity"],
                    ["mineralName"] = (string)old?.FirstOrDefault(o => (int)o["mineralId"] == (int)c["mineralId"])?["mineralName"] ?? ""
                }).ToArray());
            }
        }

        // Spielstand mit quests (je aktive Mission; playerMissionId = userId * 1000 + missionId, Fortschritt =
        // erledigte Objectives / Anzahl, Beschreibung des aktuellen) und tutorialDone (alle "tutorial"-Missionen erledigt).
        JsonObject LoadOf(Player p)
        {
            var load = p.Load.DeepClone().AsObject();
            load["quests"] = new JsonArray(ActiveMissions(p).Select(m =>
            {
                var objectives = m["objectives"].AsArray();
                var open = objectives.Where(o => (int)o["progress"] < (int)o["target_count"]).OrderBy(o => (int)o["step_order"]).ToList();
                return (JsonNode)new JsonObject
                {
                    ["playerMissionId"] = (int)p.Load["userId"] * 1000 + (int)m["id"], ["missionId"] = (int)m["id"], ["title"] = (string)m["name"],
                    ["description"] = (string)open[0]["description"], ["currentProgress"] = objectives.Count - open.Count, ["requiredProgress"] = objectives.Count
                };
            }).ToArray());
            load["tutorialDone"] = _missions.Where(m => (string)m["mission_type"] == "tutorial").All(m => p.Done.Contains((int)m["id"]));
            return load;
        }

        // Aktiv: nicht erledigt und die Vorgänger-Mission ("after") erledigt; progress je Spieler.
        JsonArray ActiveMissions(Player p)
        {
            var list = new JsonArray();
            foreach (var m in _missions)
            {
                int id = (int)m["id"];
                if (p.Done.Contains(id) || (m["after"] != null && !p.Done.Contains((int)m["after"]))) continue;
                var copy = m.DeepClone().AsObject();
                copy.Remove("after");
                foreach (var o in copy["objectives"].AsArray())
                    o["progress"] = p.Progress.GetValueOrDefault((id, (int)o["id"]));
                list.Add(copy);
            }
            return list;
        }

        // Objective fertig bei target_count; Mission fertig (verlässt die aktive Liste), wenn alle es sind.
        string Progress(Player p, JsonObject body)
        {
            int missionId = (int)body["missionId"], objectiveId = (int)body["objectiveId"], progress = (int)body["progress"];
            var mission = ActiveMissions(p).FirstOrDefault(m => (int)m["id"] == missionId);
            var objective = mission?["objectives"].AsArray().FirstOrDefault(o => (int)o["id"] == objectiveId);
            if (objective == null) return null;
            p.Progress[(missionId, objectiveId)] = Math.Clamp(progress, 0, (int)objective["target_count"]);
            bool done = mission["objectives"].AsArray().All(o =>
                p.Progress.GetValueOrDefault((missionId, (int)o["id"])) >= (int)o["target_count"]);
            if (done) p.Done.Add(missionId);
            return "{\"ok\":true,\"missionCompleted\":" + (done ? "true" : "false") + "}";
        }
    }
}
