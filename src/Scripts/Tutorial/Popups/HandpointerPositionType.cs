/*
 * Tutorial hand pointer animations and the screen targets the pointer can be placed on.
 */
namespace Assets.Scripts.Tutorial.Popups
{
  public enum HandpointerAnimationType
  {
    Click,
    SwipeLeft,
    SwipeRight,
    ClickAndHold
  }

  public enum HandpointerPositionType
  {
    Joystick,
    MainAbilityButton,
    SecondaryAbilityButton,
    TertiaryAbilityButton,
    PopupConfirmButton,    
    MetaLobbyButton,
    MetaArmoryButton,
    UpgradePopupConfirmButton,
    ArmorySelectButton,
    BattleButton,
    Card,
    /// <summary>
    /// These three share one line but remain separate values: 11, 12 and 13.
    /// </summary>
    TutorialCompletion, ClashButton, QuickPlayButton
  }
}
