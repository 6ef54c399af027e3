/*
 * Turns effect requests into pooled visual effects positioned and scaled in the world, and replays
 * server-side requests on every client. Awake sets the single Instance and builds lookup tables
 * from the serialized lists; the spawn helpers then draw effects from the per-type pools. Area
 * effects get a multiplier picked by whether the effect belongs to the local player. On the
 * server, PlayEffectOnClients writes the arguments into a network message. Each client unpacks
 * that message in InvokeRpcRpcPlayEffectOnClients and plays the effect in RpcPlayEffectOnClients,
 * which also applies type-specific durations.
 */
using System.Collections.Generic;
using Assets.Scripts.FX;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Units;
using Assets.Scripts.Utils;
using Assets.Scripts.Utils.ObjectPool;
using Themes;
using UnityEngine;
using UnityEngine.Networking;

public class EffectManager : NetworkBehaviour
{
    /// <summary>
    /// Set in Awake by the first instance to wake; any later instance removes its own component and
    /// leaves this unchanged.
    /// </summary>
    public static EffectManager Instance { get; private set; }

    #region Declarations

    [Header("Bullet Trail Materials")]
    [SerializeField, Tooltip("The color to apply to renderer materials of a local player owned bullet trail")]
    protected Material _remoteBulletMaterial;

    [SerializeField, Tooltip("The color to apply to renderer materials of a remotely owned bullet trail")]
    protected Material _localBulletMaterial;

    [SerializeField, Tooltip("The color to apply to renderer materials of a local player owned bullet trail")]
    protected Material _remoteRailBulletMaterial;

    [SerializeField, Tooltip("The color to apply to renderer materials of a remotely owned bullet trail")]
    protected Material _localRailBulletMaterial;

    [Header("Effect Prefabs"), Space, SerializeField]
    private List<EffectContainer> _effectPrefabs;

    /// <summary>
    /// Filled once in Init from _effectPrefabs, so only types listed there can be spawned; the rest
    /// make GetPooledObject log an error and return null.
    /// </summary>
    private readonly Dictionary<EffectType, ObjectPool<BaseEffect>> _effectPools =
        new Dictionary<EffectType, ObjectPool<BaseEffect>>();

    [Header("Mechanical Explosions"), Space, Tooltip("A list describing the desired mechanical scale for a mechanical unit type"), SerializeField]
    private List<UnitTypeScale> _mechanicalUnitExplosionScales;

    private readonly Dictionary<UnitType, float> _mechanicalUnitExplosionScalesDictionary = new Dictionary<UnitType, float>();

    public const float UNUSED = 0f;
    private const float DEFAULT_SCALE = 1f;

    /// <summary>
    /// Identifier that ties the outgoing RPC message to its handler; assigned and registered in the
    /// static constructor.
    /// </summary>
    private static int kRpcRpcPlayEffectOnClients;

    [Header("Remote Handling"), Header("Scaling"), Tooltip("A scale reduction multiplier for a local area effect"), SerializeField]
    private float _localEffectScaleMultiplier = DEFAULT_SCALE;

    [Tooltip("A scale increase multiplier for a remote area effect"), SerializeField]
    private float _remoteEffectScaleMultiplier = DEFAULT_SCALE;

    [Header("Shield Effect Scales"), Space, Tooltip("A list describing the desired shield scale for a unit type"), SerializeField]
    private List<UnitTypeScale> _unitShieldScales = new List<UnitTypeScale>();

    [Tooltip("The default mechanical explosion scale, if type is not specified on list"), SerializeField]
    private float _defaultMechanicalExplosionScale = 5f;

    [Tooltip("The default shield scale, if type is not specified on list"), SerializeField]
    private float _defaultShieldScale = 3f;

    private readonly Dictionary<UnitType, float> _unitShieldScalesDictionary = new Dictionary<UnitType, float>();

    [Header("Remote Monster Range Indication"), Space, Tooltip("The scaling to apply to bruiser flame breath when playing the bruiser"), SerializeField]
    private float _bruiserFlameBreathScaleMultiplayerSelf = 0.85f;

    [Tooltip("The scaling to apply to bruiser flame breath when playing the army"), SerializeField]
    private float _bruiserFlameBreathScaleMultiplayerArmy = 1.15f;

    #region Accesors

