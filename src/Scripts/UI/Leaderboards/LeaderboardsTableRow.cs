/*
 * Fills one leaderboard row from plain values. SetRowData is the single entry point. It picks the
 * background colour from the row index unless the row is frozen or belongs to the local player,
 * then shows either a podium sprite or a number for the place. It writes the nickname and points,
 * and hands the arena icon to SetArenaIcon. The detection-point transforms are exposed read-only
 * for code that checks where the row sits in the scrolling table.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Cobra.Scripts.UI.Leaderboards
{
    /// <summary>
    /// Represents row of leaderboads table.
    /// </summary>
    public class LeaderboardsTableRow : MonoBehaviour
    {
        public bool IsLocalPlayer { get; private set; }

        public Transform TopPointTransform { get { return _topBorderDetectionPoint; } }
        public Transform BottomPointTransform { get { return _bottomBorderDetectionPoint; } }
        public Transform CenterPointTransform { get { return _centerDetectionPoint; } }

        /// <summary>
        /// Places 1 up to this value use _firstPlacesTextures instead of text, so that array needs
        /// at least this many entries in place order.
        /// </summary>
        private const int POSITIONS_TO_SHOW_WITH_SPRITE = 3;

        [Tooltip("Position that player holds")]
        [SerializeField]
        private TextMeshProUGUI _takenPlaceText;
        [Tooltip("Player nickname text")]
        [SerializeField]
        private Text _playerNicknameText;
        [Tooltip("References to arena icons")]
        [SerializeField]
        private Sprite[] _rankIconSprites;
        [Tooltip("Text displays rank points")]
        [SerializeField]
        private TextMeshProUGUI _scoreOrRankPointsText;
        [Tooltip("Sprite displays arena")]
        [SerializeField]
        private Image _arenaIconSprite;
        [Tooltip("Color to indicate even row")]
        [SerializeField]
        private Color _evenRowColor;
        [Tooltip("Color to indicate odd row")]
        [SerializeField]
        private Color _oddRowColor;
        [Tooltip("Reference to image represents background")]
        [SerializeField]
        private Image _rowBackgroundImage;
        [Tooltip("Top point of the leaderboards table")]
        [SerializeField]
        private Transform _topBorderDetectionPoint;
        [Tooltip("Bottom point of the leaderboards table")]
        [SerializeField]
        private Transform _bottomBorderDetectionPoint;
        [Tooltip("Textures represent 1, 2, 3 position")]
        [SerializeField]
        private Sprite[] _firstPlacesTextures;
        [Tooltip("Image displays 1st or 2nd or 3d position texture")]
        [SerializeField]
        private Image _takenPlaceImage;
        [Tooltip("Indicates if this row is frozen")]
        [SerializeField]
        private bool _isFrozenRow;
        [Tooltip("Transform used to detect list center when list scrolled to position local player's item at center")]
        [SerializeField]
        private Transform _centerDetectionPoint;

        private void SetColorByRowIndex(int rowIndex)
        {
            // Example: rowIndex 3 gives 5 % 2 = 1, so the odd colour is used; rowIndex 0 gives the
            // even colour.
            var isEvenRow = (rowIndex + 2) % 2 == 0;
            _rowBackgroundImage.color = isEvenRow ? _evenRowColor : _oddRowColor;
        }

        public void SetRowData(int rowIndex, int takenPlace, string nickname, int arena, int points, bool isLocalPlayer)
        {

            // Frozen rows and the local player's row keep whatever background colour they already
            // have.
            if (!_isFrozenRow && !isLocalPlayer)
                SetColorByRowIndex(rowIndex);

            // Place 2 selects _firstPlacesTextures[1]. Place 4 hides the image and shows "4" as
            // text.
            if (takenPlace <= POSITIONS_TO_SHOW_WITH_SPRITE)
            {
                _takenPlaceImage.gameObject.SetActive(true);
                _takenPlaceText.gameObject.SetActive(false);
                _takenPlaceImage.sprite = _firstPlacesTextures[takenPlace - 1];
            }
            else
            {
                _takenPlaceImage.gameObject.SetActive(false);
                _takenPlaceText.gameObject.SetActive(true);
                _takenPlaceText.text = takenPlace.ToString();
            }

            _playerNicknameText.text = RTLHelper.ReverseIfRTL(nickname);

            SetArenaIcon(arena);

            // The flag is stored for other code to read. Beyond the colour check above, it changes
            // nothing visible here.
            IsLocalPlayer = isLocalPlayer;

            _scoreOrRankPointsText.text = points.ToString();
        }

        private void SetArenaIcon(int arena)
        {
            // Arenas beyond the sprite count hide the icon. With five sprites, arena 6 is hidden
            // and arena 5 shows element 4.
            if (arena > _rankIconSprites.Length)
            {
                _arenaIconSprite.gameObject.SetActive(false);
                return;
            }

            var arenaIndex = arena - 1;
            var arenaSprite = _rankIconSprites[arenaIndex];
            _arenaIconSprite.gameObject.SetActive(true);
            _arenaIconSprite.sprite = arenaSprite;
        }
    }
}
