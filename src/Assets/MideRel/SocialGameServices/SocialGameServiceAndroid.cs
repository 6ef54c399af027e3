namespace MideRel.SocialGameServices
{
    /// <summary>
    /// Turns on Google Play Games debug logging, activates it as Unity's social platform, then
    /// stores that platform as Active.
    /// </summary>
    public class SocialGameServiceAndroid : SocialGameServiceAbstract
    {

        public override void SetupPlatform()
        {
            GooglePlayGames.PlayGamesPlatform.DebugLogEnabled = true;
            GooglePlayGames.PlayGamesPlatform.Activate();
            Active = UnityEngine.Social.Active;
        }
    }
}
