/*
 * Holds one shared semaphore that lets a single holder proceed at a time.
 */
namespace Zallevia.Robotics
{
    using System.Threading;

    static class AsyncFTLWrapperRacingConditionsHandler
    {
        /// <summary>
        /// Initial and maximum count 1, so releasing twice without waiting throws.
        /// </summary>
        public static SemaphoreSlim semaphoreSlim = new SemaphoreSlim(1, 1);
    }
}
