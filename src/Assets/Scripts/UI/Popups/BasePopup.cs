/*
 * Base for popups that accept one request type. TryShow rejects other request types with false and
 * a null promise. Otherwise it activates the object, runs the subclass's ShowInternal and returns
 * a promise that resolves when Hide runs. Hide deactivates the popup, runs HideInternal, resolves
 * that promise and then fires the request's button callback.
 */
using System;
using Assets.Scripts.Lobby.Popups.Requests;
using Assets.Scripts.Networking.Meta.Responses;
using Assets.Scripts.UI;
using RSG;
using UnityEngine;
using UnityEngine.UI;
using MideRel.ServerComms;

namespace Assets.Scripts.Lobby.Popups
{
  public abstract class BasePopup<TPopupType> : MonoBehaviour, IPopup where TPopupType : BasePopupRequest
  {
    private event Action PopupClosed;

    private TPopupType _reqeust;

    public abstract string Name { get; }
    protected abstract void ShowInternal(TPopupType request);
    protected abstract void HideInternal();
    
    public bool IsDisplayed { get { return gameObject.activeInHierarchy; } }

    public bool TryShow(BasePopupRequest request, out IPromise promise)
    {
      _reqeust = request as TPopupType;
      if (_reqeust == null)
      {
        promise = null;
        return false;
      }
      
      gameObject.SetActive(true);

      ShowInternal(_reqeust);

      promise = new Promise((action, exception) =>
      {
        PopupClosed += () =>
        {
          // Clearing the event before resolving means a later Hide cannot resolve this promise
          // again.
          PopupClosed = null;
          action();
        };
      });
      return true;
    }

    public void Hide(bool isConfirm, bool isForceClose = false)
    {
      // Hiding an inactive popup does nothing, so the callbacks fire at most once per show.
      if(!gameObject.activeSelf)
        return;
      
      gameObject.SetActive(false);
      
      HideInternal();
      
      PopupClosed.SafeInvoke();

      if (_reqeust == null)
        return;

      // Confirm popups report only confirming closes; YesNo popups report both answers unless
      // force-closed.
      if (_reqeust.ButtonType == PopupButtonType.Confirm && isConfirm)
      {
        _reqeust.ConfirmClickedCallback.SafeInvoke(_reqeust);
      }
      else if (!isForceClose && _reqeust.ButtonType == PopupButtonType.YesNo)
      {
        _reqeust.YesNoClickedCallback.SafeInvoke(_reqeust, isConfirm);
      }
    }

    protected TextAdapter Text { get { return MonoSingleton<PopupManager>.instance.ContentText; } }
    protected TextAdapter Title { get { return MonoSingleton<PopupManager>.instance.TitleText; } }
  }
}
