/*
 * A singleton that plays short UI clips, chosen by UiSoundType, through its own AudioSource. The
 * clip table is filled in the inspector and the source is cached in InternalInit. PlayUiSound
 * checks the sound effects setting before looking up the clip.
 */
using System.Linq;
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class UISoundManager : MonoSingleton<UISoundManager>
{
    [System.Serializable]
    private class SoundEffectContainer
    {
        [SerializeField]
        private UiSoundType _type;

        [SerializeField]
        private AudioClip _clip;

        public UiSoundType Type { get { return _type; } }

        public AudioClip Clip { get { return _clip; } }
    }

    public enum UiSoundType
    {
        ButtonClick,
        Closed,
        Error,
        MonsterAbilityUpgrade,
        ArmyAbilityUpgrade,
        TypeWriter
    }

    [SerializeField]
    private SoundEffectContainer[] _uiClips;

    private AudioSource _uiSfxAudioSource;

    public void PlayUiSound(UiSoundType uiSoundType)
    {
        if(!SoundManager.IsSoundFxOn)
            return;

        // The first entry with the type wins, so any later duplicate is never played; a type with
        // no entry plays nothing.
        var clipContainer = _uiClips.FirstOrDefault(container => container.Type == uiSoundType);
        if (clipContainer == null)
            return;

        _uiSfxAudioSource.PlayOneShot(clipContainer.Clip);
    }

    protected override void InternalInit()
    {
        _uiSfxAudioSource = GetComponent<AudioSource>();
    }

    protected override void InternalOnDestroy()
    {}
}
