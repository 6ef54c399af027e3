using UnityEngine;

namespace MideRel.Textures.Composites
{
	/// <summary>
	/// Immutable result of loading one texture: whether the load succeeded, and the texture it
	/// produced.
	/// </summary>
	public class TextureLoadData
	{
		public TextureLoadData(bool didLoad, Texture2D texture)
		{
			DidLoad = didLoad;
			Texture = texture;
		}

		public bool DidLoad {get; private set; }
		public Texture2D Texture { get; private set; }
	}
}
