using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.Managers;
using Assets.Scripts.Player.Controller;
using Networking;

// A monitoring script used to monitor the FPS and Ping of the users computer/network.
public class MonitorUI : MonoBehaviour
{
	public MonitorUI()
	{
	}
	// The threshold of 'bad' ping, above which the ping should have the bad color
	private const float BAD_PING_VALUE_MIN = 100f;

	// The threshold of 'decent' ping, above which the ping should have the decent color
	private const float DECENT_PING_VALUE_MIN = 50f;

	// The threshold of 'good' fps, above which the fps should have the good color
	private const float GOOD_FPS_VALUE_MIN = 25f;

	// The threshold of 'decent' fps, above which the fps should have the decent color
	private const float DECENT_FPS_VALUE_MIN = 15f;

	// The max amount of ping that is acceptable
	private const int ACCEPTABLE_PING = 300;

	// The acceptable percentage of packet loss
	private const float ACCEPTABLE_PACKET_LOSS_PERCENTAGE = 0.05f;

	[Tooltip("The FPS Text value field")]
	[SerializeField]
	private Text _fpsTextValue;

	[Tooltip("The Ping text value field")]
	[SerializeField]
	private Text _pingTextValue;

	[Tooltip("The color good values should have")]
	[SerializeField]
	private Color _goodValueColor;

	[Tooltip("The color decent values should have")]
	[SerializeField]
	private Color _decentValueColor;

	[Tooltip("The color bad values should have")]
	[SerializeField]
	private Color _badValueColor;

	[Tooltip("The low connectivty image")]
	[SerializeField]
	private GameObject _lowConectivityImage;

	[Tooltip("Debug Monitor Container")]
	[SerializeField]
	private GameObject _debugMonitorContainer;

	private float _pingValue;
	private float _fpsValue;
	private bool _monitorPerformance;

	private void Awake()
	{
		_monitorPerformance = StaticConfigurationManager.ClientConfiguration.MonitorPerformance;
		_debugMonitorContainer.SetActive(_monitorPerformance);
		_lowConectivityImage.gameObject.SetActive(false);
	}

	private void Update()
	{
		// The connectivity alert is checked every frame, even when the FPS and ping readouts are
		// turned off.
		UpdateConectivityAlert();
		if (!_monitorPerformance)
			return;
		UpdateFPSText();
		UpdatePingText();
	}

	private void UpdateFPSText ()
	{
		_fpsValue = GetFPS();
		_fpsTextValue.text = _fpsValue.ToString("N0");

		_fpsTextValue.color = GetFPSColor(_fpsValue);
	}

	private void UpdatePingText ()
	{
		_pingValue = ClientNetworkStatsCalculator.AveragePingRecently;
		_pingTextValue.text = _pingValue.ToString("N0");

		_pingTextValue.color = GetPingColor(_pingValue);
	}

	private void UpdateConectivityAlert()
	{
		if (PlayerControllerClient.Me == null)
		{
			return;
		}

		// Raises the alert when either recent ping or packet loss is over its limit. For example,
		// a 320 ms average ping triggers it even with no packet loss.
		bool shouldAlert =
			(ClientNetworkStatsCalculator.AveragePingRecently > ACCEPTABLE_PING ||
			ClientNetworkStatsCalculator.LastPacketLossPercentage > ACCEPTABLE_PACKET_LOSS_PERCENTAGE);

		SetLowConnectivityAlert(shouldAlert);
	}

	private void SetLowConnectivityAlert(bool isLowConnectivity)
	{
		// SetActive is called only when the state actually changes, not on every frame.
		if (isLowConnectivity && !_lowConectivityImage.gameObject.activeSelf)
		{
			_lowConectivityImage.gameObject.SetActive(true);
		}
		else if (!isLowConnectivity && _lowConectivityImage.gameObject.activeSelf)
		{
			_lowConectivityImage.gameObject.SetActive(false);
		}
	}

	private float GetFPS ()
	{
		// smoothDeltaTime is a smoothed frame time in seconds, so 0.02 s gives 50 FPS.
		return 1.0f / Time.smoothDeltaTime;
	}

	/// <summary>
	/// Above 25 FPS uses the good color, and between 15 and 25 uses the decent color.
	/// </summary>
	private Color GetFPSColor (float fpsValue)
	{
		if (fpsValue > GOOD_FPS_VALUE_MIN)
		{
			return _goodValueColor;
		}
		else if (fpsValue < GOOD_FPS_VALUE_MIN && fpsValue > DECENT_FPS_VALUE_MIN)
		{
			return _decentValueColor;
		}
		else
		{
			return _badValueColor;
		}
	}

	/// <summary>
	/// Higher ping is worse, so this check runs in the opposite order to the FPS check: above 100
	/// is bad and between 50 and 100 is decent.
	/// </summary>
	private Color GetPingColor (float pingValue)
	{
		if (pingValue > BAD_PING_VALUE_MIN)
		{
			return _badValueColor;
		}
		else if (pingValue < BAD_PING_VALUE_MIN && pingValue > DECENT_PING_VALUE_MIN)
		{
			return _decentValueColor;
		}
		else
		{
			return _goodValueColor;
		}
	}
}
