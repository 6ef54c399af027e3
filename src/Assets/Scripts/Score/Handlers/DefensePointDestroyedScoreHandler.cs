/*
 * Awards a fixed Destruction score whenever any defense point is destroyed on the server, with no
 * check of which unit destroyed it.
 */
using Assets.Scripts.Types;
using UnityEngine;
using UnityEngine.Networking;

public class DefensePointDestroyedScoreHandler : BaseScoreHandler
{
    [SerializeField, Range(1, 1000)]
    private uint _defensePointScoreValue = 300;

    public override void OnStartServer()
    {
        base.OnStartServer();
        DefensePoint.ServerDestroyed += DefensePointOnServerDestroyed;
    }

    /// <summary>
    /// Without this, the static event would keep calling this destroyed component.
    /// </summary>
    private void OnDestroy()
    {
        DefensePoint.ServerDestroyed -= DefensePointOnServerDestroyed;
    }

    private void DefensePointOnServerDestroyed()
    {
        IncreaseScore(ScoreGainType.Destruction, _defensePointScoreValue);
    }
}
