/*
 * Drives a UI bar from a 0–1 Value. The value is mapped into the serialized fill range, then used
 * as the mask image's fill amount and to slide an optional tip marker across the background rect.
 * Awake computes the tip's left and right limits from the background and tip widths. Value should
 * therefore be set only after Awake; before that both limits are zero and the tip is clamped to 0.
 */
using Assets.Scripts.Utils;
using UnityEngine;
using UnityEngine.UI;

public class ProgressBar : MonoBehaviour {

    [SerializeField]
    private Image _fillImage;

    [SerializeField]
    private Image _maskImage;

    [SerializeField]
    private Image _backgroundImage;

    [SerializeField]
    private Vector2 _fillValueRange = Vector2.up;

    [SerializeField]
    private RectTransform _barFillTip;

    [SerializeField]
    private RectTransform _barBg;

    private float _tipLeftBorder;
    private float _tipRightBorder;
    private float[] _progressBarBorders;

    private float _value = 1;
    public float Value
    {
        get { return _value; }
        set 
        {
            _value = value;
            SetProgressBar(value);
        }
    }

    public float[] ProgressBarBorders
    {
        get
        {
            // Built on first read from the limits at that moment and then kept, so later reads
            // return the same array.
            if (_progressBarBorders == null)
                _progressBarBorders = new[] {_tipLeftBorder, _tipRightBorder};
            return _progressBarBorders;
        }
    }

    public RectTransform BarBg
    {
        get { return _barBg; }
    }

    public Image FillImage
    {
        get { return _fillImage; }
    }

    public Image BackgroundImage
    {
        get { return _backgroundImage; }
    }

	// Use this for initialization
	void Awake () {
	    float tipWidth = 0;
		if (_barFillTip)
		{
		    Rect rect = _barFillTip.rect;
		    tipWidth = rect.width;
		}

        // Left limit is the background's left edge plus the range start times the width the tip
        // can travel. With background width 200, tip width 20 and range (0,1): -100 + 0 * 180 =
        // -100.
        _tipLeftBorder = -_barBg.rect.width / 2 + _fillValueRange.x * (_barBg.rect.width - tipWidth);
        // The right limit in the same example is 100 - 10 - 0 * 180 = 90.
        _tipRightBorder = _barBg.rect.width / 2 - (tipWidth / 2) - ((1 - _fillValueRange.y) * (_barBg.rect.width - tipWidth));
        if (_barFillTip)
        {
            // Shifts the limit by the tip's pivot share of its width, so with pivot 0.5 the
            // example's 90 becomes 100.
            _tipRightBorder += (tipWidth * _barFillTip.pivot.x);
        }
	}

    void SetProgressBar(float value)
    {
        // Maps Value into the fill range. Range (0.1, 0.9) and Value 0.5 give 0.1 + 0.5 * 0.8 =
        // 0.5.
        var ratio = _fillValueRange.x + value * (_fillValueRange.y - _fillValueRange.x);
        SetFill(ratio);
        SetTip(ratio);
    }

    void SetFill(float ratio)
    {
        if (!_maskImage) { return; }
		_maskImage.fillAmount = Mathf.Clamp(ratio, _fillValueRange.x, _fillValueRange.y);
	}

	void SetTip (float ratio) {
        if (!_barFillTip) { return; }
		Rect rect = _barBg.rect;
        // Position is measured from the background's centre, so ratio 0.5 on width 200 gives 0.
        // The clamp below keeps the tip within Awake's limits.
        var pos = -rect.width / 2 + _barBg.rect.width * ratio;
		_barFillTip.anchoredPosition = new Vector2(Mathf.Clamp(pos, _tipLeftBorder, _tipRightBorder), _barFillTip.anchoredPosition.y);
	}

    public void SetVisible(bool show)
    {
        // The tip's object is toggled on its own as well as this object.
        gameObject.SetActive(show);
        if (_barFillTip != null)
        {
            _barFillTip.gameObject.SetActive(show);
        }
    }
}
