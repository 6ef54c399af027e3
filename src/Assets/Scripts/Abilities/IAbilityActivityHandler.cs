namespace Assets.Scripts.Abilities
{
	// A component that reacts each time the ability beside it activates (BaseAbilityActivityHandler).
	public interface IAbilityActivityHandler
	{
		void AbilityActivated();
	}
}
