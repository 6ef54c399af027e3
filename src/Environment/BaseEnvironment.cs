/*
 * Base for environment pieces that re-texture themselves whenever a level segment spawns. Awake
 * caches the MeshRenderer, Start subscribes to the segment manager's static spawn events and
 * OnDestroy unsubscribes. Each event passes the subclass's GetTexture result, which may be null,
 * to its Setup.
 */
using Assets.Scripts.Managers;
using UnityEngine;

namespace World
{
    [RequireComponent(typeof(MeshRenderer))]
    public abstract class BaseEnvironment : MonoBehaviour
    {
        protected abstract string FormattedTextureLoadPath { get; }
        protected abstract string FormattedThemeSpecificTextureName { get; }
        protected MeshRenderer MeshRenderer { get; private set; }

        protected abstract Texture GetTexture();

        protected abstract void Setup(Texture texture);

        protected void Awake()
        {
            MeshRenderer = GetComponent<MeshRenderer>();
        }

        protected void Start()
        {
            NetworkedSegmentManager.PostSegmentSpawnClient += OnPostSegmentSpawnClient;
            NetworkedSegmentManager.PostSegmentSpawnServer += OnPostSegmentSpawnServer;
        }

        protected void OnDestroy()
        {
            NetworkedSegmentManager.PostSegmentSpawnClient -= OnPostSegmentSpawnClient;
            NetworkedSegmentManager.PostSegmentSpawnServer -= OnPostSegmentSpawnServer;
        }

        private void OnPostSegmentSpawnServer()
        {
            // The server event applies setup only when this process is also a client, so a
            // headless server skips texture work.
            if (!WelrenexNetworkManager.IsClient) return;

            Setup(GetTexture());
        }

        private void OnPostSegmentSpawnClient(string segmentname, Vector3 center, Vector3 extents)
        {
            Setup(GetTexture());
        }
    }
}
