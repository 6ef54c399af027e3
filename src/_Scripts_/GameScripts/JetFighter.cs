/*
 * An air unit that never turns to face the auto-aim direction. Its camera target is the base
 * follow offset carried into its local space by TransformPoint, so the offset turns and scales
 * with the jet. On clients that are not the server, its Rigidbody is removed.
 */
using Assets.Scripts;
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Units;
using Beebyte.Obfuscator;
using CobraNewtonsoft.Json;
using UnityEngine;


[Skip]
[JsonObject(memberSerialization: MemberSerialization.OptIn)]
public class JetFighter : AirUnit
{
    [SerializeField]
    [JsonProperty]
    private float _rotationSpeed = 2f;
    
    protected override void Awake()
    {
        base.Awake();
        AutoAimController.ShouldFaceAutoAimDirection = false;
    }

    protected override Vector3 GetViewArea(PlayerInputCommandInput input)
    {
        return transform.TransformPoint(CameraController.OriginalCameraFollowDelta);
    }

    public override void OnStartClient()
    {
        base.OnStartClient();

        //Clients do not handle velocity as of now, it is implemented using server syncing
        if (!isServer)
        {
            Destroy(GetComponent<Rigidbody>());
        }
    }
}
