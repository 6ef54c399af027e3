/*
 * A base unit whose camera view area is its own position, with no offset and no lead from input.
 */
using Assets.Scripts;
using Assets.Scripts.Networking.V2.Player;
using Beebyte.Obfuscator;
using CobraNewtonsoft.Json;
using UnityEngine;

namespace Assets.Scripts.Units.Army
{
    [Skip]
    [JsonObject(memberSerialization: MemberSerialization.OptIn)]
    public class Mech : BaseUnit
    {
        protected override Vector3 GetViewArea(PlayerInputCommandInput input)
        {
            return transform.position;
        }
    }
}
