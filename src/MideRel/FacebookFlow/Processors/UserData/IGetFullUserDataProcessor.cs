using MideRel.FacebookFlow.Data;

namespace MideRel.FacebookFlow.Processors.UserData
{
	// A flow step that fetches the logged-in person's data; keeps what its last run got.
	public interface IGetFullUserDataProcessor : IFailableFacebookProcessor
	{
		FacebookFullUserData LastFullUserData { get; }
	}
}
