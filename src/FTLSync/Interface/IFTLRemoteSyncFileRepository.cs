/*
 * Sync file repository variant that takes an online device to work against.
 */
using _3S.CoDeSys.Core.Online;

namespace Zallevia.Robotics.FTLSync.Interface
{
    public interface IFTLRemoteSyncFileRepository : IFTLSyncFileRepository
    {
        void SetDevice(IOnlineDevice3 onlineDevice);
    }
}
