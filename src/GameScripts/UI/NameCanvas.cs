/*
 * Shows a player's name label. Setup sets the text and resets it to the position captured in
 * Awake. It then applies an optional vertical offset, or a fixed height for the player's own
 * artillery. Setup returns the text's preferred width, measured with the label's own generation
 * settings.
 */
using Beebyte.Obfuscator;
using UnityEngine;
using UnityEngine.UI;

[NoNeedToSkip]
public class NameCanvas : MonoBehaviour
{
	[SerializeField]
	private Text _text;

	[SerializeField]
	private Image _secondPlayerNeededImage;

	private Vector3 _originalLocalPosition;
	private const float ARTILLERY_NAME_OFFSET = 140;

	private void Awake()
	{
		// The position is captured before any Setup moves the text, so it serves as the reset
		// point.
		_originalLocalPosition = _text.transform.localPosition;
	}

	public float Setup(string name, bool isOwnArtillery, float offset = 0)
	{
		var textGenerator = new TextGenerator();
		var generationSettings = _text.GetGenerationSettings(_text.rectTransform.rect.size);
		var preferredTextWidth = textGenerator.GetPreferredWidth(name, generationSettings);
		_text.text = name;
		// Resetting first stops offsets from one Setup call from piling up on the next.
		_text.transform.localPosition = _originalLocalPosition;

		// An offset of 0 means the original height is kept.
		if (offset != 0)
		{
			_text.transform.localPosition = new Vector3(_originalLocalPosition.x, offset, _originalLocalPosition.z);
		}

		if(isOwnArtillery)
		{
			// This runs after the offset, so it takes priority: an offset of 50 with
			// isOwnArtillery gives a height of 140.
			_text.transform.localPosition = new Vector3(_text.transform.localPosition.x, ARTILLERY_NAME_OFFSET, _text.transform.localPosition.z);
		}

		return preferredTextWidth;
	}

	public void SetColor(Color color)
	{
		_text.color = color;
	}

	public void SetSecondPlayerRequiredIconVisibility(bool visible)
	{
		_secondPlayerNeededImage.gameObject.SetActive(visible);
	}

	public void SetVisibility(bool show)
	{
		gameObject.SetActive(show);
	}
}
