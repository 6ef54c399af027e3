namespace MideRel.FacebookFlow.Processors.Login
{
	// A flow step that logs the person in to Facebook.
	public interface ILoginProcessor : IFailableFacebookProcessor
	{
	}
}
