using MideRel.Facebook.DataTypes.SdkCallResults;

namespace MideRel.FacebookFlow.Processors
{
	// A flow step that tells why its last run failed.
	public interface IFailableFacebookProcessor : IFacebookProcessor
	{
		FacebookSdkCallFailReason LastFailReason { get; }
	}
}
