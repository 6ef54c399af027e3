/*
 * Tracks a viewer position and answers whether a transform lies within ViewRange of it on the
 * ground plane. Each instance joins a shared static list when Init gives it its unit and leaves
 * the list when destroyed. While a spectate target is set, the area follows that target's position
 * every frame, so range checks measure from the spectated object. ViewRange is the only member
 * marked for JSON serialization.
 */
using System.Collections.Generic;
using Beebyte.Obfuscator;
using CobraNewtonsoft.Json;
using UnityEngine;

namespace Assets.Scripts.Networking {
    [Skip]
    [JsonObject(MemberSerialization.OptIn)]
    public class PlayerNetworkViewArea : MonoBehaviour {
        public static List<PlayerNetworkViewArea> PlayerNetworkViewAreas {
            get { return _playerNetworkViewAreas; }
        }

        /// <summary>
        /// Only Init adds to the list, so an area that was never initialised is never listed, and
        /// calling Init twice lists it twice.
        /// </summary>
        private static readonly List<PlayerNetworkViewArea> _playerNetworkViewAreas = new List<PlayerNetworkViewArea>();

        [JsonProperty]
        public float ViewRange = 50f;

        public BaseUnit Unit {
            get { return _unit; }
        }

        private BaseUnit _unit;

        private Transform _spectateTarget;

        public void Spectate(Spectating.ISpectateable spectateable) {
            _spectateTarget = spectateable.Transform;
        }

        private void Update() {
            // Without a spectate target the area stays where it is.
            if(!transform || _spectateTarget == null) { return; }
            transform.position = _spectateTarget.position;
        }

        public void Init(BaseUnit unit) {
            _unit = unit;
            _playerNetworkViewAreas.Add(this);
        }

        private void OnDestroy() {
            _playerNetworkViewAreas.Remove(this);
        }

        public bool IsObjectWithinView(Transform objectToCheck) {
            Vector3 objectPosition = objectToCheck.position;
            // Height is ignored, so the range is a horizontal circle: a point 30 units up and 40
            // across is 40 away, which is within the default 50.
            objectPosition.y = 0f;

            Vector3 viewerPosition = transform.position;
            viewerPosition.y = 0f;

            return Vector3.Distance(objectPosition, viewerPosition) <= ViewRange;
        }
    }
}
