using MideRel.ServerComms.GameServerComms;

namespace MideRel.ServerComms.Interfaces
{
	// One remote request: started once, then polled every frame until done.
	public interface IServerRequest : IServerRequestCallbacks
	{
		void StartRequest();
		bool IsDone();
		ServerResponse GetResponse();
	}
}
