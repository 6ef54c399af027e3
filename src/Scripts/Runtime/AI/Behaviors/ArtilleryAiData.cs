/*
 * Serializable artillery target record plus its Behavior Designer shared-variable wrapper, which
 * prints "null" when empty and converts implicitly from a plain record.
 */
using Assets.Scripts.Utils;
using BehaviorDesigner.Runtime;
using System;

[Serializable]
public class ArtilleryAiData
{
    public BaseUnit Target;
    public bool IsOnTarget;
}

[Serializable]
public class ArtilleryAiDataSharedVariable : SharedVariable<ArtilleryAiData>
{
    public override string ToString() { return mValue == null ? "null" : mValue.ToString(); }
    public static implicit operator ArtilleryAiDataSharedVariable(ArtilleryAiData value) { return new ArtilleryAiDataSharedVariable { mValue = value }; }

}
