/*
 * One-shot setup that, when the login response's client variables ask for static joysticks, pins
 * the sibling UltimateJoystick at a fixed custom spacing and then removes itself; in every other
 * case it removes itself without touching the joystick.
 */
using Assets.Scripts.Networking.Meta;
using UnityEngine;

namespace Assets.Scripts.Controls
{
    /// <summary>
    /// In charge of controlling the joystick variable change based on the client variables of the login response
    /// </summary>
    [RequireComponent(typeof(UltimateJoystick))]
    public class JoystickComponentController : MonoBehaviour
    {
        [SerializeField]
        [Tooltip("The position in which to place the static joystick (if turned to static)")]
        private Vector2 _staticControllerPosition = new Vector2(6f, 8f);

        private void Awake()
        {
            // A missing login response or missing client variables is treated the same as a false
            // flag, so the joystick keeps its own settings.
            if (MetaServerWrapper.LoginResponse == null ||
                MetaServerWrapper.LoginResponse.ClientVariables == null ||
                !MetaServerWrapper.LoginResponse.ClientVariables.IsStaticJoysticks)
            {
                Destroy(this);
                return;
            }

            var joystickUi = GetComponent<UltimateJoystick>();
            
            joystickUi.customSpacing_X = _staticControllerPosition.x;
            joystickUi.customSpacing_Y = _staticControllerPosition.y;
            joystickUi.dynamicPositioning = false;
            joystickUi.UpdatePositioning();
            joystickUi.ResetJoystick();

            Destroy(this);
        }
    }
}
