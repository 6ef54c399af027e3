/*
 * Keeps the lobby music AudioSource on or off in step with the music setting and the client state.
 * Start reads the current setting and then subscribes to both static events. OnDestroy
 * unsubscribes, so the static events keep no handlers of a destroyed object.
 */
using Assets.Scripts.Managers;
using Assets.Scripts.Types;
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class LobbyMusic : MonoBehaviour
{
    private AudioSource _audioSource;

    private void Start()
    {
        InitializeAudioSource();

        SubscribeToEvents();
    }

    private void InitializeAudioSource()
    {
        _audioSource = GetComponent<AudioSource>();
        _audioSource.enabled = SoundManager.IsMusicOn.Value;
    }

    private void SubscribeToEvents()
    {
        SoundManager.IsMusicOnChanged += SoundManagerOnIsMusicOnChanged;
        GameManager.ClientStateChanged += OnClientStateChanged;
    }

    private void SoundManagerOnIsMusicOnChanged(bool isMusicOn)
    {
        _audioSource.enabled = isMusicOn;
    }

    private void OnClientStateChanged(ClientStateType clientStateType)
    {
        // Music stays off during UnitPreview even when the setting is on; any other state restores
        // the setting.
        _audioSource.enabled = SoundManager.IsMusicOn.Value && clientStateType != ClientStateType.UnitPreview;
    }

    private void OnDestroy()
    {
        UnsubscribeFromEvents();
    }

    private void UnsubscribeFromEvents()
    {
        SoundManager.IsMusicOnChanged -= SoundManagerOnIsMusicOnChanged;
        GameManager.ClientStateChanged -= OnClientStateChanged;
    }
}
