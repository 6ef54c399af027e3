/*
 * Fills a dropdown with the names of every SegmentData asset in the Resources Segments folder, and
 * once this object starts on a server, spawns the segment chosen there after a short delay. The
 * choice is read from the dropdown only when the delay ends.
 */
using Assets.Scripts.LevelDesign;
using Assets.Scripts.Managers;
using Assets.Scripts.Types;
using Assets.Scripts.Utils;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.NetworkSystem;
using UnityEngine.UI;

namespace LevelDesign
{
    public class SegmentSpawner : NetworkBehaviour
    {
        private const float TIME_TO_WAIT_BEFORE_SPAWNING_SEGMENT = 0.5f;

        [SerializeField]
        [Tooltip("A UI dropdown containing all of the available segments")]
        private Dropdown _dropdown;

        private void Awake()
        {
            // Option labels are the asset names, which SpawnSegment later passes back as the
            // segment key.
            var dataObjects = Resources.LoadAll<SegmentData>("Segments");
            var keys = dataObjects.Select(x => x.name).ToList();

            _dropdown.ClearOptions();
            _dropdown.AddOptions(keys);
        }

        public void StartServer()
        {
            WelrenexNetworkManager.Instance.SimpleServer(true);
        }

        public override void OnStartServer()
        {
            base.OnStartServer();
            // Waits half a second, then spawns whatever option is selected at that moment.
            PromiseUtils.WaitFor(TIME_TO_WAIT_BEFORE_SPAWNING_SEGMENT).Done(SpawnSegment);
        }

        private void SpawnSegment()
        {
            SegmentManager.AddSpawnAuthority(SpawnAuthorityType.ClientOnly);
            NetworkedSegmentManager.Instance.SpawnSegmentServerPromise(_dropdown.options[_dropdown.value].text);
        }
    }
}