    public float LocalEffectScaleMultiplier
    {
        get { return _localEffectScaleMultiplier; }
    }
    public float RemoteEffectScaleMultiplier
    {
        get { return _remoteEffectScaleMultiplier; }
    }

    public Material LocalBulletMaterial
    {
        get { return _localBulletMaterial; }
    }
    public Material RemoteBulletMaterial
    {
        get { return _remoteBulletMaterial; }
    }

    public Material LocalRailBulletMaterial
    {
        get { return _localRailBulletMaterial; }
    }
    public Material RemoteRailBulletMaterial
    {
        get { return _remoteRailBulletMaterial; }
    }

    public float BruiserFlameBreathScaleMultiplayerSelf
    {
        get { return _bruiserFlameBreathScaleMultiplayerSelf; }
    }
    public float BruiserFlameBreathScaleMultiplayerArmy
    {
        get { return _bruiserFlameBreathScaleMultiplayerArmy; }
    }

    #endregion

    /// <summary>
    /// One inspector row pairing an effect type with the prefab its pool clones.
    /// </summary>
    [System.Serializable]
    public class EffectContainer
    {
        public EffectType Type;
        public BaseEffect Prefab;
    }



    #endregion

    /// <summary>
    /// Single entry point to the pools for every spawn path here, so an unconfigured type surfaces
    /// as one logged error and a null that callers must check.
    /// </summary>
    private BaseEffect GetPooledObject(EffectType effectType)
    {
        if (_effectPools.ContainsKey(effectType) == false)
        {
            Debug.LogErrorFormat("Tried to get effect of type {0} but not such key found in effect pools dictionary", effectType);
            return null;
        }

        return _effectPools[effectType].Get();
    }

    /// <summary>
    /// Missing types fall back to _defaultMechanicalExplosionScale (5 unless changed in the
    /// inspector) and log an error.
    /// </summary>
    public float GetMechanicalExplosionScaleByType(UnitType unitType)
    {
        if (_mechanicalUnitExplosionScalesDictionary.ContainsKey(unitType) == false)
        {
            Debug.LogErrorFormat("Tried to get mechanical explosion scale but unit type {0} was not found in dictionary", unitType);

            return _defaultMechanicalExplosionScale;
        }

        return _mechanicalUnitExplosionScalesDictionary[unitType];
    }

    /// <summary>
    /// Unlike the explosion lookup, a missing type falls back to _defaultShieldScale silently,
    /// because a unit without an entry is allowed here.
    /// </summary>
    public float GetShieldScaleByType(UnitType unitType)
    {
        if (_unitShieldScalesDictionary.ContainsKey(unitType) == false)
        {
            return _defaultShieldScale;
        }

        return _unitShieldScalesDictionary[unitType];
    }



    #region Networked Effect Helper Functions

    /// <summary>
    /// EffectType.None and unconfigured types both return null without playing anything.
    /// </summary>
    public BaseEffect InstantiateAndPlayEffect(EffectType type, Vector3 position, float scale = DEFAULT_SCALE)
    {
        if (type == EffectType.None)
        {
            return null;
        }

        var effectObj = GetPooledObject(type);

        if (effectObj == null)
        {
            return null;
        }

        effectObj.transform.position = position;
        effectObj.transform.localScale = Vector3.one * scale;

        effectObj.Play();

        return effectObj;
    }

    /// <summary>
    /// Same as InstantiateAndPlayEffect but without Play, so the caller can configure the effect
    /// before starting it.
    /// </summary>
    public BaseEffect InstantiateEffect(EffectType type, Vector3 position, float scale = DEFAULT_SCALE)
    {
        if (type == EffectType.None)
        {
            return null;
        }

        var effectObj = GetPooledObject(type);

        if (effectObj == null)
        {
            return null;
        }

        effectObj.transform.position = position;
        effectObj.transform.localScale = Vector3.one * scale;

        return effectObj;
    }

    public BaseEffect SpawnNetworkedScaledEffect(EffectType type, Vector3 position, float localScale, bool isMine, bool autoplay = true)
    {
        BaseEffect effect = null;

        if (autoplay)
        {
            effect = InstantiateAndPlayEffect(type, position, localScale);
        }
        else
        {
            effect = InstantiateEffect(type, position, localScale);
        }

        if (effect == null)
        {
            return null;
        }

        // Non-area effects keep factor 1. Area effects use the local multiplier when the local
        // player is not an army unit or the effect is theirs, and the remote one otherwise. For
        // example, localScale 2 with a local multiplier of 0.5 gives 1. Area effects need
        // PlayerControllerClient.Me.Unit to be set.
        var scaleMultiplier = effect.IsAreaEffect == false
            ? DEFAULT_SCALE
            : PlayerControllerClient.Me.Unit.Type.IsArmyUnitType() == false || isMine
                ? _localEffectScaleMultiplier
                : _remoteEffectScaleMultiplier;

        effect.transform.localScale = Vector3.one * localScale * scaleMultiplier;

        return effect;
    }

