/*
 * Concrete networked unit whose client update step adds no work.
 */
using UnityEngine;

namespace Assets.Scripts.Units.Network {
	public class BaseNetworkedVelocityUnit : BaseNetworkedUnit {
		protected override void InternalUpdate () { }
	}
}
