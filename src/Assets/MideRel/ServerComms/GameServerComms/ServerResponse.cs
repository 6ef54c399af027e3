/*
 * Immutable record of one server reply: request id, status, raw response string, error message and
 * retry count. The parameterless constructor and MockOkResponse both give an Ok reply with id 0,
 * empty strings and zero retries. ToString lists status, data, error and retry count but leaves
 * out RequestId.
 */
using System.Text;

namespace MideRel.ServerComms.GameServerComms
{
	public class ServerResponse
	{
		// *** PUBLIC STATIC PROPERTIES ***//
		public static readonly ServerResponse MockOkResponse = new ServerResponse(0, ResponseStatusType.Ok, string.Empty, string.Empty, 0);

		// *** PUBLIC PROPERTIES *** //
		public int RequestId					{ get; private set; }
		public ResponseStatusType ResponseStatus { get; private set; }
		public string ResponseData				{ get; private set; }
		public string ErrorMessage				{ get; private set; }
		public int RetryCount					{ get; private set; }

		// *** CONSTRUCTORS *** //
		public ServerResponse() : this(0, ResponseStatusType.Ok, string.Empty, string.Empty, 0) { }

		public ServerResponse(int requestId, ResponseStatusType responseStatus, string responseData, string errorMessage, int retryCount)
		{
			RequestId = requestId;
			ResponseStatus = responseStatus;
			ResponseData = responseData;
			ErrorMessage = errorMessage;
			RetryCount = retryCount;
		}

		// *** PUBLIC METHODS *** //
		public override string ToString()
		{
			StringBuilder stringBuilder = new StringBuilder();

			stringBuilder.AppendLine("\n[ServerResponse]");
			stringBuilder.AppendLine("ResponseStatus: " + ResponseStatus);
			stringBuilder.AppendLine("ResponseData: " + ResponseData);
			stringBuilder.AppendLine("ErrorMessage: " + ErrorMessage);
			stringBuilder.AppendLine("RetryCount: " + RetryCount);

			return stringBuilder.ToString();
		}
	}
}
