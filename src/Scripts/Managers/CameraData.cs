namespace Assets.Scripts.Managers
{
    using System;
    using Assets.Scripts.Units;
    using UnityEngine;

    /// <summary>
    /// Camera settings for following a unit type, or for a cinematic shot (CameraManager's per unit and cinematic lists).
    /// </summary>
    [Serializable]
    public class CameraData
    {
        [Tooltip("The unit type these settings follow")]
        public UnitType UnitType;

        [Tooltip("The cinematic shot these settings are for")]
        public CinematicLabel CinematicLabel;

        [Header("Position")]
        [Tooltip("Offset added to the camera's target position")]
        public Vector3 PositionOffset;

        [Tooltip("How fast the camera follows its target")]
        public float CameraFollowSpeed = 1f;

        [Tooltip("The speed at which the movement offset is at its maximum")]
        public float EmpiricMaxSpeed = 10f;

        [Tooltip("The forward offset while standing")]
        public float MinForwardOffset;

        [Tooltip("The forward offset at full speed")]
        public float MaxForwardOffset;

        [Tooltip("The forward offset while firing")]
        public float FiringOffset;

        [Range(0f, 1f)]
        [Tooltip("0 centers on the unit, 1 on its artillery cursor")]
        public float ArtilleryToCursorModifier = 0.5f;

        [Header("Monsters")]
        [Tooltip("How far around the target monsters are looked up")]
        public float MaximumMonsterLookupRange = 30f;

        [Range(0f, 1f)]
        [Tooltip("How much the camera moves towards the average position of the monsters in range")]
        public float CameraPositionToMonstersAverageModifier = 0.5f;

        [Tooltip("The camera rotation while monsters are in range")]
        public Vector3 MonstersInRangeRotation;

        [Tooltip("The camera rotation while no monster is in range")]
        public Vector3 MonstersNotInRangeRotation;

        [Header("Distance")]
        public float MinimumCameraDistance = 20f;

        public float MaximumCameraDistance = 30f;

        [Tooltip("The camera distance while monsters are in range")]
        public float MonstersInRangeCameraDistance = 40f;
    }
}
