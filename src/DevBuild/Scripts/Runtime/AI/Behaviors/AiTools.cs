/*
 * Static helpers for bot AI. They pick a target from a distance-sorted enemy list and find the
 * closest visible monster or live minion. They also cache per-fixed-step lists of monsters and
 * minions split by visibility, and load bot descriptors and per-arena bot parameters. Visibility
 * always comes from IsMonsterVisible, so null and burrowed monsters are treated alike.
 * GetAllMonsters and GetAllMonstersAndMinions share one cache filled by TryBake, so the lists they
 * return are shared static objects refilled on a later fixed step.
 */
using Assets.Scripts.Abilities;
using Assets.Scripts.AI.Influence_Maps;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Units;
using Assets.Scripts.Utils;
using Assets.Scripts.Weapons;
using Pathfinding;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assets.Scripts.AI.Behaviors
{
    public static class AiTools
    {
        /// <summary>
        /// Returns the first entry whose unit still exists and is alive, or null when none does. No
        /// distances are compared here, so the result is the nearest enemy only when the list is
        /// already sorted by ascending distance, as ArmyDetectorAction sorts it.
        /// </summary>
        public static UnitData FindNearestEnemy(List<UnitData> unitDataList)
        {
            UnitData target = null;

            for (int i = 0; i < unitDataList.Count; i++)
            {
                target = unitDataList[i];
                if (target == null || !target.Unit || !target.Unit.gameObject || !target.Unit.IsAlive) continue; // This will skip destroyed objects

                return target;
            }

            return null;
        }

        /// <summary>
        /// Same scan as FindNearestEnemy, but it also skips entries whose unit has no BaseUnit, so
        /// such damageables are never returned.
        /// </summary>
        public static UnitData FindNearestEnemyUnit(List<UnitData> unitDataList)
        {
            UnitData target = null;

            for (int i = 0; i < unitDataList.Count; i++)
            {
                target = unitDataList[i];
                if (target == null || !target.Unit || !target.Unit.gameObject || target.Unit.BaseUnit == null || !target.Unit.IsAlive) continue; // This will skip destroyed objects

                return target;
            }

            return null;
        }

        /// <summary>
        /// Linear scan over visible monsters that keeps the smallest straight-line distance. Ties
        /// keep the earlier monster because the comparison is strict, and an empty or all-burrowed
        /// list yields null.
        /// </summary>
        public static BaseMonster GetNearestMonster(Vector3 position, List<BaseMonster> monsterUnits)
        {
            BaseMonster nearestMonster = null;
            float nearestMonsterDistance = float.PositiveInfinity;
            for (int i = 0; i < monsterUnits.Count; i++)
            {
                var monster = monsterUnits[i];
                if (!IsMonsterVisible(monster)) continue;
                var distance = Vector3.Distance(position, monster.transform.position);

                if (nearestMonster == null || distance < nearestMonsterDistance)
                {
                    nearestMonster = monster;
                    nearestMonsterDistance = distance;
                }
            }
            return nearestMonster;
        }

        /// <summary>
        /// Compares each visible monster and each of its live minions against one running minimum.
        /// Example: with a minion 3 units away and its monster 5 away, the minion wins. Minions of
        /// a burrowed monster are never considered, because the whole monster is skipped.
        /// </summary>
        public static BaseUnit GetNearestMonsterOrMinion(Vector3 position, List<BaseMonster> monsterUnits)
        {
            BaseUnit nearest = null;
            float nearestDistance = float.PositiveInfinity;
            foreach (var monster in monsterUnits)
            {
                if (!IsMonsterVisible(monster)) continue;
                float distance;
                if (monster.Minions.Count > 0)
                {
                    for (int m = 0; m < monster.Minions.Count; m++)
                    {
                        if (!monster.Minions[m].Damageable.IsAlive) continue;
                        distance = Vector3.Distance(position, monster.Minions[m].transform.position);
                        if ((nearest == null || distance < nearestDistance))
                        {
                            nearest = monster.Minions[m];
                            nearestDistance = distance;
                        }
                    }
                }

                distance = Vector3.Distance(position, monster.transform.position);
                if ((nearest == null || distance < nearestDistance))
                {
                    nearest = monster;
                    nearestDistance = distance;
                }
            }
            return nearest;
        }

        private static List<BaseUnit> _cachedVisibleMonsters = new List<BaseUnit>(2);
        private static List<BaseUnit> _cachedInvisibleMonsters = new List<BaseUnit>(2);

        /// <summary>
        /// Fixed time of the last bake. Starting at -1 makes the first TryBake run, since
        /// Time.fixedTime starts at zero.
        /// </summary>
        private static float _bakeTime = -1f;

        /// <summary>
        /// Rebuilds all four cache lists at most once per fixed time value. Later calls in the same
        /// step return at once whichever list is passed in, so every caller in that step sees the
        /// result of the first call.
        /// </summary>
        private static void TryBake(List<BaseMonster> monsterUnits)
        {
            if (_bakeTime >= Time.fixedTime)
                return;

            _cachedVisibleMonsters.Clear();
            _cachedInvisibleMonsters.Clear();

            _cachedVisibleMonstersAndMinions.Clear();
            _cachedInvisibleMonstersAndMinions.Clear();

            for (var i = 0; i < monsterUnits.Count; i++)
            {
                var monster = monsterUnits[i];
                if (monster == null)
                    continue;

                bool visible;
                if (IsMonsterVisible(monster))
                {
                    _cachedVisibleMonsters.Add(monster);
                    _cachedVisibleMonstersAndMinions.Add(monster);

                    visible = true;
                }
                else
                {
                    _cachedInvisibleMonsters.Add(monster);
                    _cachedInvisibleMonstersAndMinions.Add(monster);

                    visible = false;
                }

                // Only live minions are added, after their monster and in reverse list order, and
                // they go to the same visibility list as their monster.
                for (int m = monster.Minions.Count - 1; m >= 0; m--)
                {
                    if (!monster.Minions[m].Damageable.IsAlive)
                        continue;

                    if (visible)
                    {
                        _cachedVisibleMonstersAndMinions.Add(monster.Minions[m]);
                    }
                    else
                    {
                        _cachedInvisibleMonstersAndMinions.Add(monster.Minions[m]);
                    }
                }
            }

            _bakeTime = Time.fixedTime;
        }

        private static readonly List<BaseUnit> _cachedVisibleMonstersAndMinions = new List<BaseUnit>();
        private static readonly List<BaseUnit> _cachedInvisibleMonstersAndMinions = new List<BaseUnit>();
        /// <summary>
        /// Returns a shared cached list. Read it within the current fixed step and do not add to or
        /// remove from it, because the next bake clears it.
        /// </summary>
        public static List<BaseUnit> GetAllMonstersAndMinions(List<BaseMonster> monsterUnits, bool visible = true)
        {
            TryBake(monsterUnits);
            return !visible ? _cachedInvisibleMonstersAndMinions : _cachedVisibleMonstersAndMinions;
        }

        public static List<BaseUnit> GetAllMonsters(List<BaseMonster> monsterUnits, bool visible = true)
        {
            TryBake(monsterUnits);
            return !visible ? _cachedInvisibleMonsters : _cachedVisibleMonsters;
        }

        public static bool IsMonsterVisible(BaseMonster monster)
        {
            return monster != null && !monster.IsBurrowed;
        }

        /// <summary>
        /// Returns the nearest walkable node (equivalent of GetNearest() with constraint walkable but correctly returns the nearest node)
        /// </summary>
        public static NNInfoInternal GetNearestWalkable(this GridGraph graph, Vector3 position)
        {
            return graph.GetNearestForce(position, NNConstraint.Default);
        }

        public const string BOT_AI_TYPES_RESOURCES_DIR = "BotAITypes/";
        /// <summary>
        /// Loads the descriptor from Resources at BOT_AI_TYPES_RESOURCES_DIR followed by the enum
        /// value's name. A missing asset is logged as an error and null is returned.
        /// </summary>
        public static BotDescriptor GetBotDescriptor(BotAIType botAIType)
        {
            BotDescriptor botDescriptor = Resources.Load<BotDescriptor>(BOT_AI_TYPES_RESOURCES_DIR + botAIType);

            if (botDescriptor == null)
            {
                Debug.LogError("Couldn't find BotDescriptor " + botAIType);
                return null;
            }

            return botDescriptor;
        }

        /// <summary>
        /// Inclusive check on full 3D distance, so a point exactly maxRange away counts as in
        /// range.
        /// </summary>
        public static bool IsInRange(Vector3 a, Vector3 b, float maxRange)
        {
            return Vector3.Distance(a, b) <= maxRange;
        }

        /// <summary>
        /// Looks up the parameter list by the unit type's enum name, falling back to the "Default"
        /// entry when that name has no key. It then returns the first entry whose Rank equals
        /// arena, or the element type's default when none matches. The dictionary indexer throws if
        /// neither key exists.
        /// </summary>
        public static BotParameters GetBotParameters(this UnitType type, int arena)
        {
            var index = type.ToString();
            if (!MonoSingleton<GlobalConfigManager>.instance.BotParameters.ContainsKey(index))
            {
                index = "Default";
            }
            var unitSpeeds = MonoSingleton<GlobalConfigManager>.instance.BotParameters[index];
            var speed = unitSpeeds.FirstOrDefault(x => x.Rank == arena);
            return speed;
        }
    }
}
