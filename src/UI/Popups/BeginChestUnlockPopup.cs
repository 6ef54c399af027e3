/*
 * Shows a chest's picture and how long it takes to unlock, writing the duration into the shared
 * popup text through a format string.
 */
using System;
using Assets.Scripts.Lobby.Popups;
using Assets.Scripts.Lobby.Popups.Requests;
using Assets.Scripts.Managers;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace Assets.Scripts.Lobby.Popups
{
  public class BeginChestUnlockPopup : BasePopup<BeginChestUnlockPopupRequest>
  {
    [SerializeField]
    private Image _chestImage;
    [SerializeField]
    private string _textFormat = "It will take {0} to unlock";

    public override string Name { get { return "BeginChestUnlockPopup"; } }

    protected override void ShowInternal(BeginChestUnlockPopupRequest request)
    {
      // A missing chest or a ChestType of None closes the popup at once, without setting the image
      // or the text.
      if (request.ChestData == null || request.ChestData.ChestType == Assets.Scripts.Networking.Meta.Types.ChestType.None)
      {
        Hide(false);
        return;
      }
      _chestImage.sprite = SpriteManager.instance.GetChestImage(request.ChestData.ChestType);

      TimeSpan timeSpan = TimeSpanUtil.AsTimeSpanFromSeconds(request.ChestData.OpenEndTime);

      string timeString;
      // Spans of an hour or more print TotalHours, which can be fractional: 90 minutes gives "1.5
      // Hours".
      if (timeSpan.TotalHours >= 1)
      {
        timeString = string.Format("{0} Hours", timeSpan.TotalHours);
      }
      else
      {
        timeString = TimeSpanUtil.GetLetterFormattedTime(timeSpan);
      }

      Text.text = string.Format(_textFormat, timeString);
    }

    protected override void HideInternal()
    {

    }
  }
}
