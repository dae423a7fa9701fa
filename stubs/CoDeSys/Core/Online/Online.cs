// Stand-in for CODESYS: online contracts (online device, directory and file transfer services, online events).
using System;
using System.IO;

namespace _3S.CoDeSys.Core.Online
{
    public class OnlineEventArgs : EventArgs
    {
        public OnlineEventArgs(Guid objectGuid) { ObjectGuid = objectGuid; }
        public Guid ObjectGuid { get; }
    }

    public class OnlineManagerException : Exception
    {
        public OnlineManagerException(string message) : base(message) { }
    }

    /// <summary>Thrown when a service of a device that is not connected is used.</summary>
    public class GWNotConnectedException : OnlineManagerException
    {
        public GWNotConnectedException(string message) : base(message) { }
    }

    public interface IOnlineDevice
    {
        Guid DeviceObjectGuid { get; }
        bool IsConnected { get; }
        void Connect();
        void Disconnect();
        event EventHandler<OnlineEventArgs> AfterDeviceLogin;
        event EventHandler<OnlineEventArgs> AfterDeviceLogout;
    }

    public interface IOnlineDevice2 : IOnlineDevice
    {
        void SharedConnect(object connector);
        void SharedDisconnect(object connector);
    }

    public interface IOnlineDevice3 : IOnlineDevice2
    {
        IDirectoryFunctionService CreateDirFunctionService();
        IFileDownload CreateFileDownload(Stream source, string targetFileName);
        IFileUpload CreateFileUpload(Stream target, string sourceFileName);
    }

    public interface IOnlineManager
    {
        IOnlineDevice GetOnlineDevice(Guid deviceObjectGuid);
    }

    /// <summary>An entry of a device directory; <see cref="Flag"/> is 0 for a file and 2 for a directory.</summary>
    public interface IDirInfo
    {
        string Name { get; }
        uint Flag { get; }
        long Size { get; }
        DateTime LastModification { get; }
    }

    public interface IDirectoryFunctionService
    {
        IAsyncResult BeginGetDirectoryInfos(AsyncCallback callback, object state, string path, bool bWithSize);
        IDirInfo[] EndGetDirectoryInfo(IAsyncResult asyncResult);
        void CreateDirectory(string path);
        IAsyncResult BeginDeleteDir(AsyncCallback callback, object state, string path);
        void EndDeleteDir(IAsyncResult asyncResult);
        IAsyncResult BeginDeleteFile(AsyncCallback callback, object state, string path);
        void EndDeleteFile(IAsyncResult asyncResult);
    }

    public enum DownloadProgress { DP_NONE, DP_PREPARE, DP_DOWNLOADING, DP_FINISHING }

    public enum UploadProgress { UP_NONE, UP_PREPARE, UP_SENDING, UP_FINISHING }

    public interface IFileDownload
    {
        IAsyncResult BeginDownload(bool bOverwrite, AsyncCallback callback, object state);
        void EndDownload(IAsyncResult asyncResult);
    }

    public interface IFileDownload2 : IFileDownload
    {
        void GetProgress(IAsyncResult asyncResult, out DownloadProgress progress, out long bytesSent, out long bytesReceived);
        void CancelDownload(IAsyncResult asyncResult);
    }

    public interface IFileUpload
    {
        IAsyncResult BeginUpload(bool bOverwrite, AsyncCallback callback, object state);
        void EndUpload(IAsyncResult asyncResult);
    }

    public interface IFileUpload2 : IFileUpload
    {
        void GetProgress(IAsyncResult asyncResult, out UploadProgress progress, out long bytesReceived, out long bytesSent);
        void CancelUpload(IAsyncResult asyncResult);
    }
}
