/*
 * Holds the inspector references for a player's username text, level text and avatar image, and
 * exposes setters that assign the avatar sprite and the name text.
 */
using Assets.Scripts.Utils;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// UI that holds player details like username and level
/// </summary>
public class PlayerPanelUI : MonoBehaviour
{
   [SerializeField]
   [Tooltip("The text displaying the player's username")]
   private Text _playerNameText;

   [Tooltip("The text displaying the player's level")]
   [SerializeField]
   private Text _playerLevelNumberText;
	
   [SerializeField]
   [Tooltip("The image displaying the player's avatar")]
   private Image _playerAvatar;

   public void SetPlayerAvatar(Sprite avatarSprite)
   {
      _playerAvatar.sprite = avatarSprite;
   }

   public void SetPlayerName(string name)
   {
      _playerNameText.text = name;
   }
}
