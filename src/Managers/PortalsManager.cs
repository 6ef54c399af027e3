/*
 * Server-side registry of live portals that caches the portal with the smallest x position. When
 * the server starts, it subscribes to the static Portal spawn and destroy events and recomputes
 * the cache on each change. It clears both the list and the cache when a round ends. On a client
 * that is not also the server, the component removes itself.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.World;
using MideRel;
using MideRel.Extensions;
using StateMachine.Base;
using UnityEngine.Networking;

namespace Assets.Scripts.Managers
{
	public class PortalsManager : NetworkBehaviour
	{
		private readonly List<Portal> _availablePortals = new List<Portal>();
		private Portal _cachedClosestPortal;

		public static PortalsManager Instance { get; private set; }

		public Portal CachedClostestPortal { get { return _cachedClosestPortal; } }
		public List<Portal> AvailablePortals { get { return _availablePortals; } }

		private void Awake()
		{
			if (Instance != null && Instance != this)
			{
				Destroy(this);
				return;
			}

			Instance = this;
		}

		public override void OnStartClient()
		{
			base.OnStartClient();

			if (!isServer)
			{
				Destroy(this);
				return;
			}
		}

		public override void OnStartServer()
		{
			base.OnStartServer();
			Portal.ServerPortalSpawned += OnServerPortalSpawned;
			Portal.ServerPortalDestroyed += OnServerPortalDestroyed;
			BaseRoundOverState.RoundOverServer += OnRoundOverServer;
		}

		private void OnDestroy()
		{
			// The events are static and outlive this component, so handlers left attached would
			// keep calling into a destroyed manager.
			Portal.ServerPortalSpawned -= OnServerPortalSpawned;
			Portal.ServerPortalDestroyed -= OnServerPortalDestroyed;
			BaseRoundOverState.RoundOverServer -= OnRoundOverServer;
		}

		private void OnRoundOverServer(bool didMonstersWin, List<RoundEndPlayerData> roundEndPlayersData)
		{
			_availablePortals.Clear();
			_cachedClosestPortal = null;
		}

		private void OnServerPortalDestroyed(Portal portal)
		{
			_availablePortals.Remove(portal);
			UpdateClosestToMonstersPortal();
		}

		private void OnServerPortalSpawned(Portal portal)
		{
			_availablePortals.Add(portal);
			UpdateClosestToMonstersPortal();
		}

		private void UpdateClosestToMonstersPortal()
		{
			// For portals at x 5, -3 and 12 the cache becomes the one at -3; an empty list yields
			// null.
			_cachedClosestPortal = !_availablePortals.IsNullOrEmpty() ? _availablePortals.OrderBy(portal => portal.transform.position.x).ToList().First() : null;
		}
	}
}
