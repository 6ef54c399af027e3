using UnityEngine;

/// <summary>
/// This component marks a particular skin as one that should destroy itself at any collision with a monster
/// </summary>
public class DestroyOnMonsterCollision : MonoBehaviour
{
  
}
