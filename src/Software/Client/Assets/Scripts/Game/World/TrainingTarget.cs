using UnityEngine;

namespace World
{
	/// <summary>
	/// A practice dummy spawned for the unit preview (UnitPreviewManager): something to shoot at, with a damageable
	/// whose life is set by the preview.
	/// </summary>
	[RequireComponent(typeof(Damageable))]
	public class TrainingTarget : MonoBehaviour
	{
		private Damageable _damageable;

		public Damageable Damageable
		{
			get
			{
				if (_damageable == null)
				{
					_damageable = GetComponent<Damageable>();
				}

				return _damageable;
			}
		}
	}
}
