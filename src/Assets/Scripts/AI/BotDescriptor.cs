/*
 * Empty ScriptableObject asset type, creatable from the AI asset menu; it holds no data.
 */
using Assets.Scripts.Abilities;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Utils;
using UnityEngine;

[CreateAssetMenu(fileName = "BotAIType", menuName = "AI/DefaultBotAIType", order = 1)]
public class BotDescriptor : ScriptableObject
{
    
}
