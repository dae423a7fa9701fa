using System.Threading;

namespace Zallevia.Robotics
{
    /// <summary>
    /// This class provides a semaphorelock which assures that not multiple pendingoperations are executed in parallel.
    /// </summary>
    static class AsyncPendingOperationLockHandler
    {
        /// <summary>
        /// Initial and maximum count of one: a second WaitAsync blocks until Release is called.
        /// </summary>
        public static SemaphoreSlim semaphoreSlim = new SemaphoreSlim(1, 1);
    }
}
