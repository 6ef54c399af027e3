/*
 * Crawler monster that hides its model on clients when the CrawlerAnimationListener in its
 * children raises EnterBurrow.
 */
using Beebyte.Obfuscator;
using CobraNewtonsoft.Json;

[JsonObject(MemberSerialization.OptIn)]
[Skip]
public class Crawler : BaseMonster
{
    public override void OnStartClient()
    {
        base.OnStartClient();
        GetComponentInChildren<CrawlerAnimationListener>().EnterBurrow += OnEnterBurrow;
    }
    
    private void OnEnterBurrow()
    {
        VisualController.Model.gameObject.SetActive(false);
    }
}
