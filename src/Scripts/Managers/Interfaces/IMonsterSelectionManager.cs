/*
 * Contract for picking a given number of monster players from the supplied player controllers.
 */
using System.Collections.Generic;
using Assets.Scripts.Player.Controller;

namespace Assets.Scripts.Managers.Interfaces
{
  public interface IMonsterSelectionManager
  {
    List<PlayerControllerServer> SelectNewMonsters(int monsterAmount, List<PlayerControllerServer> playerControllers);
  }
}
