namespace MideRel.SocialGameServices
{
    /// <summary>
    /// Stores Unity's current social platform as Active without changing it.
    /// </summary>
    public class SocialGameServiceEditor : SocialGameServiceAbstract
    {

        public override void SetupPlatform()
        {
            Active = UnityEngine.Social.Active;
        }
    }
}
