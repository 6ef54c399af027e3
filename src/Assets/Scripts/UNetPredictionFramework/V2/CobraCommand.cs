namespace Assets.Scripts.Networking.V2
{
    public abstract class CobraCommand<TInput, TResult> : BaseNetworkCommand
        where TInput : CobraNetworkSerializedObject, new()
        where TResult : CobraNetworkSerializedObject, new()
    {
        /// <summary>
        /// What character controller inputs to send
        /// </summary>
        public TInput Input
        {
            get;
            set;
        }

        /// <summary>
        /// What character result to receive
        /// </summary>
        public TResult State
        {
            get;
            set;
        }

        public abstract GameNetworkMessageType Id
        {
            get;
        }

        /// <summary>
        /// Input and State are allocated here, so callers can read into or write to them straight
        /// away without null checks.
        /// </summary>
        protected CobraCommand()
        {
            Input = new TInput();
            State = new TResult();
        }
    }
}
