using System;
using MideRel.ServerComms.GameServerComms;
using MideRel.ServerComms.MetaData;

namespace MideRel.ServerComms.Interfaces
{
	// Sends typed requests to a server endpoint and calls back with the typed response.
	public interface IServerCommunicator : IServerRequestCallbacks
	{
		RequestParameters DefaultRequestParameters { get; set; }
		CommunicatorSettings Settings { get; set; }

		void SendRequest<TRequest, TResponse>(string endPoint,
												TRequest request,
												Action<Response<TResponse>> callback = null,
												RequestParameters requestParameters = null,
												params string[] urlParameters)
			where TRequest : class
			where TResponse : class;
	}
}
