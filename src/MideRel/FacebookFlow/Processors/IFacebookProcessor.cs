using RSG;

namespace MideRel.FacebookFlow.Processors
{
	// One step of the Facebook flow, run as a promise; asking it to run while it runs gives the running one.
	public interface IFacebookProcessor
	{
		bool IsProcessing { get; }

		IPromise CurrentProcess { get; }

		IPromise Process();
	}
}
