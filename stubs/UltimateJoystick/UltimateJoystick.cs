// Stand-in for the Ultimate Joystick asset's on-screen joystick (global namespace; the asset is not rebuilt):
// keeps its positioning settings; no touches reach it (the input stand-in has none), so it reports the stick at
// rest: zero position and distance, not held. Its CanvasGroup is the one on its object (added if missing).
using UnityEngine;

public class UltimateJoystick : MonoBehaviour
{
    public float customSpacing_X;
    public float customSpacing_Y;
    public bool dynamicPositioning;

    CanvasGroup m_canvasGroup;

    public CanvasGroup JoytstickCanvasGroup
    {
        get
        {
            if (m_canvasGroup == null)
            {
                m_canvasGroup = GetComponent<CanvasGroup>();
                if (m_canvasGroup == null) m_canvasGroup = gameObject.AddComponent<CanvasGroup>();
            }
            return m_canvasGroup;
        }
    }

    public Vector2 GetPosition() => Vector2.zero;
    public float GetDistance() => 0f;
    public bool GetJoystickState() => false;
    public void UpdatePositioning() { }
    public void ResetJoystick() { }
}
