/*
 * Marks a UI element as a target for the tutorial hand pointer, carrying the position key, pointer
 * offset and rotation set in the inspector. The component removes itself when the tutorial is
 * disabled, or when both tutorial phases are complete outside debug mode. Otherwise it waits for
 * login, then for the shop scene, and registers with TutorialUiPointers; it unregisters on
 * destroy.
 */
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.Meta;
using Assets.Scripts.Networking.Meta.Responses;
using Assets.Scripts.Tutorial.Popups;
using Assets.Scripts.Tutorial.Types;
using Assets.Scripts.Utils;
using UnityEngine;

namespace Assets.Scripts.Tutorial
{
    /// <summary>
    /// A RectTransform is required because it becomes the pointer container's parent.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class TutorialUiPointable : MonoBehaviour
    {
        [SerializeField]
        private HandpointerPositionType _handpointerPositionType;

        public HandpointerPositionType HandpointerPositionType
        {
            get { return _handpointerPositionType; }
        }
        
        [SerializeField]
        private Vector2 _handpointerPositionOffset;

        public Vector2 HandpointerPositionOffset
        {
            get { return _handpointerPositionOffset; }
        }

        [SerializeField]
        private float _handpointerRotation;

        /// <summary>
        /// Z rotation in degrees, applied to the pointer through Quaternion.Euler.
        /// </summary>
        public float HandpointerRotation
        {
            get { return _handpointerRotation; }
        }

        private CanvasRenderer _canvasRenderer;

        public CanvasRenderer CanvasRenderer
        {
            get { return _canvasRenderer; }
        }

        private RectTransform _rectTransform;

        public RectTransform RectTransform
        {
            get { return _rectTransform; }
        }

        private void Awake()
        {
            // When the tutorial is off, only this component is removed; its GameObject is left in
            // place.
            if (!StaticConfigurationManager.ClientConfiguration.TutorialEnabled)
            {
                Destroy(this);
                return;
            }

            _canvasRenderer = GetComponent<CanvasRenderer>();
            _rectTransform = GetComponent<RectTransform>();

            //The login response may already have been received before this component woke up:
            if (MetaServerWrapper.LoginResponse != null)
            {
                OnLoggedIn(MetaServerWrapper.LoginResponse);
            }
            else
            {
                MetaServerWrapper.LoggedIn += OnLoggedIn;
            }
        }

        private void OnLoggedIn(LoginResponse loginResponse)
        {
            // Unsubscribing first means the handler runs at most once, whether it is called
            // directly from Awake or raised by the event.
            MetaServerWrapper.LoggedIn -= OnLoggedIn;

            // Either source reporting both phases as completed is enough; if even one phase is
            // still open, the pointable stays.
            if ((loginResponse.TutorialGamePhase == GameTutorialPhase.Completed && loginResponse.TutorialLobbyPhase == LobbyTutorialPhase.Completed)
                || (TutorialFlowManager.CurrentTutorialGamePhase == GameTutorialPhase.Completed && TutorialFlowManager.CurrentTutorialLobbyPhase == LobbyTutorialPhase.Completed))
            {
                // In debug mode the pointable is kept and registered even after completion.
                if (!TutorialFlowManager.DebugMode)
                {
                    Destroy(this);
                    return;
                }
            }

            // If the shop scene is not ready within 5 seconds, the component destroys itself
            // instead of registering.
            SceneUtil.WaitForScene(SceneLayer.Shop, timeoutSeconds: 5f)
                     .Catch(exception => Destroy(this))
                     .Done(() => TutorialUiPointers.instance.RegisterTutorialUiPointable(this));
        }

        private void OnDestroy()
        {
            MetaServerWrapper.LoggedIn -= OnLoggedIn;
            
            // The pointer singleton may already be gone during teardown, and removal is skipped in
            // that case.
            if (TutorialUiPointers.instance != null)
            {
                TutorialUiPointers.instance.RemoveTutorialUiPointable(this);
            }
        }
    }
}
