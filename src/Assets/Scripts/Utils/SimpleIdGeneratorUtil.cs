using System.Threading;

namespace Assets.Scripts.Utils
{
    // Ids unique within this process (game server ids of the connected players), counting up from 1.
    public static class SimpleIdGeneratorUtil
    {
        private static int _lastId;

        public static int GenerateId()
        {
            return Interlocked.Increment(ref _lastId);
        }
    }
}
