/*
 * Pairs an attribute with a formula string. Read as arithmetic, the default gives 110 for BASE 100
 * at LEVEL 3, adding 5% of the base per level above 1.
 */
using Assets.Abilities;
using CobraNewtonsoft.Json;
using UnityEngine;

namespace Assets.Scripts.Abilities
{
	[System.Serializable, JsonObject(MemberSerialization.OptIn)]
	public class FormulaData
	{
		public SimpleAttributeType Attribute
		{
			get { return _attribute; }
		}
		[JsonProperty, SerializeField]
		private SimpleAttributeType _attribute;

		public string Formula
		{
			get { return _formula; }
		}
		[JsonProperty, SerializeField]
		private string _formula = "{BASE}+{BASE}*({LEVEL}-1)*0.05";
	}
}
