/*
 * Builds one zone cell by picking a random zone element whose size matches the cell's x and z
 * scale, placing it under a holder object centered in the cell, and later initializing its
 * gameplay parts. Create must run before Spawn, because Spawn does nothing until Create has set
 * ZoneCellGO. In play mode the holder is a copy of the given logic object and its box collider is
 * resized to the cell. In the editor the holder is a bare placeholder and setup stops after
 * placement.
 */
using System.Collections.Generic;
using Types;
using Assets.Scripts.LevelDesign;
using Assets.Scripts.Managers;
using UnityEngine;

namespace Assets.Scripts.LevelDesign
{
    public class ZoneCell : MonoBehaviour
    {
        /// <summary>
        /// Holder object set by Create; stays null when no element matches the cell size.
        /// </summary>
        public GameObject ZoneCellGO { get; private set; }

        public void Spawn(float health, Assets.Scripts.Types.UnitMetaType unitMetaType, DestructionValueType destructionValueType)
        {
            if (ZoneCellGO == null)
            {
                return;
            }

            TryInitializeDamageable(ZoneCellGO, health, unitMetaType);
            TryInitializeBuilding(ZoneCellGO, destructionValueType);
        }

        private void TryInitializeBuilding(GameObject zoneCellGameobject, DestructionValueType destructionValueType)
        {
            // Components are looked up on the holder, not on the element prefab beneath it; only a
            // holder carrying a Building gets a destruction value and is registered with the
            // building manager.
            var building = zoneCellGameobject.GetComponent<Building>();

            if(building == null)
            {
                return;
            }

            building.SetDestructionValueType(destructionValueType);
            NetworkedBuildingManager.Instance.RegisterBuilding(building);
        }

        private void TryInitializeDamageable(GameObject zoneCellGameObject, float health, Assets.Scripts.Types.UnitMetaType unitMetaType)
        {
            var damageable = zoneCellGameObject.GetComponent<Damageable>();

            // With no Damageable or a health of zero, no dynamic life is initialized.
            if(damageable == null || health == 0)
            {
                return;
            }

            damageable.InitDynamicLife(unitMetaType, health);
        }

        public void Create(List<ZoneElement> zoneElements, Vector3 scale, Transform parent, CellType cellType,bool isEditor = false, GameObject logicGameobject = null)
        {
            var zoneElement = GetAvailableZoneElementObject(zoneElements, scale);

            if (zoneElement == null)
            {
                return;
            }

            // Uses a copy of the logic object only in play mode when one is given; otherwise an
            // empty placeholder holds the element.
            var zoneGOParent = !isEditor && logicGameobject != null ? Instantiate(logicGameobject) : new GameObject("DummyZoneCellHolder");
            zoneGOParent.transform.SetParent(parent.transform);
            zoneGOParent.transform.localPosition = Vector3.zero;
            // Offsets the holder by half the scale, so a 20 by 20 cell puts it at (10, 0, 10).
            zoneGOParent.transform.localPosition = new Vector3(scale.x / 2, 0, scale.z / 2);
            // The element's rotation is applied to the holder, so the prefab and any collider on
            // the holder turn together.
            zoneGOParent.transform.localRotation = Quaternion.Euler(0, zoneElement.Rotation, 0);
            ZoneCellGO = zoneGOParent;

            //now spawn zone cell prefabs.
            var zoneCellGO = Object.Instantiate<GameObject>(zoneElement.Prefab);
            zoneCellGO.transform.SetParent(zoneGOParent.transform);
            zoneCellGO.transform.localPosition = Vector3.zero;

            var counterRotationValue = 0f;
            // The prefab keeps zero local rotation and inherits only the holder's turn.
            zoneCellGO.transform.localRotation = Quaternion.Euler(0, counterRotationValue, 0);
            
            if (isEditor)
            {
                return;
            }

            var cellLogicBoxCollider = zoneGOParent.GetComponent<BoxCollider>();

            if (cellLogicBoxCollider)
            {
                // Any rotation that is not a multiple of 180 swaps width and depth, because the
                // box is sized in the holder's rotated frame: an element turned 90 degrees in a 20
                // by 40 cell gets a 40 by 20 collider.
                var isRotated = zoneElement.Rotation % 180 != 0;
                var xScale = isRotated ? scale.z : scale.x;
                var zScale = isRotated ? scale.x : scale.z;
                 
                // The height keeps the collider's current y size.
                cellLogicBoxCollider.size = new Vector3(xScale, cellLogicBoxCollider.size.y, zScale);
            }
        }
        
        /// <summary>
        /// Needs exact float equality on both axes and returns null when nothing matches, which
        /// makes Create skip the cell. When several elements match, Random.Range with an int upper
        /// bound picks evenly among them, so three matches give index 0, 1 or 2.
        /// </summary>
        private ZoneElement GetAvailableZoneElementObject(List<ZoneElement> zoneElements, Vector3 requiredScale)
        {
            var tmp = new List<ZoneElement>();
            
            foreach (var zoneElement in zoneElements)
            {
                // Size.y is compared with the z scale, since Size holds the horizontal footprint.
                if (zoneElement.Size.x == requiredScale.x && zoneElement.Size.y == requiredScale.z)
                {
                    tmp.Add(zoneElement);
                }
            }

            if (tmp.Count == 0)
            {
                return null;
            }

            var randomPrefabIndex = Random.Range(0, tmp.Count);
            return tmp[randomPrefabIndex];
        }
    }
}
