/*
 * Keeps a single EventSystemManager across scene loads: the first to wake persists, and any later
 * one destroys its own whole GameObject.
 */
using UnityEngine;
using Assets.Scripts.Managers;

namespace Assets.Scripts.UI
{
    public class EventSystemManager : MonoBehaviour
    {
        private static EventSystemManager _instance;

        private void Awake()
        {
            if (_instance)
            {
                Destroy(gameObject);
            }
            else
            {
                _instance = this;
                DontDestroyOnLoad(gameObject);
            }
        }
    }
}
