/*
 * Turns the on-screen joysticks and ability buttons from ControlManager into one
 * PlayerInputCommandInput per call. Movement and aim stick positions are rotated by the camera's Y
 * rotation into world-space angles. The aim stick's magnitude is kept in _aimMagnitude between
 * calls: the firing-angle code writes it and the three fire-button checks read it, so in
 * dual-stick mode an off-centre aim stick sets all three fire flags.
 */
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Utils;
using UnityEngine;

namespace Assets.Scripts.Controls
{
    public class MobilePlayerInputController : BasePlayerInputController
    {
        private const float MIN_AIM_MAGNITUDE = 0.1f;

        private float _aimMagnitude;

        protected override void InternalInit()
        {
            base.InternalInit();
            // The base call keeps the tap-listening subscriptions, and the manager is then
            // switched to mobile controls, which starts them disabled.
            MonoSingleton<ControlManager>.instance.SetMobileControls();
        }

        protected override PlayerInputCommandInput InternalGetInput()
        {
            // Constructor arguments are evaluated before the initializer, so GetFiringAngle
            // updates _aimMagnitude before IsFire1 to IsFire3 read it in the same call.
            PlayerInputCommandInput input = new PlayerInputCommandInput(GetMovementAngle(), GetFiringAngle())
            {
                IsFire1 = GetFirstButton(),
                IsFire2 = GetSecondaryButton(),
                IsFire3 = GetTertiaryButton(),
                ClientOnlyMovementMagnitude = MonoSingleton<ControlManager>.instance.MovementJoystick.GetDistance()
            };

            return input;
        }

        private short GetMovementAngle()
        {
            var movementInput = MonoSingleton<ControlManager>.instance.MovementJoystick.GetPosition();
            
            //Prevent error to jumping character when joystick controls are disabled due to fail
            if (movementInput.magnitude < 0.01f)
            {
                movementInput = Vector2.zero;
            }
            
            return (Quaternion.Euler(0, MonoSingleton<CameraManager>.instance.CameraRotationY, 0) * movementInput.AsVector3()).AsShortAngle();
        }

        private bool GetFirstButton()
        {
            return (MonoSingleton<ControlManager>.instance.IsFireButton && MonoSingleton<ControlManager>.instance.IsFireButtonClicked || _aimMagnitude > 0);
        }

        private bool GetSecondaryButton()
        {
            return (MonoSingleton<ControlManager>.instance.IsFireButton && MonoSingleton<ControlManager>.instance.IsSecondaryFireButtonClicked || _aimMagnitude > 0);
        }

        private bool GetTertiaryButton()
        {
            return (MonoSingleton<ControlManager>.instance.IsFireButton && MonoSingleton<ControlManager>.instance.IsTertiaryFireButtonClicked || _aimMagnitude > 0);
        }

        private short GetFiringAngle()
        {
            // In fire-button mode the attack stick is ignored, and short.MaxValue is returned as
            // the value that carries no direction.
            if (MonoSingleton<ControlManager>.instance.IsFireButton)
            {
                // Make sure to stop the aiming.
                _aimMagnitude = 0;

                // Auto-aim to the forward direction.
                return short.MaxValue;
            }

            var attackInput = MonoSingleton<ControlManager>.instance.AttackJoystick.GetPosition();

            //the function GetPosition do not return any value between X:(-0.4, 0.4), Y:(-0.4, 0.4)
            if (attackInput == Vector2.zero && MonoSingleton<ControlManager>.instance.AttackJoystick.GetJoystickState())
            {
                attackInput = new Vector2(MIN_AIM_MAGNITUDE, 0f);
            }

            short angle = short.MaxValue;
            // These checks see the _aimMagnitude left by the previous call, because it is only
            // updated below.
            if (GetFirstButton() || GetSecondaryButton())
            {
                if (attackInput.magnitude > MIN_AIM_MAGNITUDE)
                {
                    angle = (Quaternion.Euler(0, MonoSingleton<CameraManager>.instance.CameraRotationY, 0) *
                             attackInput.AsVector3()).AsShortAngle();
                }
            }

            _aimMagnitude = attackInput.magnitude;
            return angle;
        }
    }
}
