using System;
using MideRel.ServerComms.GameServerComms;

namespace MideRel.ServerComms.Interfaces
{
	// Listeners of responses by response type.
	public interface IServerMessaging
	{
		void Register<TResponse>(Action<Response<TResponse>> listenerMethod);
		void Unregister<TResponse>(Action<Response<TResponse>> listenerMethod);
		void Raise<TResponse>(Response<TResponse> response);
	}
}
