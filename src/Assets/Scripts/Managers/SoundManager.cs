/*
 * Stores the music and sound-effect switches in player prefs, raises static events when they
 * change, and plays one-shot clips through two object pools: one for positioned 3D sounds and one
 * for 2D sounds. Most volume multipliers read as zero unless effects are on and the state machine
 * reports a running game. Background music is enabled from the music switch at init and again on
 * every active-scene change. The end-of-match routine ducks the music, plays a victory or defeat
 * clip, then restores the earlier music volume.
 */
using UnityEngine;
using System;
using Assets.Scripts.FX;
using Assets.Scripts.StateMachine;
using Assets.Scripts.Types;
using Assets.Scripts.UI;
using Assets.Scripts.Utils.ObjectPool;
using Assets.Scripts.Utils;

/// <summary>
/// Plays sounds for the different events occurring within the game.
/// </summary>
public class SoundManager : MonoSingleton<SoundManager>
{
    [Tooltip("Prefab for one shot 3D audio source and sound effects source")]
    [SerializeField] private OneShotAudioSource _sfxAudioSourcePrefab;

    [Tooltip("Prefab for one shot 2D audio source and sound effects source")]
    [SerializeField] private OneShotAudioSource _2dsfxAudioSourcePrefab;

    //=========================== music =========================
    [SerializeField] private AudioSource _backgroundMusic;

    [SerializeField] private AudioClip _victorySound;

    [SerializeField] private AudioClip _defeatSound;

    /// <summary>
    /// Player pref keys behind the two switches below, both of which default to on.
    /// </summary>
    private const string MusicPlayerPrefKey = "is_music_on";
    private const string SoundFxPlayerPrefKey = "is_sfx_on";

    /// <summary>
    /// Assigned in Start, so PlayClipAtPoint and Play2DClip depend on Start having run first.
    /// </summary>
    private ObjectPool<OneShotAudioSource> _audioSourcePool;
    private ObjectPool<OneShotAudioSource> _2dAudioSourcePool;

    [SerializeField, Range(0.0f, 1f)]
    [Tooltip("Audio source volume multiplier on general abilities")]
    private float _abilitySoundMultiplier = 0.5f;

    [Tooltip("Audio source volume multiplier on weaopn abilities & effects")]
    [SerializeField, Range(0.0f, 1f)] private float _fireSoundMultiplier = 0.5f;

    [Tooltip("Audio source volume multiplier on ambient sounds by units")]
    [SerializeField, Range(0.0f, 1f)] private float _unitAmbientSoundMultiplier = 0.5f;

    [Tooltip("Audio source volume multiplier on unit death")]
    [SerializeField, Range(0.0f, 1f)] private float _deathSoundMultiplier = 0.7f;

    [SerializeField, Range(0.0f, 1f)]
    [Tooltip("Audio source volume multiplier on all misc sounds")]
    private float _generalSoundMultiplier = 0.5f;

    [Tooltip("The minimum time between ability audio clips to play (for fast weapons such as minigun for example)")]
    [SerializeField, Range(0.0f, 1f)]
    private float _abilitySfxMinBufferTime = 0.06f;

    /// <summary>
    /// Volume passed to Play2DClip for the victory or defeat clip.
    /// </summary>
    [SerializeField] private float _endSoundVolume = 0.3f;

    public static readonly BooleanPlayerPrefField IsMusicOn = new BooleanPlayerPrefField(MusicPlayerPrefKey, true);
    public static readonly BooleanPlayerPrefField IsSoundFxOn = new BooleanPlayerPrefField(SoundFxPlayerPrefKey, true);

    public static event Action<bool> IsMusicOnChanged;
    public static event Action<bool> IsSoundFxOnChanged;

    /// <summary>
    /// The value is stored before the event fires, so listeners that read IsMusicOn see the new
    /// state. The background music source itself is re-evaluated only in SetMusicActive.
    /// </summary>
    public static void SetIsMusicOn(bool isOn)
    {
        IsMusicOn.Value = isOn;
        IsMusicOnChanged.SafeInvoke(isOn);
    }

    public static void SetIsSoundEffectsOn(bool isOn)
    {
        IsSoundFxOn.Value = isOn;
        IsSoundFxOnChanged.SafeInvoke(isOn);
    }

    public OneShotAudioSource InstantiateAudioSource()
    {
        return Instantiate(_sfxAudioSourcePrefab);
    }

    /// <summary>
    /// Bypasses the pools: each call instantiates a fresh prefab copy and hands back only its
    /// AudioSource.
    /// </summary>
    public AudioSource InstansiateSfxAudioSource()
    {
        return Instantiate(_sfxAudioSourcePrefab).AudioSource;
    }