    public BaseEffect SpawnNetworkedScaledEffect(EffectType type, Vector3 position, float localScale, bool isMine, Quaternion rotation, bool autoplay = true)
    {
        var effect = SpawnNetworkedScaledEffect(type, position, localScale, isMine, autoplay);

        if (effect == null)
        {
            return null;
        }

        effect.transform.rotation = rotation;

        return effect;
    }

    /// <summary>
    /// The position and rotation are first applied in world space, then reapplied as local values
    /// after parenting, so both are read relative to parent.
    /// </summary>
    public BaseEffect SpawnNetworkedScaledEffect(EffectType type, Vector3 position, float localScale, bool isMine, Quaternion rotation, Transform parent)
    {
        var effect = SpawnNetworkedScaledEffect(type, position, localScale, isMine, rotation);

        if (effect == null)
        {
            return null;
        }

        effect.transform.SetParent(parent);
        effect.transform.localPosition = position;
        effect.transform.localRotation = rotation;

        return effect;
    }

    /// <summary>
    /// Plays a beam from the start point, stretches its local z to the distance between the points,
    /// then turns it to face the end. Along z this assumes the prefab spans one unit.
    /// </summary>
    public BaseEffect SpawnFromToEffect(EffectType type, Vector3 from, Vector3 to)
    {
        var beamEffect = InstantiateAndPlayEffect(EffectType.BuffBeam, from);

        if (beamEffect == null)
        {
            return null;
        }

        beamEffect.transform.localScale = new Vector3(DEFAULT_SCALE, DEFAULT_SCALE, (from - to).magnitude);
        beamEffect.transform.LookAt(to);

        return beamEffect;
    }

    #endregion



    #region MonoBehaviour Functions

    private void Awake()
    {
        if ((Instance != null) && (Instance != this))
        {
            // Removes only this component; the GameObject stays.
            Destroy(this);
            return;
        }

        Instance = this;

        Init();
    }

    /// <summary>
    /// Dictionary.Add throws on a repeated type, which aborts the rest of Init. Null rows are
    /// skipped in the first two lists but not in the shield list.
    /// </summary>
    private void Init()
    {
        foreach (var effectPrefabObj in _effectPrefabs)
        {
            if (effectPrefabObj == null)
            {
                Debug.LogWarning("Corrupted serialized array (empty / corrupt node) on " +
                    "Game Scene > Networked Logic > EffectManager > Effect Prefabs - Skipping");
                continue;
            }

            _effectPools.Add(effectPrefabObj.Type, ObjectPool<BaseEffect>.GetOrCreatePool(effectPrefabObj.Prefab));
        }

        foreach (var mechanicalExplosionScale in _mechanicalUnitExplosionScales)
        {
            if (mechanicalExplosionScale == null)
            {
                Debug.LogWarning("Corrupted serialized array (empty / corrupt node) on " +
                    "Game Scene > Networked Logic > EffectManager > Mechanical Unit Explosion Scale - Skipping");
                continue;
            }

            _mechanicalUnitExplosionScalesDictionary.Add(mechanicalExplosionScale.UnitType, mechanicalExplosionScale.Scale);
        }

        foreach (var unitShieldScale in _unitShieldScales)
        {
            _unitShieldScalesDictionary.Add(unitShieldScale.UnitType, unitShieldScale.Scale);
        }
    }

    #endregion



    #region RPC Functions
    /// <summary>
    /// Does nothing on clients or for EffectType.None. A default ownerNetIt has value 0, which
    /// clients treat as not owned by anyone.
    /// </summary>
    [Server]
    public void PlayEffectOnClients(EffectType type, Vector3 position, float scale, float duration, NetworkInstanceId ownerNetIt = default(NetworkInstanceId))
    {
        if (!NetworkServer.active)
        {
            Debug.LogWarning("[Server] function 'System.Void EffectManager::PlayEffectOnClients(EffectType,UnityEngine.Vector3,System.Single,System.Single,UnityEngine.Networking.NetworkInstanceId)' called on client");
            return;
        }

        if (type == EffectType.None)
        {
            return;
        }

        CallRpcPlayEffectOnClients(type, position, scale, duration, ownerNetIt);
    }

