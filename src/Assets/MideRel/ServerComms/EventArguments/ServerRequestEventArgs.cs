using System.Collections.Generic;

namespace MideRel.ServerComms.EventArguments
{
	public class ServerRequestEventArgs
	{
		// *** PUBLIC PROPERTIES *** //
		public int RequestId							{ get; private set; }
		public string Url								{ get; private set; }
		public byte[] SerializedRequest					{ get; private set; }
		public Dictionary<string, string> Headers		{ get; private set; }

		// *** CONSTRUCTORS *** //
		public ServerRequestEventArgs(int requestId, string url, byte[] serializedRequest, Dictionary<string, string> headers)
		{
			RequestId = requestId;
			Url = url;
			SerializedRequest = serializedRequest;
			Headers = headers;
		}
	}
}
