using System.Collections;

namespace MideRel.Coroutines.Interfaces
{
    // A framework coroutine or wait: advanced one step per frame through MoveNext until it returns false.
    public interface IJellyYieldInstruction : IEnumerator
    {
    }
}
