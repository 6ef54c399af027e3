using UnityEngine;

namespace MideRel.Textures.Composites
{
	/// <summary>
	/// Immutable result of loading one texture, plus a caller-supplied identifier of any type,
	/// which it holds unchanged.
	/// </summary>
	public class TextureLoadDataWithIdentifier
	{
		public TextureLoadDataWithIdentifier(object identifier, bool didLoad, Texture2D texture)
		{
			Identifier = identifier;
			DidLoad = didLoad;
			Texture = texture;
		}

		public object Identifier { get; private set; }
		public bool DidLoad { get; private set; }
		public Texture2D Texture { get; private set; }
	}
}
