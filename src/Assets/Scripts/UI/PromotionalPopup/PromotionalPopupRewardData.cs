using Assets.Scripts.Networking.Meta.Objects;

namespace Assets.Scripts.UI.PromotionalPopup
{
   /// <summary>
   /// What a promotional popup grants: the balance before and after it, and a chest to open
   /// </summary>
   [Beebyte.Obfuscator.Skip]
   public class PromotionalPopupRewardData
   {
      public int PrevCoins { get; set; }

      public int Coins { get; set; }

      public int PrevGems { get; set; }

      public int Gems { get; set; }

      public ChestData ChestData { get; set; }
   }
}
