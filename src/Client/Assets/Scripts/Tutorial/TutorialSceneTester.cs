/*
 * Test hooks that drive the tutorial singletons directly. Two methods start a click hand-pointer
 * animation at the joystick or at the main ability button, and one stops it. The last two open a
 * narrator popup with fixed text and close it.
 */
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Tutorial;
using Assets.Scripts.Tutorial.Popups;
using Assets.Scripts.Tutorial.Types;
using Assets.Scripts.Utils;
using Assets.Scripts.Units;
using RSG;
using Tutorial;
using UnityEngine;

public class TutorialSceneTester : MonoBehaviour
{
    public void PlayJoystickHandpointer()
    {
        MonoSingleton<TutorialUiPointers>.instance.ActivateUiPointer(HandpointerPositionType.Joystick,
            HandpointerAnimationType.Click);
    }

    public void PlayMainAbilityHandpointer()
    {
        MonoSingleton<TutorialUiPointers>.instance.ActivateUiPointer(HandpointerPositionType.MainAbilityButton,
            HandpointerAnimationType.Click);
    }

    public void StopHandpointer()
    {
        MonoSingleton<TutorialUiPointers>.instance.StopHandpointerAnimation();
    }

    public void NarratorPopupShow()
    {
        // Only PopupText is set on the request.
        var narratorPopupRequest = new NarratorPopupRequest
        {
            PopupText = "Hello, Jordan Example!"
        };

        MonoSingleton<TutorialPopups>.instance.ShowNarratorPopup(narratorPopupRequest, true);
    }

    public void NarratorPopupClose()
    {
        MonoSingleton<TutorialPopups>.instance.CloseNarratorPopup();
    }
}
