/*
 * A serializable pair mapping an ability type to its firing-point Transform in inspector lists.
 */
using System;
using Assets.Scripts.Types;
using UnityEngine;

namespace Assets.Scripts.Abilities.Base
{
    [Serializable]
    public class AbilityTypeToFiringPoint
    {
        public Transform FiringPoint;
        public AbilityType AbilityType;
    }
}
