namespace MideRel.ShareGame
{
	/// <summary>
	/// Disables sharing: every call returns false and does nothing else.
	/// </summary>
	public class WebDisabledShareGameManager : BaseShareGameManager
	{
		public WebDisabledShareGameManager()
		{
		}

		protected override bool ShareGameInternal(string title, string text)
		{
			return false;
		}
	}
}
