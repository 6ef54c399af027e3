/*
 * Immutable timeout and retry limits for a request. DefaultParameters uses a 20-second timeout and
 * at most one retry.
 */
namespace MideRel.ServerComms.MetaData
{
	public class RequestParameters
	{
		public const float DEFAULT_TIMEOUT = 20;
		public const int DEFAULT_MAX_RETRIES = 1;

		public static readonly RequestParameters DefaultParameters = new RequestParameters(DEFAULT_TIMEOUT, DEFAULT_MAX_RETRIES);
		
		// *** PUBLIC PROPERTIES *** //
		public float TimeoutSecs { get; private set; }
		public int MaxRetries { get; private set; }

		// *** CONSTRUCTORS *** //
		public RequestParameters(float timeoutSecs, int maxRetries)
		{
			TimeoutSecs = timeoutSecs;
			MaxRetries = maxRetries;
		}
	}
}
