/*
 * Empty component with no fields or behaviour of its own.
 */
using UnityEngine;

namespace Assets.Scripts.UI
{
    public class AbilityButtonClickMask : MonoBehaviour
    {

    }
}
