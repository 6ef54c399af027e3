using Assets.Scripts.Data;
using Assets.Scripts.Player.Controller;

namespace Assets.Scripts.InGameElements.SpawnController
{
    // A player's round summary on the server (ScoreManager's round-over scores): the player and its leaderboard line.
    public class PlayerControllerScoreData
    {
        public PlayerControllerServer PlayerControllerServer { get; set; }

        public PlayerScoreData PlayerScore { get; set; }
    }
}