    [ClientRpc(channel = 1)]
    private void RpcPlayEffectOnClients(EffectType type, Vector3 position, float scale, float duration, NetworkInstanceId ownerNetIt)
    {
        var effect = GetPooledObject(type);

        if (effect == null)
        {
            return;
        }

        // True only when the local player has a unit and the nonzero owner id matches that unit's
        // netId.
        var ownedObj = PlayerControllerClient.Me && PlayerControllerClient.Me.Unit && ownerNetIt.Value != 0U && ownerNetIt == PlayerControllerClient.Me.Unit.netId;

        // Area effects owned by the local player are scaled by the remote multiplier here, unlike
        // the local-versus-remote choice in SpawnNetworkedScaledEffect.
        if (ownedObj && effect.IsAreaEffect)
        {
            scale *= _remoteEffectScaleMultiplier;
        }

        effect.transform.position = position;
        effect.transform.localScale = Vector3.one * scale;

        // Duration means different things by type: cocoon transformation time, slow-area particle
        // lifetime, or icicle sink time. Other types ignore it.
        if (type == EffectType.Cocoon)
        {
            var cocoonController = effect as CocoonController;

            if (cocoonController != null)
            {
                cocoonController.TransformationDuration = duration;
            }
        }

        if (type == EffectType.SlowArea)
        {
            effect.ParticleLifetime = duration;
        }

        if (type == EffectType.Icicles)
        {
            // Runs on this manager, so the sink coroutine stops if the manager is disabled, not
            // when the effect is recycled.
            StartCoroutine((effect as IciclesEffect).PlaySinkAnimationAndSound(duration));
        }

        effect.Play();
    }
    #endregion
        void UNetVersion() {}

    /// <summary>
    /// The arguments are read in the order CallRpcPlayEffectOnClients writes them: type as int,
    /// position, scale, duration, owner id. Changing one side without the other misreads the
    /// message.
    /// </summary>
    protected static void InvokeRpcRpcPlayEffectOnClients(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcPlayEffectOnClients called on server.");
            return;
        }
        ((EffectManager)obj).RpcPlayEffectOnClients((EffectType)reader.ReadInt32(), reader.ReadVector3(), (float)reader.ReadSingle(), (float)reader.ReadSingle(), reader.ReadNetworkId());
    }

    /// <summary>
    /// Builds the message header, including the RPC id and this object's netId, then appends the
    /// arguments and sends it on channel 1, the channel named on RpcPlayEffectOnClients.
    /// </summary>
    public void CallRpcPlayEffectOnClients(EffectType type, Vector3 position, float scale, float duration, NetworkInstanceId ownerNetIt)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("RPC Function RpcPlayEffectOnClients called on client.");
            return;
        }

        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)2);
        networkWriter.WritePackedUInt32((uint)kRpcRpcPlayEffectOnClients);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        networkWriter.Write((int)type);
        networkWriter.Write(position);
        networkWriter.Write(scale);
        networkWriter.Write(duration);
        networkWriter.Write(ownerNetIt);
        SendRPCInternal(networkWriter, 1, "RpcPlayEffectOnClients");
    }

    /// <summary>
    /// Registering the delegate lets an incoming message carrying kRpcRpcPlayEffectOnClients be
    /// dispatched to InvokeRpcRpcPlayEffectOnClients on this type.
    /// </summary>
    static EffectManager()
    {
        kRpcRpcPlayEffectOnClients = -1126567022;
        NetworkBehaviour.RegisterRpcDelegate(typeof(EffectManager), kRpcRpcPlayEffectOnClients, new NetworkBehaviour.CmdDelegate(EffectManager.InvokeRpcRpcPlayEffectOnClients));
        NetworkCRC.RegisterBehaviour("EffectManager", 0);
    }

    /// <summary>
    /// No synchronized state: nothing is written, and false reports that nothing changed.
    /// </summary>
    public override bool OnSerialize(NetworkWriter writer, bool forceAll)
    {
        bool flag = default(bool);
        return flag;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
    }
}