    /// <summary>
    /// Checks only the effects switch, not the game state, so clips still play outside a running
    /// game; a null clip is ignored.
    /// </summary>
    public void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume, float pitch = 1f)
    {
        if (clip == null || !IsSoundFxOn.Value)
            return;

        var oneShotAudioSource = _audioSourcePool.Get();
        oneShotAudioSource.PlayOneShot(clip, position, volume, pitch);
    }

    public void Play2DClip(AudioClip clip, float volume, float pitch = 1f)
    {
        if (clip == null || !IsSoundFxOn.Value)
            return;

        var oneShotAudioSource = _2dAudioSourcePool.Get();
        // Draws from the 2D pool and passes Vector3.zero as the position.
        oneShotAudioSource.PlayOneShot(clip, Vector3.zero, volume, pitch);
    }

    /// <summary>
    /// Unlike the other multipliers, this one is not zeroed when effects are off or the game is not
    /// running.
    /// </summary>
    public float GeneralSoundMultiplier
    {
        get { return _generalSoundMultiplier; }
    }

    public float DeathSoundMultiplier
    {
        // Example: with effects on and state Running this yields 0.7 by default; in any other
        // state, or with effects off, it yields 0.
        get { return IsSoundFxEnabled ? _deathSoundMultiplier : 0f; }
    }

    public float AbilitySoundMultiplier
    {
        get { return IsSoundFxEnabled ? _abilitySoundMultiplier : 0f; }
    }

    public float UnitAmbientSoundMultiplier
    {
        get { return IsSoundFxEnabled ? _unitAmbientSoundMultiplier : 0f; }
    }

    public float AbilitySfxMinBufferTime
    {
        // Falls to 0 under the same gate as the volume multipliers.
        get { return IsSoundFxEnabled ? _abilitySfxMinBufferTime : 0f; }
    }

    public float FireSoundMultiplier
    {
        get { return IsSoundFxEnabled ? _fireSoundMultiplier : 0f; }
    }

    private bool IsSoundFxEnabled
    {
        // Both conditions must hold; CobraStateMachine.Instance is read on every access.
        get { return IsSoundFxOn.Value && CobraStateMachine.Instance.GameState == GameStateType.Running; }
    }

    protected override void InternalInit()
    {
        SetMusicActive();
        // Subscribes to a static Unity event, so InternalOnDestroy removes the handler again to
        // stop callbacks on a destroyed object.
        UnityEngine.SceneManagement.SceneManager.activeSceneChanged += OnActiveSceneChanged;
    }

    private void Start()
    {
        // GetOrCreatePool is handed the 3D prefab with 15 as its size argument, and the 2D pool
        // below gets 10.
        _audioSourcePool = ObjectPool<OneShotAudioSource>.GetOrCreatePool(_sfxAudioSourcePrefab, 15);

        _2dAudioSourcePool = ObjectPool<OneShotAudioSource>.GetOrCreatePool(_2dsfxAudioSourcePrefab, 10);
    }

    private void OnActiveSceneChanged(UnityEngine.SceneManagement.Scene previousScene, UnityEngine.SceneManagement.Scene currentScene)
    {
        SetMusicActive();
    }

    private void SetMusicActive()
    {
        if (!_backgroundMusic)
            return;

        _backgroundMusic.enabled = IsMusicOn;
    }

    public void PlayEndSound(bool isVictory, float delay)
    {
        // Gated on the music switch. Play2DClip then also requires the effects switch, so with
        // effects off only the music ducking and restore happen.
        if (!IsMusicOn.Value)
            return;

        StartCoroutine(PlayEndSoundCoroutine(delay, isVictory));
    }

    private System.Collections.IEnumerator PlayEndSoundCoroutine(float delay, bool isVictory)
    {
        AudioClip clip = isVictory ? _victorySound : _defeatSound;

        if (clip == null)
            yield break;

        // Captured before ducking so the restore returns to this level rather than to the ducked
        // one.
        float originalBackgroundMusicVolume = _backgroundMusic.volume;
        // Ducks to 30% of the current volume over the same delay that precedes the clip.
        _backgroundMusic.FadeVolume(_backgroundMusic.volume, _backgroundMusic.volume * 0.3f, delay);

        yield return new WaitForSeconds(delay);

        Play2DClip(clip, _endSoundVolume);

        // Restoring starts 1.5 s before the clip ends. With delay 2 and a 4 s clip, the music
        // ducks from 0 to 2 s, the clip starts at 2 s, and restoring runs from 4.5 s to 5.5 s. A
        // clip of 1.5 s or less gives a zero or negative wait.
        yield return new WaitForSeconds(clip.length - 1.5f);

        _backgroundMusic.FadeVolume(_backgroundMusic.volume, originalBackgroundMusicVolume, 1f);
    }

    protected override void InternalOnDestroy()
    {
        // Releases both pools and drops the static scene-change subscription added in
        // InternalInit.
        _2dAudioSourcePool.Clean();
        _audioSourcePool.Clean();
        UnityEngine.SceneManagement.SceneManager.activeSceneChanged -= OnActiveSceneChanged;
    }
}
