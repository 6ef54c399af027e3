using System;
using System.Collections.Generic;
using Assets.Scripts.Types;
using Assets.Scripts.Utils;
using Types;
using UnityEngine;

namespace Assets.Scripts.LevelDesign
{
#if UNITY_EDITOR
    using UnityEditor;
#endif
    [Serializable]
    public class CellData
    {
        [SerializeField]
        private CellType _type;
        [SerializeField] 
        private float _localRotation;
        [SerializeField] 
        private float _health;

        public BuildingType BuildingType;
        public CityPropType CityPropType;
        public BoundsPropType BoundsPropType;
        public RiftType RiftType;
        public CellLayout CellLayout;
        public bool FillZone;
        public int ZoneDepthOutline;
        public int ZoneWidthOutline;
        public int ZoneSeed;
        public int ZoneNumberOfStrips;
        public int ZoneNumberOfEmptyCells;
        public List<ZoneElement> ZoneElements;
        public LayerType LayerType;
        public UnitMetaType UnitMetaType;
        public DestructionValueType DestructionValueType;
        public ushort SortedIndex;

        [SerializeField]
        private Vector2 _localPosition = Vector2.zero;
        
        [SerializeField]
        private Vector3 _localScale = Vector3.zero;
        private float _yOffset;

        public float Health
        {
            get { return _health; }
        }

        public CellType Type
        {
            get { return _type; }
        }

        public Vector3 LocalPosition
        {
            get
            {
                return new Vector3(
                    _localPosition.x, 
                    LayerType != LayerType.Unrestricted ? LayerPositionUtil.GetYPosition(LayerType) : _yOffset, 
                    _localPosition.y
                );
            }
        }

        public Vector3 LocalScale
        {
            get { return _localScale; }
        }

        public Quaternion LocalRotation
        {
            get
            {
                var eulerAngles = Vector3.zero;
                eulerAngles.y = _localRotation;

                return Quaternion.Euler(eulerAngles);
            }
        }

        public void SetLocalScale(Vector3 scale)
        {
            _localScale = scale;
        }

        public void SetLocalPosition(Vector3 position)
        {
            _localPosition = position.ToVector2();
            _yOffset = position.y;
        }

        public void SetLocalRotation(Quaternion rotation)
        {
            _localRotation = rotation.eulerAngles.y;
        }

        public void SetType(CellType type)
        {
            _type = type;
        }

        public void SetHealth(float health)
        {
            _health = health;
        }

        public static SpawnAuthorityType GetSpawnAuthority(CellData cellData)
        {
            switch (cellData.Type)
            {
                case CellType.Building:
                case CellType.Rift:
                case CellType.Barricade:
                case CellType.MonsterSpawnPoint:
                case CellType.ArmySpawnArea:
                case CellType.ObjectivePoint:
                case CellType.ObjectiveBarrier:
                case CellType.TestingFacility:
                case CellType.TrainingTargetSpawnArea:
                case CellType.ArmySpawnPoint:
                case CellType.MonsterSpawnArea:
                {
                    return SpawnAuthorityType.ServerAndClient;
                }
                case CellType.Defense:
                case CellType.GatlingTurret:
                case CellType.MediumPortal:
                case CellType.SmallPortal:
                case CellType.Portal:
                case CellType.MissileTurret:
                case CellType.MachineGunTurret:
                case CellType.CapturePoint10:
                case CellType.CapturePoint20:
                case CellType.CapturePoint14:
                case CellType.CapturePoint16:
                case CellType.TrainingTargetArmy:
                case CellType.TrainingTargetMonster:
                {
                    return SpawnAuthorityType.ServerOnly;
                }
                case CellType.CityProp:
                case CellType.BoundsProp:
                {
                    return SpawnAuthorityType.ClientOnly;
                }

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
