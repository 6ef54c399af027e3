using System;

namespace MideRel.ServerComms.Interfaces
{
	// The transport carrying one request and its response.
	public interface IRequestResponseBus : IDisposable
	{
		string Text { get; }
		string Error { get; }
		bool IsDone { get; }
	}
}
