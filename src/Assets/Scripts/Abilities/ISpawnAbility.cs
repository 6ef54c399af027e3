using System;
using UnityEngine.UI;

namespace Assets.Scripts.Abilities
{
	// An ability that keeps a count of the objects it spawned, shown on its button (SpawnAbility; UnitAbilityManager).
	public interface ISpawnAbility
	{
		event Action<byte> SpawnCountChanged;

		int MaxNumberOfObjects { get; }

		void SetupAbilityCounter(Text abilityCounterTextCurrent, Text abilityCounterTextMax);

		void UpdateAbilityCounter(byte count);
	}
}
