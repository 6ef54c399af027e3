/*
 * Shows one player's profile: the unit portrait, a frame sprite that differs for army and monster
 * units, the rank texts, and a dead state. SetUnit loads the portrait through ArmorySpriteManager
 * and applies it in the Done callback. SetDead swaps the frame, or greys the background when no
 * dead frame is set. ProfileUIManager drives one instance for the local player and one for the
 * squad mate.
 */
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Networking.Meta.Objects.Store;
using MideRel.Extensions;

using Assets.Scripts.Types;
using Assets.Scripts.Units;
using Assets.Scripts.Utils;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ProfileUI : MonoBehaviour
{
	[Tooltip("Portrait image of the unit")]
	[SerializeField]
	private Image _portraitSprite;

	[SerializeField]
	[Tooltip("In round score container object")]
	private GameObject _inRoundScoreContainer;

	[Tooltip("Player's relative rank in scores")]
	[SerializeField]
	private Text _playerRelativeRankText;

	[Tooltip("Total amount of army units in game")]
	[SerializeField]
	private Text _totalArmyUnitsText;

	[Tooltip("Profile frame image")]
	[SerializeField]
	private Image _edgeImage;

	[Tooltip("Profile background image")]
	[SerializeField]
	private Image _backgroundImage;

	[SerializeField]
	[Tooltip("Profile frame image to use for army units")]
	private Sprite _armyProfileFrame;

	[Tooltip("Profile frame image to use for monster units")]
	[SerializeField]
	private Sprite _monsterProfileFrame;

	[SerializeField]
	[Tooltip("Profile frame image to use for dead player")]
	private Sprite _deadProfileFrame;

	private const string PORTRAIT_RESOURCE_PATH = "Portraits/{0}";

	/// <summary>
	/// The bytes are shown as plain numbers. For example, rank 2 of 8 sets the texts to "2" and
	/// "8".
	/// </summary>
	public void SetRank(byte relativeRank, byte totalPlayers)
	{
		_playerRelativeRankText.text = relativeRank.ToString();
		_totalArmyUnitsText.text = totalPlayers.ToString();
	}
	
	public void SetUnit(UnitType unit)
	{
      // The callback may run after this UI is destroyed, which the null checks inside it account
      // for. It resets the colour to white and replaces the frame sprite, which undoes either form
      // of SetDead.
      ArmorySpriteManager.GetUnitImage(unit).Done((unitImageSprite) =>
      {
         //Couldn't find profile pic
         if(unitImageSprite == null)
         {
            Debug.LogError("Couldn't find portrait pic for " + unit);
            return;
         }

         if (_portraitSprite == null || _backgroundImage == null)
			{
                return;
            }

			_portraitSprite.enabled = true;
         _portraitSprite.sprite = unitImageSprite;

         _backgroundImage.color = UnityEngine.Color.white;
         // The score container shows only for army units while the client state is Regular.
         _inRoundScoreContainer.SetActive(unit.IsArmyUnitType() && GameManager.ClientState == ClientStateType.Regular);

         //Show different frame of profile for monsters
         _backgroundImage.sprite = unit.IsArmyUnitType() ? _armyProfileFrame : _monsterProfileFrame;
      });
	}

	public void SetDead()
	{
		// Guards against destroyed images, because Died handlers in ProfileUIManager can fire
		// after this UI is torn down.
		if (_backgroundImage == null || !_backgroundImage || !_backgroundImage.gameObject)
		{
			return;
		}

		// Without a dead frame, a 50% grey tint keeps the current sprite. The next SetUnit
		// restores white.
		if (_deadProfileFrame == null)
		{
			_backgroundImage.color = new Color(0.5f, 0.5f, 0.5f, 1f);
		}
		else
		{
			_backgroundImage.sprite = _deadProfileFrame;
		}
	}

	public void HideUnit()
	{
		_portraitSprite.enabled = false;
	}

	public void SetEdgeVisibility(bool isVisible)
	{
		_edgeImage.gameObject.SetActive(isVisible);
	}
}
