using System.Collections.Generic;
using System.Linq;
using Beebyte.Obfuscator;

namespace Assets.Scripts.Networking.Meta.Objects {

    [Skip]
    public class ServerParams {

        // Used when the meta server sends no parameters (or only some of them).
        public static readonly ServerParams Fallback = new ServerParams {
            MapsProgression = new Dictionary<int, string> {
                { 1, "District_13" },
                { 2, "Down_Town" },
                { 3, "Irem" },
                { 4, "No_Limits" }
            },
            BotParameters = new Dictionary<string, BotParameters[]> {
                {
                    "Default", Enumerable.Range(0, 13).Select(arena => new BotParameters {
                        Rank = arena,
                        Reaction = 0.3f,
                        ReflectionChance = 0.2f,
                        MindsetStateDuration = 3f,
                        MaxRecurringReflections = 2,
                        AbilityLevels = arena < 1 ? 1 : arena
                    }).ToArray()
                }
            },
            ArmyScoreFormula = new ArmyScoreFormula {
                DamageParam = 1f,
                BuffedDamageParam = 0.5f,
                AbsorbedDamageParam = 0.5f,
                FreezeAmountParam = 1f,
                MonsterStunTimeParam = 10f,
                SupportTimeParam = 5f,
                CapturePointContestParam = 5f
            },
            MonsterScoreFormula = new MonsterScoreFormula {
                BuildingsDestroyedParam = 10f,
                UnitsDestroyedParam = 50f,
                CapturePointCaptureParam = 100f,
                DistanceTraveledParam = 0.1f
            }
        };

        public int MaxPlayerSessionsPerGameSession { get; set; }

        public int MaxMonstersPerGameSession { get; set; }

        public int PlayerRespawnTime { get; set; }

        public int RoundOverTime { get; set; }

        public int UnitSelectionTime { get; set; }

        public int RoundTime { get; set; }

        public int EndOfRoundTimerDuration { get; set; }

        public float ArcadeModeDestructionPercentage { get; set; }

        public float UnitKilledDestructionPercentage { get; set; }

        public float LifeStealPercentagePerUnitKill { get; set; }

        public bool DeductRespawnTimePerObjectiveDestroyed { get; set; }

        public string MonsterLifeFormula { get; set; }

        public bool RecordHeatmapInformation { get; set; }

        public float HeatmapTickInterval { get; set; }

        public string[] LogBlacklist { get; set; }

        public ServerLootGoblinSettings LootGoblin { get; set; }

        // Arena -> the map id that arena unlocks.
        public Dictionary<int, string> MapsProgression { get; set; }

        // Unit type name (or "Default") -> the bot parameters of each arena.
        public Dictionary<string, BotParameters[]> BotParameters { get; set; }

        public ArmyScoreFormula ArmyScoreFormula { get; set; }

        public MonsterScoreFormula MonsterScoreFormula { get; set; }
    }
}
