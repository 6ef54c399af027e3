/*
 * Holds the data for one promotional popup: id, background and button image URLs, type, external
 * URL, reward, in-game redirection, store package data, button text, and the close and confirm
 * button positions. All properties are settable and there is no logic.
 */
using Assets.Scripts.Networking.Meta.Objects.Store;
using UnityEngine;

namespace Assets.Scripts.UI.PromotionalPopup
{
   /// <summary>
   /// Stores promotional popup data
   /// </summary>
   [Beebyte.Obfuscator.Skip]
   public class PromotionalPopupData
   {
      public string Id { get; set; }

      public string BackgroundImageUrl { get; set; }

      public string ButtonImageUrl { get; set; }

      public PromotionalPopupType Type { get; set; }

      public string ExternalUrl { get; set; }

      public PromotionalPopupRewardData Reward { get; set; }

      public InGameRedirectionType RedirectionType { get; set; }

      public IapStorePackageData IapData { get; set; }

      public string ButtonText { get; set; }

      public Vector2 CloseButtonPosition { get; set; }

      public Vector2 ConfirmButtonPosition { get; set; }
   }
}
