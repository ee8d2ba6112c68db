/*
 * Syncs the player's progress between GameSession and the backend over token-authorized HTTP.
 * SaveAsync turns session fields into a hand-built JSON body and posts it through PostAsync.
 * LoadAsync fetches the stored state, copies it into the session, marks it loaded and then chains
 * LoadSkillsAsync. Every request sends the session token as a bearer header against BaseUrl and
 * yields until the request completes. SaveAsync refuses to run until IsLoaded is set, so a save
 * only follows a successful load.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Threading.Tasks;
using BrasaVia.Core;

namespace BrasaVia.Managers
{
    /// <summary>
    /// Speichert und lädt den Spielerfortschritt auf dem Backend.
    /// </summary>
    public static class ServerManager
    {
        /// <summary>
        /// Read on every access, so a URL stored under the "sc_auth_url" preference takes effect
        /// for the next request without a restart; without that key the built-in default is used.
        /// </summary>
        internal static string BaseUrl
        {
            get
            {
                const string defaultUrl = "https://auth.backend.example";
                return UnityEngine.PlayerPrefs.GetString("sc_auth_url", defaultUrl);
            }
        }


        // ──────────────────────────────────────────────────────────────────
        // Save / Load
        // ──────────────────────────────────────────────────────────────────

        /// <summary>Schreibt den aktuellen Spielstand auf den Server.</summary>
        public static async Task<bool> SaveAsync()
        {
            var gs = GameSession.Instance;
            // Without a session, token or loaded game nothing is sent, and false is returned.
            if (gs == null || string.IsNullOrEmpty(gs.Token) || !gs.IsLoaded) return false;

            // Only slot index and current ammo are sent per weapon; names, types and maximums are
            // filled in by LoadAsync instead.
            var weaponsJson = new List<string>();
            foreach (var w in gs.EquippedWeapons)
                weaponsJson.Add($"{{\"slotIndex\":{w.SlotIndex},\"ammoCurrent\":{w.AmmoCurrent}}}");

            // Cargo goes out as one object per dictionary entry, so a session holding {3: 40}
            // becomes [{"mineralId":3,"quantity":40}].
            var cargoJson = new List<string>();
            foreach (var kv in gs.ShipCargo)
                cargoJson.Add($"{{\"mineralId\":{kv.Key},\"quantity\":{kv.Value}}}");

            // The saved position is whatever LastPosition holds at this moment; StatTracker
            // refreshes it from the ship transform before saving.
            var pos = gs.LastPosition;
            // Invariant culture with the round-trip format keeps a dot as the decimal separator on
            // any locale and preserves the float exactly, so 12.5 is written as 12.5 and never as
            // 12,5, which would break the JSON.
            var ci = CultureInfo.InvariantCulture;
            // HP and energy are cast to int, which truncates, so 87.9 is sent as 87. The sector
            // key is the only string value, and the only one escaped.
            string body = "{"
                + $"\"sectorKey\":\"{EscapeJson(gs.SpawnSectorId)}\","
                + $"\"posX\":{pos.x.ToString("R", ci)},\"posY\":{pos.y.ToString("R", ci)},\"posZ\":{pos.z.ToString("R", ci)},"
                + $"\"rotY\":{gs.LastRotationY.ToString("R", ci)},"
                + $"\"hullCurrent\":{(int)gs.CurrentHP},"
                + $"\"energyCurrent\":{(int)gs.CurrentEnergy},"
                + $"\"weapons\":[{string.Join(",", weaponsJson)}],"
                + $"\"cargo\":[{string.Join(",", cargoJson)}]"
                + "}";

            // The result reflects only the transport outcome; the response body is not inspected.
            return await PostAsync(BaseUrl + "/api/player/save", gs.Token, body);
        }

        /// <summary>Lädt den gespeicherten Spielstand und schreibt ihn in GameSession.</summary>
        public static async Task<bool> LoadAsync()
        {
            var gs = GameSession.Instance;
            // Unlike saving, loading needs only a session and a token, because this method is what
            // sets IsLoaded.
            if (gs == null || string.IsNullOrEmpty(gs.Token)) return false;

            using var req = UnityEngine.Networking.UnityWebRequest.Get(BaseUrl + "/api/player/load");
            req.SetRequestHeader("Authorization", "Bearer " + gs.Token);
            // On a timeout or other error the method returns false before touching the session.
            req.timeout = 10;

            // Polling with Task.Yield lets the caller continue until the request ends instead of
            // blocking on it.
            var op = req.SendWebRequest();
            while (!op.isDone) await Task.Yield();

            if (req.result != UnityEngine.Networking.UnityWebRequest.Result.Success)
            {
                UnityEngine.Debug.LogWarning($"[ServerManager] Load fehlgeschlagen: {req.error}");
                return false;
            }

            // Fields absent from the JSON keep the DTO initializers.
            var data = UnityEngine.JsonUtility.FromJson<PlayerLoadResponse>(req.downloadHandler.text);
            if (data == null) return false;

            gs.UserId     = data.userId;
            gs.FactionId  = data.factionId;
            gs.Credits    = data.credits;
            gs.Experience = data.experience;
            gs.ExperienceSpent    = data.experienceSpent;
            // Any value of zero or below is replaced, so 0 or -5 becomes 1000 and the threshold is
            // always positive.
            gs.ExperienceToNextLevel = data.experienceToNext > 0 ? data.experienceToNext : 1000L; // Fallback auf Startwert
            gs.Level      = data.level;
            gs.TutorialDone = data.tutorialDone;

            // The spawn point and the last position are set from the same stored coordinates, so a
            // save right after loading sends them back unchanged.
            gs.SpawnSectorId = data.lastSectorId;
            gs.SpawnX        = data.posX;
            gs.SpawnY        = data.posY;
            gs.SpawnZ        = data.posZ;
            gs.LastPosition  = new UnityEngine.Vector3(data.posX, data.posY, data.posZ);
            gs.LastRotationY = data.rotY;

            gs.MineralsFerro    = data.mineralsFerro;
            gs.MineralsTylonite = data.mineralsTylonite;
            gs.MineralsVoid     = data.mineralsVoid;
            gs.NovaCoins        = data.novaCoins;

            // Without an active ship in the response, the ship fields keep whatever the session
            // held before.
            if (data.activeShip != null)
            {
                gs.ActiveShipId    = data.activeShip.shipId;
                gs.CurrentShipName = data.activeShip.shipName;
                gs.CurrentShipClass = data.activeShip.className;
                gs.CurrentHP       = data.activeShip.hullCurrent;
                gs.MaxHP           = data.activeShip.hullMax;
                gs.CurrentEnergy   = data.activeShip.energyCurrent;
                gs.MaxEnergy       = data.activeShip.energyMax;
                gs.CargoCapacity   = data.activeShip.cargoCapacity;
            }

            // Each list is cleared before refilling, so a null array leaves it empty rather than
            // holding stale entries from an earlier load.
            gs.EquippedWeapons.Clear();
            if (data.weapons != null)
                foreach (var wd in data.weapons)
                    gs.EquippedWeapons.Add(new GameSession.WeaponLoadout
                    {
                        SlotIndex = wd.slotIndex, WeaponTypeId = wd.weaponTypeId,
                        WeaponName = wd.weaponName, DamageType = wd.damageType,
                        AmmoCurrent = wd.ammoCurrent, AmmoMax = wd.ammoMax, IsEnabled = wd.isEnabled
                    });

            gs.EquippedModules.Clear();
            if (data.modules != null)
                foreach (var md in data.modules)
                    gs.EquippedModules.Add(new GameSession.ModuleLoadout
                    {
                        SlotIndex = md.slotIndex, ModuleTypeId = md.moduleId,
                        ModuleName = md.moduleName, ModuleType = md.moduleType
                    });

            // Keyed by mineral ID, so repeated IDs in the response overwrite each other and the
            // last quantity wins.
            gs.ShipCargo.Clear();
            if (data.cargo != null)
                foreach (var cd in data.cargo)
                    gs.ShipCargo[cd.mineralId] = cd.quantity;

            gs.CurrentQuests.Clear();
            if (data.quests != null)
                foreach (var qd in data.quests)
                    gs.CurrentQuests.Add(new GameSession.ActiveQuest
                    {
                        PlayerMissionId = qd.playerMissionId,
                        MissionId       = qd.missionId,
                        Title           = qd.title,
                        Description     = qd.description,
                        CurrentProgress = qd.currentProgress,
                        RequiredProgress = qd.requiredProgress
                    });

            UnityEngine.Debug.Log($"[ServerManager] Geladen: {gs.Username} | Sektor {gs.SpawnSectorId} | " +
                                  $"HP {gs.CurrentHP}/{gs.MaxHP} | Credits {gs.Credits} | Minerals F:{gs.MineralsFerro} T:{gs.MineralsTylonite}");
            // IsLoaded is set only after every field is copied, and that is what lets SaveAsync
            // run. Skill loading follows, and its failure does not change the true result.
            gs.IsLoaded = true;
            await LoadSkillsAsync();
            return true;
        }

        /// <summary>Lädt alle Skills des Spielers aus dem Backend in GameSession.Skills.</summary>
        public static async Task LoadSkillsAsync()
        {
            var gs = GameSession.Instance;
            if (gs == null || string.IsNullOrEmpty(gs.Token)) return;

            using var req = UnityEngine.Networking.UnityWebRequest.Get(BaseUrl + "/api/skills");
            req.SetRequestHeader("Authorization", "Bearer " + gs.Token);
            // The timeout is shorter than the load request's. A failed request leaves the previous
            // skill list in place.
            req.timeout = 5;

            var op = req.SendWebRequest();
            while (!op.isDone) await Task.Yield();

            if (req.result != UnityEngine.Networking.UnityWebRequest.Result.Success)
            {
                UnityEngine.Debug.LogWarning($"[ServerManager] Skills laden fehlgeschlagen: {req.error}");
                return;
            }

            var data = UnityEngine.JsonUtility.FromJson<SkillsResponseWrapper>(req.downloadHandler.text);
            // A body without a skills array leaves the current list untouched; only a parsed list
            // clears and replaces it.
            if (data?.skills == null) return;

            // The active training is reset together with the list and rebuilt only from skills the
            // server still reports as training.
            gs.Skills.Clear();
            gs.CurrentSkillTraining = null;

            foreach (var sd in data.skills)
            {
                var skillInfo = new GameSession.SkillInfo
                {
                    Id               = sd.id,
                    Name             = sd.name,
                    DisplayName      = sd.displayName,
                    Description      = sd.description,
                    Category         = sd.category,
                    ParentSkillId    = sd.parentSkillId,
                    EffectDesc       = sd.effectDesc,
                    EffectStat       = sd.effectStat,
                    EffectValue      = sd.effectValue,
                    EffectPositive   = sd.effectPositive,
                    MaxLevel         = sd.maxLevel,
                    SortOrder        = sd.sortOrder,
                    CurrentLevel     = sd.currentLevel,
                    IsTraining       = sd.isTraining,
                    XpInvested       = sd.xpInvested,
                };

                // Round-trip parsing keeps the kind of the timestamp, so an ISO string ending in Z
                // is read as UTC and can be compared with DateTime.UtcNow below. An empty or
                // unparseable value leaves TrainingFinishesAt unset.
                if (!string.IsNullOrEmpty(sd.trainingFinishesAt) &&
                    DateTime.TryParse(sd.trainingFinishesAt, null,
                        System.Globalization.DateTimeStyles.RoundtripKind, out var finishTime))
                    skillInfo.TrainingFinishesAt = finishTime;

                gs.Skills.Add(skillInfo);

                // A training whose end has already passed is not taken as current, and if several
                // skills are training the last one in the list wins. The target is the next level,
                // so current level 3 trains toward 4. The start is the local load time, not the
                // server's.
                if (sd.isTraining && skillInfo.TrainingFinishesAt > DateTime.UtcNow)
                {
                    gs.CurrentSkillTraining = new GameSession.ActiveSkillTraining
                    {
                        SkillDefinitionId = sd.id,
                        SkillName         = sd.displayName,
                        TargetLevel       = sd.currentLevel + 1,
                        StartTime         = DateTime.UtcNow,
                        EndTime           = skillInfo.TrainingFinishesAt
                    };
                }
            }

            UnityEngine.Debug.Log($"[ServerManager] {gs.Skills.Count} Skills geladen." +
                (gs.CurrentSkillTraining != null ? $" Training aktiv: {gs.CurrentSkillTraining.SkillName}" : ""));
        }

        // ──────────────────────────────────────────────────────────────────
        // Interne Helpers
        // ──────────────────────────────────────────────────────────────────

        /// <summary>
        /// GET am Backend mit dem Token der Session (Missionen, Tutorial-Schritte, Sektoren).
        /// Liefert den Antworttext, bei einem Fehler null (mit Warnung unter dem Namen des Aufrufers).
        /// </summary>
        internal static async Task<string> GetAsync(string path, string caller)
        {
            using var req = UnityEngine.Networking.UnityWebRequest.Get(BaseUrl + path);
            // Without a session the header is still sent, as "Bearer " with an empty token.
            req.SetRequestHeader("Authorization", "Bearer " + (GameSession.Instance?.Token ?? ""));
            req.timeout = 10;

            var op = req.SendWebRequest();
            while (!op.isDone) await Task.Yield();

            // Any non-success result yields null, including HTTP error statuses, which
            // UnityWebRequest reports as protocol errors.
            if (req.result == UnityEngine.Networking.UnityWebRequest.Result.Success) return req.downloadHandler.text;
            UnityEngine.Debug.LogWarning($"[{caller}] GET {path} fehlgeschlagen: {req.error}");
            return null;
        }

        internal static async Task<bool> PostAsync(string url, string token, string jsonBody)
        {
            // The body is sent as UTF-8 bytes through a raw upload handler. The buffer download
            // handler keeps the response readable, although only the result is used.
            var bytes = Encoding.UTF8.GetBytes(jsonBody);
            using var req = new UnityEngine.Networking.UnityWebRequest(url, "POST");
            req.uploadHandler   = new UnityEngine.Networking.UploadHandlerRaw(bytes);
            req.downloadHandler = new UnityEngine.Networking.DownloadHandlerBuffer();
            req.SetRequestHeader("Content-Type",  "application/json");
            req.SetRequestHeader("Authorization", "Bearer " + token);
            req.timeout = 10;

            var op = req.SendWebRequest();
            while (!op.isDone) await Task.Yield();

            if (req.result != UnityEngine.Networking.UnityWebRequest.Result.Success)
                UnityEngine.Debug.LogWarning($"[ServerManager] POST {url} fehlgeschlagen: {req.error}");

            // True only for a success result; connection, protocol and data errors all return
            // false after logging.
            return req.result == UnityEngine.Networking.UnityWebRequest.Result.Success;
        }

        /// <summary>
        /// Backslashes are escaped first so the ones added for quotes are not doubled again; a"b
        /// becomes a\"b.
        /// </summary>
        private static string EscapeJson(string s) => s.Replace("\\", "\\\\").Replace("\"", "\\\"");

        // JSON-Modelle — Array-Wrapper sind wegen Unity JsonUtility-Einschränkung nötig

        [Serializable] private class PlayerLoadResponse
        {
            public string username = ""; public int userId; public int factionId;
            public long credits; public int level; public long experience;
            public long experienceSpent; public long experienceToNext;
            public bool tutorialDone;
            /// <summary>
            /// Used as the sector key when the response has no lastSectorId.
            /// </summary>
            public string lastSectorId = "alpha-prime";
            public float posX, posY, posZ, rotY;
            public int mineralsFerro, mineralsTylonite, mineralsVoid, novaCoins;
            public ActiveShipDto activeShip;
            public WeaponDto[] weapons;
            public ModuleDto[] modules;
            public CargoItemDto[] cargo;
            public QuestDto[] quests;
        }
        [Serializable] private class ActiveShipDto
        {
            public int shipId, hullCurrent, hullMax, energyCurrent, energyMax, cargoCapacity;
            public string shipName = "", className = "";
            public string shipType = "scout"; // vom Server vorgegeben, nicht client-seitig überschreiben
        }
        [Serializable] private class WeaponDto
        {
            public int slotIndex, weaponTypeId, ammoCurrent, ammoMax;
            public bool isEnabled;
            public string weaponName = "", damageType = "kinetic";
        }
        [Serializable] private class ModuleDto
        {
            /// <summary>
            /// moduleId is stored in the session as ModuleTypeId.
            /// </summary>
            public int slotIndex, moduleId;
            public string moduleName = "", moduleType = "";
        }
        [Serializable] private class CargoItemDto { public int mineralId; public int quantity; public string mineralName = ""; }
        [Serializable] private class QuestDto
        {
            public int playerMissionId, missionId, currentProgress, requiredProgress;
            public string title = "", description = "";
        }
        [Serializable] private class SkillsResponseWrapper { public SkillDto[] skills; }
        [Serializable] private class SkillDto
        {
            public int    id;
            public string name               = "";
            public string displayName        = "";
            public string description        = "";
            public string category           = "";
            public int    parentSkillId;
            public string effectDesc         = "";
            public string effectStat         = "";
            public float  effectValue;
            public bool   effectPositive;
            public int    maxLevel;
            public int    sortOrder;
            public int    currentLevel;
            public bool   isTraining;
            /// <summary>
            /// Empty by default, so a skill without this field skips the date parse in
            /// LoadSkillsAsync.
            /// </summary>
            public string trainingFinishesAt = "";
            public int    xpInvested;
        }
    }
}
