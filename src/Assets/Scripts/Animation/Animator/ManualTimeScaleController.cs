/*
 * Component that only stores a public time-scale number, 1 by default, with no logic of its own.
 */
using UnityEngine;

namespace Assets.Scripts.AnimatorScripts {
	public class ManualTimeScaleController : MonoBehaviour {
		public float ManualTimeScale = 1f;
	}
}
