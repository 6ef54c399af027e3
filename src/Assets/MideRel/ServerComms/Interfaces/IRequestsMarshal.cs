using System;

namespace MideRel.ServerComms.Interfaces
{
	// Decides when queued requests run and calls back each one when it is done.
	public interface IRequestsMarshal : IServerRequestCallbacks
	{
		void SendRequest(IServerRequest gameServerRequest, Action<IServerRequest> callback);
	}
}
