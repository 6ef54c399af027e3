namespace Assets.Scripts.UI
{
    // A full screen blocker that keeps the player from clicking while a request loads.
    public class RequestLoadingBlocker : MonoSingleton<RequestLoadingBlocker>
    {
        protected override void InternalInit()
        {
            gameObject.SetActive(false);
        }

        public void Show()
        {
            gameObject.SetActive(true);
        }

        public void Close()
        {
            gameObject.SetActive(false);
        }
    }
}
