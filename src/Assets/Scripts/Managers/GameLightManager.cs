/*
 * Sets a directional light's rotation and color to match the active theme each time a level
 * segment finishes spawning. It listens to both the client and server segment events and
 * unsubscribes on destroy, so the static events hold no destroyed instance. The server path only
 * acts when this process is also a client.
 */
using System.Collections.Generic;
using Assets.Scripts.Managers;
using Themes;
using UnityEngine;

namespace Managers
{
    [RequireComponent(typeof(Light))]
    public class GameLightManager : MonoBehaviour
    {

        [SerializeField]
        private List<GameLightData> _gameLightDataList;

        private Light _light;

        private void Awake()
        {
            _light = GetComponent<Light>();
            NetworkedSegmentManager.PostSegmentSpawnClient +=
                        OnPostSegmentSpawnClient;
            NetworkedSegmentManager.PostSegmentSpawnServer +=
                        OnPostSegmentSpawnServer;
        }

        private void OnDestroy()
        {
            NetworkedSegmentManager.PostSegmentSpawnClient -=
                        OnPostSegmentSpawnClient;
            NetworkedSegmentManager.PostSegmentSpawnServer -=
                        OnPostSegmentSpawnServer;
        }

        private void OnPostSegmentSpawnServer()
        {
            // A server without a local client has nothing to render, so only a host applies the
            // light here.
            if (WelrenexNetworkManager.IsClient == false) { return; }
            SetupLight();
        }

        private void OnPostSegmentSpawnClient(string segmentname, Vector3 center,
                                              Vector3 extents)
        {
            SetupLight();
        }

        private void SetupLight()
        {
            // The first entry matching the active theme wins. A missing theme logs an error and
            // leaves the light as it was.
            var data = _gameLightDataList.Find(lightData => lightData.Theme == ThemeManager.ActiveTheme);

            if (data == null)
            {
                Debug.LogErrorFormat("Unable to find GameLightData for theme: {0}", ThemeManager.ActiveTheme);
                return;
            }

            transform.localRotation = Quaternion.Euler(data.Rotation);
            _light.color = data.LightColor;
        }
    }

    /// <summary>
    /// One inspector row giving a theme's light color and its Euler rotation in degrees.
    /// </summary>
    [System.Serializable]
    public class GameLightData
    {
        public Types.ThemeType Theme;
        public Color LightColor;
        public Vector3 Rotation;
    }
}
