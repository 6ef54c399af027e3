/*
 * A serializable pair mapping an ability type to its container Transform in inspector lists.
 */
using System;
using Assets.Scripts.Types;
using UnityEngine;

namespace Assets.Scripts.Abilities.Base
{
    [Serializable]
    public class AbilityTypeToAbilityContainer
    {
        public Transform AbilityContainer;
        public AbilityType AbilityType;
    }
}
