/*
 * Server-side base for short-lived trigger objects. Spawn caches the collider and schedules
 * SelfDestruct after lifeTime seconds. Until then, every trigger entry is passed to the subclass's
 * Activate. Each server-marked method logs a warning and returns when no server is active, so on a
 * pure client nothing activates or self-destructs.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Weapons
{
	[RequireComponent(typeof(BoxCollider))]
	public abstract class BaseActivator : NetworkBehaviour
	{
		private Collider _trailCollider;

		protected Collider TrailCollider
		{
			get { return this._trailCollider; }
		}

		/// <summary>
		/// Only called on the server because it's server authoritative
		/// </summary>
		[Server]
		public virtual void Spawn(float lifeTime)
		{
			if (!NetworkServer.active)
			{
				Debug.LogWarning("[Server] function 'System.Void Assets.Scripts.Weapons.BaseActivator::Spawn(System.Single)' called on client");
				return;
			}
			// Cached here rather than in Awake, so TrailCollider stays null until Spawn has run.
			this._trailCollider = GetComponent<Collider>();
			Invoke("SelfDestruct", lifeTime);
		}

		[Server]
		private void OnTriggerEnter(Collider other)
		{
			if (!NetworkServer.active)
			{
				Debug.LogWarning("[Server] function 'System.Void Assets.Scripts.Weapons.BaseActivator::OnTriggerEnter(UnityEngine.Collider)' called on client");
				return;
			}
			Activate(other);
		}

		[Server]
		protected abstract void Activate(Collider other);

		[Server]
		protected virtual void SelfDestruct()
		{
			if (!NetworkServer.active)
			{
				Debug.LogWarning("[Server] function 'System.Void Assets.Scripts.Weapons.BaseActivator::SelfDestruct()' called on client");
				return;
			}
			Destroy(gameObject);
		}
	}
}
