/*
 * A WaitForFrameCount of one: MoveNext returns true once, then false.
 */
namespace MideRel.Coroutines.Yields.ConcereteYields{
    public class WaitForFrame : WaitForFrameCount{
        public WaitForFrame() : base( 1 ){}
    }
}
