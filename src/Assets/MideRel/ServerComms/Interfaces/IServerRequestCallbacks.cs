using System;
using MideRel.ServerComms.EventArguments;
using MideRel.ServerComms.GameServerComms;

namespace MideRel.ServerComms.Interfaces
{
	// The events raised along a request's life: sent, answered, retried, failed.
	public interface IServerRequestCallbacks
	{
		event Action<ServerRequestEventArgs> OnSendRequest;
		event Action<ServerResponse> OnReceivedResponse;
		event Action<ServerResponse> OnRetry;
		event Action<ServerResponse> OnError;
	}
}
