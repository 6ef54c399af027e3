using Assets.Scripts.Managers;

namespace Assets.Scripts.Utils.Network
{
    // The game server's time scale, changed by the debug command PlayerProxy.CmdChangeTimeScale. It goes through
    // TimeScaleManager, so it only takes effect while time-scale manipulation is allowed.
    public class NetworkedTimeScaleUtility
    {
        private static NetworkedTimeScaleUtility _instance;

        public static NetworkedTimeScaleUtility Instance
        {
            get { return _instance ?? (_instance = new NetworkedTimeScaleUtility()); }
        }

        public void SetServerTimeScale(float timeScale)
        {
            TimeScaleManager.SetTimeScale(timeScale);
        }
    }
}
