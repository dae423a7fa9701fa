/*
 * Carries the outcome of a sync as two settable flags: whether it succeeded, and whether closing
 * on success was asked for.
 */
namespace Zallevia.Robotics.FTLSync.Model
{
    public class SyncResult
    {
        public bool IsSuccessFul { get; set; }

        public bool CloseOnSuccess { get; set; }

        public SyncResult(bool isSuccessFul, bool closeOnSuccess)
        {
            IsSuccessFul = isSuccessFul;
            CloseOnSuccess = closeOnSuccess;
        }
    }
}
