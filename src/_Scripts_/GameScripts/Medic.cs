/*
 * A humanoid unit that changes one thing after base setup in Awake: it stops turning to face the
 * auto-aim direction.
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
    public class Medic : BaseHumanoidUnit {
        protected override void Awake()
        {
            base.Awake();
            AutoAimController.ShouldFaceAutoAimDirection = false;
        }
    }
}
