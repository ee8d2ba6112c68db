/*
 * Keeps the logged-in player's session as one MonoBehaviour shared across scenes. Awake keeps the
 * first instance, destroys any later duplicate GameObject, marks the survivor DontDestroyOnLoad
 * and reads the token and username from the command line. Everything else is plain settable state
 * that other code fills in and reads. The getter-only collections are created once and only ever
 * mutated. FeedbackAPI reads Instance.Token and sends an empty string when no instance exists. The
 * nested types carry loadout, quest and skill data; quest completion, training completion and
 * training progress are computed from their fields on every read.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BrasaVia.Core
{
    /// <summary>
    /// Spielsitzung des angemeldeten Spielers (überlebt Szenenwechsel).
    /// Hält Token und Spielstand, den ServerManager lädt und speichert.
    ///
    /// Setup: Wird beim Boot erstellt und ist DontDestroyOnLoad.
    /// Token und Username kommen vom Launcher (-token / -username).
    /// </summary>
    public class GameSession : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake and cleared in OnDestroy only when the destroyed object is the current
        /// instance, so destroying a duplicate leaves it untouched.
        /// </summary>
        public static GameSession Instance { get; private set; }

        // ── Anmeldung ────────────────────────────────────────────────────────
        public string Token     { get; set; } = "";
        public string Username  { get; set; } = "";
        /// <summary>Ein LoadAsync war erfolgreich; vorher speichert SaveAsync nichts.</summary>
        public bool   IsLoaded  { get; set; }
        /// <summary>
        /// Auth-related identifiers with no defaults; they stay 0 until other code assigns them.
        /// </summary>
        public int    UserId    { get; set; }
        public int    FactionId { get; set; }

        // ── Fortschritt ──────────────────────────────────────────────────────
        public long Credits               { get; set; }
        public int  Level                 { get; set; }
        public long Experience            { get; set; }
        public long ExperienceSpent       { get; set; }
        /// <summary>
        /// A fresh session needs 1000 experience for the next level until a loaded value replaces
        /// it.
        /// </summary>
        public long ExperienceToNextLevel { get; set; } = 1000L; // Startwert
        public bool TutorialDone          { get; set; }

        /// <summary>
        /// Mineral stocks are separate counters, one per resource type.
        /// </summary>
        public int MineralsFerro    { get; set; }
        public int MineralsTylonite { get; set; }
        public int MineralsVoid     { get; set; }
        public int NovaCoins        { get; set; }

        // ── Sektor & Position ────────────────────────────────────────────────
        /// <summary>Vom Server geladener Sektor (lastSectorId).</summary>
        public string SpawnSectorId { get; set; } = "";
        /// <summary>Zuletzt besuchter Sektor = der geladene SpawnSectorId.</summary>
        public string LastSector => SpawnSectorId;
        /// <summary>Sektor, der gerade geladen wird bzw. gespielt wird.</summary>
        public string CurrentSectorKey { get; set; } = "";
        /// <summary>Zone-ID, die der Zone-Server beim Beitritt meldet.</summary>
        public string ZoneId { get; set; }

        /// <summary>
        /// The spawn point is kept as three floats rather than a Vector3.
        /// </summary>
        public float SpawnX { get; set; }
        public float SpawnY { get; set; }
        public float SpawnZ { get; set; }

        /// <summary>
        /// The last known pose is the position plus a single yaw angle around Y.
        /// </summary>
        public Vector3  LastPosition   { get; set; }
        public float    LastRotationY  { get; set; }
        /// <summary>Einmalige Spawn-Position nach dem Abdocken (null = keine).</summary>
        public Vector3? UndockPosition { get; set; }

        /// <summary>
        /// DockedStationName keeps its value independently of IsDocked; nothing here clears it when
        /// undocking.
        /// </summary>
        public bool   IsDocked          { get; set; }
        public string DockedStationName { get; set; } = "";

        // ── Aktives Schiff ───────────────────────────────────────────────────
        public int    ActiveShipId     { get; set; }
        public string CurrentShipName  { get; set; } = "";
        public string CurrentShipClass { get; set; } = "";
        public float  CurrentHP        { get; set; }
        public float  MaxHP            { get; set; }
        public float  CurrentEnergy    { get; set; }
        public float  MaxEnergy        { get; set; }
        public int    CargoCapacity    { get; set; }

        // ── Ausrüstung, Fracht, Quests, Skills ───────────────────────────────
        public List<WeaponLoadout> EquippedWeapons { get; } = new List<WeaponLoadout>();
        /// <summary>
        /// Getter-only lists are never replaced, so references held elsewhere stay valid; contents
        /// change only through Add, Remove or Clear.
        /// </summary>
        public List<ModuleLoadout> EquippedModules { get; } = new List<ModuleLoadout>();
        /// <summary>Fracht: MineralId → Menge.</summary>
        public Dictionary<int, int> ShipCargo { get; } = new Dictionary<int, int>();
        public List<ActiveQuest> CurrentQuests { get; } = new List<ActiveQuest>();
        public List<SkillInfo>   Skills        { get; } = new List<SkillInfo>();
        /// <summary>
        /// Null until a training is assigned.
        /// </summary>
        public ActiveSkillTraining CurrentSkillTraining { get; set; }

        private void Awake()
        {
            // The whole duplicate GameObject is destroyed, including any other components on it,
            // and the early return keeps it from overwriting Instance or reading launcher
            // arguments.
            if (Instance != null && Instance != this) { Destroy(gameObject); return; }
            Instance = this;
            DontDestroyOnLoad(gameObject);
            // Runs only for the surviving instance, so the launcher values are read once per kept
            // session.
            ReadLauncherArgs();
        }

        private void OnDestroy()
        {
            // The identity check keeps a destroyed duplicate from clearing the live singleton.
            if (Instance == this) Instance = null;
        }

        /// <summary>Liest -token und -username aus der Kommandozeile des Launchers.</summary>
        private void ReadLauncherArgs()
        {
            // Element 0 is the program path; flags are matched anywhere after it.
            var args = System.Environment.GetCommandLineArgs();
            // Stops one before the end so args[i + 1] always exists; a flag given as the last
            // argument is ignored. For ["game", "-token", "t1", "-username", "u"], Token becomes
            // "t1" and Username becomes "u". If a flag repeats, the last occurrence wins.
            for (int i = 0; i < args.Length - 1; i++)
            {
                if (args[i] == "-token")    Token    = args[i + 1];
                if (args[i] == "-username") Username = args[i + 1];
            }
        }

        // ── Datentypen ───────────────────────────────────────────────────────

        public class WeaponLoadout
        {
            public int    SlotIndex    { get; set; }
            public int    WeaponTypeId { get; set; }
            public string WeaponName   { get; set; } = "";
            public string DamageType   { get; set; } = "";
            public int    AmmoCurrent  { get; set; }
            public int    AmmoMax      { get; set; }
            public bool   IsEnabled    { get; set; }
        }

        public class ModuleLoadout
        {
            public int    SlotIndex    { get; set; }
            public int    ModuleTypeId { get; set; }
            public string ModuleName   { get; set; } = "";
            public string ModuleType   { get; set; } = "";
        }

        public class ActiveQuest
        {
            public int    PlayerMissionId  { get; set; }
            public int    MissionId        { get; set; }
            public string MissionKey       { get; set; } = "";
            public string Title            { get; set; } = "";
            public string Description      { get; set; } = "";
            public int    CurrentProgress  { get; set; }
            public int    RequiredProgress { get; set; }
            /// <summary>
            /// Objective entries are separate from the numeric progress; IsCompleted looks only at
            /// the progress counters.
            /// </summary>
            public List<QuestObjective> Objectives { get; } = new List<QuestObjective>();

            /// <summary>Abgeschlossen, sobald der geforderte Fortschritt erreicht ist.</summary>
            public bool IsCompleted => RequiredProgress > 0 && CurrentProgress >= RequiredProgress;
        }

        public class QuestObjective
        {
            public string Text        { get; set; } = "";
            public bool   IsCompleted { get; set; }
        }

        public class SkillInfo
        {
            public int      Id             { get; set; }
            public string   Name           { get; set; } = "";
            public string   DisplayName    { get; set; } = "";
            public string   Description    { get; set; } = "";
            public string   Category       { get; set; } = "";
            public int      ParentSkillId  { get; set; }
            public string   EffectDesc     { get; set; } = "";
            public string   EffectStat     { get; set; } = "";
            public float    EffectValue    { get; set; }
            public bool     EffectPositive { get; set; }
            public int      MaxLevel       { get; set; }
            public int      SortOrder      { get; set; }
            public int      CurrentLevel   { get; set; }
            public bool     IsTraining     { get; set; }
            public int      XpInvested     { get; set; }
            /// <summary>
            /// DateTime value; whether it is UTC depends on whoever sets it.
            /// </summary>
            public DateTime TrainingFinishesAt { get; set; }
        }

        public class ActiveSkillTraining
        {
            /// <summary>
            /// Start and end times are compared against DateTime.UtcNow in IsComplete and Progress,
            /// so they must be UTC or every result is offset by the local time zone.
            /// </summary>
            public int      SkillDefinitionId { get; set; }
            public string   SkillName         { get; set; } = "";
            public int      TargetLevel       { get; set; }
            public DateTime StartTime         { get; set; }
            public DateTime EndTime           { get; set; }

            /// <summary>Fertig, sobald die Endzeit (UTC) erreicht ist.</summary>
            public bool IsComplete => DateTime.UtcNow >= EndTime;

            /// <summary>Anteil der verstrichenen Trainingszeit (0..1).</summary>
            public float Progress
            {
                get
                {
                    // Total training length in seconds. A zero or negative span means the training
                    // is treated as finished.
                    double total = (EndTime - StartTime).TotalSeconds;
                    if (total <= 0) return 1f;
                    // Elapsed share of the span. For a 600 s training, 180 s after StartTime gives
                    // 180 / 600 = 0.3. Before StartTime the negative ratio clamps to 0, and after
                    // EndTime it clamps to 1.
                    return Mathf.Clamp01((float)((DateTime.UtcNow - StartTime).TotalSeconds / total));
                }
            }
        }
    }
}
