/*
 * Opens the sync view for one object of a project in the given CompareMode.
 */
using System;

namespace Zallevia.Robotics.FTLSync.Interface
{
    public interface IFTLSyncViewService
    {
        void ShowSyncView(int projectHandle, Guid codesysObjectGuid, CompareMode compareMode);
    }
}
