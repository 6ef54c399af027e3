using UnityEngine;

namespace Assets.Scripts.Units
{
    /// <summary>
    /// The life of a monster that can come back during a round: a revived monster (MonsterSpawnManager) returns with
    /// only a share of its full life.
    /// </summary>
    [RequireComponent(typeof(Damageable))]
    public class MonsterDynamicLife : MonoBehaviour
    {
        public void SetRevivedMonsterRelativeHealth(float relativeHealth)
        {
            var damageable = GetComponent<Damageable>();
            if (damageable == null || !damageable.IsAlive)
            {
                return;
            }

            var maxLife = damageable.StartingLife;
            damageable.SetHealth(maxLife * Mathf.Clamp01(relativeHealth), maxLife);
        }
    }
}
