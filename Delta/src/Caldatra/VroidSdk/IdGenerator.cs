/*
 * Hands out increasing ids atomically; the first call returns 2, because the counter starts at 1.
 */
using System.Threading;

namespace Caldatra.VroidSdk
{
    internal class IdGenerator
    {
        private long _counter = 1; // 0は未初期化時の値として使われる可能性があるため除外

        public long GenerateNewId()
        {
            return Interlocked.Increment(ref _counter);
        }
    }
}
