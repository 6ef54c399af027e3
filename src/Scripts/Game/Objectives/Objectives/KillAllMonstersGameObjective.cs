/*
 * Tracks monsters as targets for a destroy-all objective: at shared init it subscribes to
 * UnitManager.UnitRegistered and then registers every monster already listed. Later registrations
 * are filtered to monster types. Dispose removes the subscription.
 */
using System.Collections.Generic;
using Assets.Scripts.Managers;
using Assets.Scripts.Utils;
using Game.Data;
using MideRel.Extensions;

namespace Assets.Scripts.Game.Objectives
{
    /// <summary>
    /// Game objective in which all enemy monsters must be destroyed to win
    /// </summary>
    public class KillAllMonstersGameObjective : BaseDestroyAllObjectsGameObjective<BaseMonster, DestroyMonstersObjectiveData>
    {
        public override void SetupGameObjectiveData(BaseGameObjectiveData gameObjectiveData)
        {
            // An `as` cast, so data of any other type leaves GameObjectiveData null.
            GameObjectiveData = gameObjectiveData as DestroyMonstersObjectiveData;
        }
        
        protected override void SharedInternalInit()
        {
            base.SharedInternalInit();
            
            // Subscribing before the scan lets monsters registered after this point still be
            // tracked.
            UnitManager.UnitRegistered += OnUnitRegistered;
            
            TryRegisterAliveMonsters();
        }
        
        void TryRegisterAliveMonsters()
        {
            List<BaseUnit> monsters = UnitManager.MonsterUnits;
            if (monsters.IsNullOrEmpty())
            {
                return;
            }
            
            foreach (BaseUnit baseUnit in monsters)
            {
                // Each entry is cast with `as`, so a unit that is not a BaseMonster reaches
                // RegisterTarget as null.
                RegisterTarget(baseUnit as BaseMonster);
            }
        }
        
        protected override void SharedInternalDispose()
        {
            base.SharedInternalDispose();
            
            // Removes the handler from UnitManager's event so a disposed objective stops receiving
            // registrations.
            UnitManager.UnitRegistered -= OnUnitRegistered;
        }
        
        void OnUnitRegistered(BaseUnit baseUnit)
        {
            if (!baseUnit.Type.IsMonsterUnitType())
            {
                return;
            }
            
            RegisterTarget(baseUnit as BaseMonster);
        }
        
        protected override void OnAllTargetsDestroyed()
        {
        }
    }
}
