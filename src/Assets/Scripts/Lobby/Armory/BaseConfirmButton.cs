/*
 * Raises Clicked when the button is pressed and drops all subscribers when destroyed.
 */
using Assets.Scripts.Managers;
using System;
using TMPro;
using UnityEngine;

public abstract class BaseConfirmButton : MonoBehaviour
{
    public event Action Clicked;

    public void OnClicked()
    {
        Clicked.SafeInvoke(true);
    }

    private void OnDestroy()
    {
        Clicked = null;
    }
}
