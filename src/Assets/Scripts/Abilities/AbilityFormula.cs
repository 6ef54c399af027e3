using Assets.Scripts.Types;
using CobraNewtonsoft.Json;
using UnityEngine;

namespace Assets.Scripts.Abilities
{
	// The upgrade formulas of one ability, an entry of AbilityFormulasConfiguration (AbilityType.None holds the fallbacks).
	[System.Serializable, JsonObject(MemberSerialization.OptIn)]
	public class AbilityFormula
	{
		public AbilityType Ability
		{
			get { return _ability; }
		}
		[JsonProperty, SerializeField]
		private AbilityType _ability;

		public FormulaData[] Formulas
		{
			get { return _formulas; }
		}
		[JsonProperty, SerializeField]
		private FormulaData[] _formulas = new FormulaData[0];
	}
}
