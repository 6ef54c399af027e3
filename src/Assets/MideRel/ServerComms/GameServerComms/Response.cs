/*
 * Pairs a raw ServerResponse with a typed payload so one object carries both. IsOk is true only
 * when a ServerResponse is present and its status is Ok. ToString prints both parts and skips a
 * null payload.
 */
using System.Text;

namespace MideRel.ServerComms.GameServerComms
{
	public class Response<T>
	{
		// *** PUBLIC PROPERTIES *** //
		public ServerResponse ServerResponse	{ get; private set; }
		public T ResponseData					{ get; private set; }

		public bool IsOk
		{
			get { return (ServerResponse != null && ServerResponse.ResponseStatus == ResponseStatusType.Ok); }
		}

		// *** CONSTRUCTORS *** //
		public Response(ServerResponse serverResponse, T responseData)
		{
			ServerResponse = serverResponse;
			ResponseData = responseData;
		}

		// *** PUBLIC METHODS *** //
		public override string ToString()
		{
			StringBuilder stringBuilder = new StringBuilder();

			stringBuilder.AppendLine("\n[Response]");
			stringBuilder.AppendLine(ServerResponse.ToString());

			if (ResponseData != null)
			{
				stringBuilder.AppendLine(ResponseData.ToString());
			}

			return stringBuilder.ToString();
		}
	}
}
