/*
 * Pressing Z destroys the last spawned effect, if any, and then spawns, places and plays a fresh
 * copy of the prefab here, so at most one test instance exists.
 */
using UnityEngine;

namespace Assets.Scripts.FX
{
    public class EffectTester : MonoBehaviour
    {
        public BaseEffect BaseEffectPrefab;
        private BaseEffect _previous;

        private void Update()
        {
            if (Input.GetKeyDown(KeyCode.Z))
            {
                if (_previous != null)
                {
                    Destroy(_previous.gameObject);
                }

                _previous = Instantiate(BaseEffectPrefab);
                _previous.transform.position = transform.position;
                _previous.Play();
            }
        }
    }
}
