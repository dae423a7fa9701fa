/*
 * Sync service variant that takes the online device it works against.
 */
using Zallevia.Robotics.FTLFileSystem;
using _3S.CoDeSys.Core.Online;

namespace Zallevia.Robotics.FTLSync.Interface
{
    public interface IFTLRemoteSyncService : IFTLSyncService
    {
        void SetDevice(IOnlineDevice3 onlineDevice);
    }
}
