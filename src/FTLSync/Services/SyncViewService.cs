/*
 * Implements the sync-view service. Each call builds a new SynchronizationDialogContainer from the
 * project handle, the object GUID and the compare mode, then shows it with ShowDialog.
 */
using System;
using Zallevia.Robotics.FTLSync.Interface;
using Zallevia.Robotics.FTLSync.UI;
using _3S.CoDeSys.Core.Components;

namespace Zallevia.Robotics.FTLSync.Services
{
    [TypeGuid("{6D292818-8DAF-4F8F-AD6A-310DB16D9CC9}")]
    public class SyncViewService : IFTLSyncViewService
    {
        public SyncViewService()
        {
        }

        public void ShowSyncView(int projectHandle, Guid codesysObjectGuid, CompareMode compareMode)
        {
            // A fresh container is created for each call, so no dialog state carries over between
            // calls.
            SynchronizationDialogContainer synchronizationDialogContainer = new SynchronizationDialogContainer(projectHandle,  codesysObjectGuid, compareMode);
            synchronizationDialogContainer.ShowDialog();
        }
    }
}
