using UnityEngine;

namespace MideRel.Textures.Composites
{
	/// <summary>
	/// Result of a batch texture load as a flags array and a textures array, both stored by
	/// reference as given.
	/// </summary>
	public class TexturesLoadData
	{
		public TexturesLoadData(bool[] didLoad, Texture2D[] textures)
		{
			DidLoad = didLoad;
			Textures = textures;
		}

		public bool[] DidLoad { get; private set; }
		public Texture2D[] Textures { get; private set; }
	}
}
