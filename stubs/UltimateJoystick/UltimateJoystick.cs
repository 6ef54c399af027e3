// Stand-in for the Ultimate Joystick asset's on-screen joystick (global namespace; the asset is not rebuilt):
// keeps its positioning settings. A touch reaches it as UI drag events (the input stand-in has no touches): from
// the drag's start the stick is held, and its position is the pointer's offset from the joystick's centre over
// its reach (half its RectTransform's width, else one unit), at most 1 long; GetDistance is that length. Released
// or reset, it is at rest: zero position and distance, not held. Its CanvasGroup is the one on its object (added
// if missing).
using UnityEngine;
using UnityEngine.EventSystems;

public class UltimateJoystick : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    public float customSpacing_X;
    public float customSpacing_Y;
    public bool dynamicPositioning;

    CanvasGroup m_canvasGroup;
    Vector2 m_position;
    bool m_held;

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

    public Vector2 GetPosition() => m_position;
    public float GetDistance() => m_position.magnitude;
    public bool GetJoystickState() => m_held;
    public void UpdatePositioning() { }
    public void ResetJoystick() { m_position = Vector2.zero; m_held = false; }

    public void OnBeginDrag(PointerEventData eventData)
    {
        m_held = true;
        OnDrag(eventData);
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (!m_held) return;
        float reach = transform is RectTransform rt && rt.rect.width > 0 ? rt.rect.width / 2 : 1f;
        var offset = (eventData.position - (Vector2)transform.position) / reach;
        m_position = offset.magnitude > 1f ? offset.normalized : offset;
    }

    public void OnEndDrag(PointerEventData eventData) => ResetJoystick();
}
