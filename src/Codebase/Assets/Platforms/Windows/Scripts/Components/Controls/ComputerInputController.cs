/*
 * Desktop reader that builds the command from the Horizontal and Vertical axes, held mouse buttons
 * and a raycast from the mouse. Fire buttons report held state on every call. The aim angle points
 * from the player's unit to where the cursor ray hits scene geometry.
 */
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Utils;
using UnityEngine;

namespace Assets.Scripts.Controls
{
    public class ComputerInputController : BasePlayerInputController
    {
        protected override PlayerInputCommandInput InternalGetInput()
        {
            return new PlayerInputCommandInput(GetMovementAngle(), GetFiringAngle())
            {
                IsFire1 = GetFirstButton(),
                IsFire2 = GetSecondaryButton(),
                IsFire3 = GetTertiaryButton()
            };
        }

        private short GetMovementAngle()
        {
            // Raw axes give unsmoothed values, and rotating them by the camera's yaw turns them
            // into a world-space direction.
            Vector3 movementDirWorldSpace = Quaternion.Euler(0, MonoSingleton<CameraManager>.instance.CameraRotationY, 0)
                                   * new Vector3(Input.GetAxisRaw("Horizontal"), 0, Input.GetAxisRaw("Vertical"));
            
            return movementDirWorldSpace.AsShortAngle();
        }

        private bool GetFirstButton()
        {
            return Input.GetMouseButton(0);
        }

        private bool GetSecondaryButton()
        {
            return Input.GetMouseButton(1);
        }

        private bool GetTertiaryButton()
        {
            return Input.GetMouseButton(2);
        }

        private short GetFiringAngle()
        {
            RaycastHit hit;
            short angle = short.MaxValue;
            // When the ray hits no collider, the angle stays short.MaxValue, as in the mobile
            // no-aim case.
            if (Physics.Raycast(MonoSingleton<CameraManager>.instance.GameCamera.ScreenPointToRay(Input.mousePosition), out hit, float.PositiveInfinity))
            {
                Vector3 aimTargetPositionOnMap = hit.point;
                // The hit point is flattened to height 0 before the direction from the unit is
                // taken.
                aimTargetPositionOnMap.y = 0;
                Vector3 aimDirection = (aimTargetPositionOnMap - PlayerController.Unit.transform.position).normalized;
                angle = aimDirection.AsShortAngle();
            }

            return angle;
        }
    }
}
