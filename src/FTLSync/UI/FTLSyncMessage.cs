/*
 * Holds one sync message: its text, the type of object it concerns, whether the operation
 * succeeded, and its FTLSyncHelper message category. The constructor sets all four values.
 */
using System;

namespace Zallevia.Robotics.FTLSync.UI
{
    public class FTLSyncMessage
    {
        public string Message { get; set; }
        public Type ObjectType { get; set; }

        public bool OperationSucceeded { get; set; }

        public FTLSyncHelper.SyncMessageType SyncMessageType { get; set; }

        public FTLSyncMessage(bool operationSucceeded, FTLSyncHelper.SyncMessageType syncMessageType, Type objectType, string message)
        {
            this.Message = message;
            this.ObjectType = objectType;
            this.OperationSucceeded = operationSucceeded;
            this.SyncMessageType = syncMessageType;
        }
    }
}
