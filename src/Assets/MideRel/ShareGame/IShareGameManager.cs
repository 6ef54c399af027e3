namespace MideRel.ShareGame
{
	// Shares a text message through the platform's share sheet; true when the share was offered.
	public interface IShareGameManager
	{
		bool ShareMessage(string title, string message);
	}
}
