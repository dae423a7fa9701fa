// Stand-in for CODESYS: the online manager and a device whose file system is a local folder (HOST_DEVICE_DIR or a temp folder).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using _3S.CoDeSys.Core.Components;
using _3S.CoDeSys.Core.Online;

namespace _3S.CoDeSys.Online
{
    [SystemInterface("_3S.CoDeSys.Core.Online.IOnlineManager")]
    [TypeGuid("{5E8A1C1E-0B7A-4C43-9C7E-2E3F0A11D002}")]
    public sealed class OnlineManagerService : IOnlineManager
    {
        private readonly Dictionary<Guid, OnlineDevice> _devices = new Dictionary<Guid, OnlineDevice>();
        private string _root;

        /// <summary>The local folder that stands for the controller's file system.</summary>
        public string DeviceDirectory
        {
            get
            {
                if (_root == null)
                {
                    var dir = Environment.GetEnvironmentVariable("HOST_DEVICE_DIR");
                    if (string.IsNullOrEmpty(dir)) dir = Path.Combine(Path.GetTempPath(), "codesys-device-" + System.Diagnostics.Process.GetCurrentProcess().Id);
                    Directory.CreateDirectory(dir);
                    _root = Path.GetFullPath(dir);
                }
                return _root;
            }
            set { _root = value; }
        }

        public IOnlineDevice GetOnlineDevice(Guid deviceObjectGuid)
        {
            if (!_devices.TryGetValue(deviceObjectGuid, out var d))
                _devices[deviceObjectGuid] = d = new OnlineDevice(this, deviceObjectGuid);
            return d;
        }

        public IEnumerable<IOnlineDevice> Devices => _devices.Values;
    }

    internal sealed class OnlineDevice : IOnlineDevice3
    {
        private readonly OnlineManagerService _manager;
        private readonly HashSet<object> _sharedConnectors = new HashSet<object>();
        private bool _loggedIn;

        public OnlineDevice(OnlineManagerService manager, Guid deviceObjectGuid) { _manager = manager; DeviceObjectGuid = deviceObjectGuid; }

        public Guid DeviceObjectGuid { get; }
        public bool IsConnected => _loggedIn || _sharedConnectors.Count > 0;
        public event EventHandler<OnlineEventArgs> AfterDeviceLogin;
        public event EventHandler<OnlineEventArgs> AfterDeviceLogout;

        /// <summary>Logs in: the device is connected until <see cref="Disconnect"/>.</summary>
        public void Connect()
        {
            if (_loggedIn) return;
            _loggedIn = true;
            AfterDeviceLogin?.Invoke(this, new OnlineEventArgs(DeviceObjectGuid));
        }

        public void Disconnect()
        {
            if (!_loggedIn) return;
            _loggedIn = false;
            AfterDeviceLogout?.Invoke(this, new OnlineEventArgs(DeviceObjectGuid));
        }

        public void SharedConnect(object connector) { lock (_sharedConnectors) _sharedConnectors.Add(connector); }
        public void SharedDisconnect(object connector) { lock (_sharedConnectors) _sharedConnectors.Remove(connector); }

        internal string MapPath(string devicePath)
        {
            if (!IsConnected) throw new GWNotConnectedException("The device is not connected.");
            var parts = (devicePath ?? "").Replace('\\', '/').Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(p => p == "$PlcLogic$" ? "PlcLogic" : p).ToArray();
            if (parts.Any(p => p == "..")) throw new ArgumentException("Invalid device path " + devicePath);
            var full = Path.Combine(new[] { _manager.DeviceDirectory }.Concat(parts).ToArray());
            Directory.CreateDirectory(Path.Combine(_manager.DeviceDirectory, "PlcLogic"));
            return full;
        }

        public IDirectoryFunctionService CreateDirFunctionService() => new DirectoryFunctionService(this);
        public IFileDownload CreateFileDownload(Stream source, string targetFileName) => new FileTransfer(this, source, targetFileName, true);
        public IFileUpload CreateFileUpload(Stream target, string sourceFileName) => new FileTransfer(this, target, sourceFileName, false);
    }

    internal sealed class DirInfo : IDirInfo
    {
        public string Name { get; set; }
        public uint Flag { get; set; }
        public long Size { get; set; }
        public DateTime LastModification { get; set; }
    }

    internal sealed class DirectoryFunctionService : IDirectoryFunctionService
    {
        private readonly OnlineDevice _device;
        public DirectoryFunctionService(OnlineDevice device) { _device = device; }

        private static IAsyncResult Run<T>(Func<T> f, AsyncCallback callback, object state)
        {
            var tcs = new TaskCompletionSource<T>(state);
            try { tcs.SetResult(f()); } catch (Exception e) { tcs.SetException(e); }
            callback?.Invoke(tcs.Task);
            return tcs.Task;
        }

        private static T End<T>(IAsyncResult ar)
        {
            var t = (Task<T>)ar;
            if (t.IsFaulted) throw t.Exception.InnerException;
            return t.Result;
        }

        public IAsyncResult BeginGetDirectoryInfos(AsyncCallback callback, object state, string path, bool bWithSize)
        {
            return Run(() =>
            {
                var dir = new DirectoryInfo(_device.MapPath(path));
                if (!dir.Exists) return new IDirInfo[0];
                var list = new List<IDirInfo>
                {
                    new DirInfo { Name = ".", Flag = 2, LastModification = dir.LastWriteTime },
                    new DirInfo { Name = "..", Flag = 2 }
                };
                list.AddRange(dir.GetDirectories().OrderBy(d => d.Name, StringComparer.Ordinal)
                    .Select(d => new DirInfo { Name = d.Name, Flag = 2, LastModification = d.LastWriteTime }));
                list.AddRange(dir.GetFiles().OrderBy(f => f.Name, StringComparer.Ordinal)
                    .Select(f => new DirInfo { Name = f.Name, Flag = 0, Size = bWithSize ? f.Length : 0, LastModification = f.LastWriteTime }));
                return list.ToArray();
            }, callback, state);
        }

        public IDirInfo[] EndGetDirectoryInfo(IAsyncResult asyncResult) => End<IDirInfo[]>(asyncResult);

        public void CreateDirectory(string path) => Directory.CreateDirectory(_device.MapPath(path));

        public IAsyncResult BeginDeleteDir(AsyncCallback callback, object state, string path)
        {
            return Run(() =>
            {
                var p = _device.MapPath(path);
                if (!Directory.Exists(p)) throw new DirectoryNotFoundException(path);
                Directory.Delete(p, true);
                return true;
            }, callback, state);
        }

        public void EndDeleteDir(IAsyncResult asyncResult) => End<bool>(asyncResult);

        public IAsyncResult BeginDeleteFile(AsyncCallback callback, object state, string path)
        {
            return Run(() =>
            {
                var p = _device.MapPath(path);
                if (!File.Exists(p)) throw new FileNotFoundException(path);
                File.Delete(p);
                return true;
            }, callback, state);
        }

        public void EndDeleteFile(IAsyncResult asyncResult) => End<bool>(asyncResult);
    }

    /// <summary>Copies between a host stream and a device file on a worker task.</summary>
    internal sealed class FileTransfer : IFileDownload2, IFileUpload2
    {
        private readonly OnlineDevice _device;
        private readonly Stream _hostStream;
        private readonly string _deviceFile;
        private readonly bool _download;
        private readonly CancellationTokenSource _cts = new CancellationTokenSource();
        private long _done;
        private int _phase;

        public FileTransfer(OnlineDevice device, Stream hostStream, string deviceFile, bool download)
        {
            _device = device; _hostStream = hostStream; _deviceFile = deviceFile; _download = download;
        }

        private IAsyncResult Begin(bool overwrite, AsyncCallback callback, object state)
        {
            var path = _device.MapPath(_deviceFile);
            var task = Task.Factory.StartNew(_ =>
            {
                _phase = 1;
                if (_download)
                {
                    if (!overwrite && File.Exists(path)) throw new IOException("File exists: " + _deviceFile);
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    // The file is the whole stream (the caller's progress counts its Length).
                    if (_hostStream.CanSeek) _hostStream.Seek(0, SeekOrigin.Begin);
                    using (var target = File.Create(path)) Copy(_hostStream, target);
                }
                else
                {
                    using (var source = File.OpenRead(path)) Copy(source, _hostStream);
                    _hostStream.Flush();
                }
                _phase = 3;
            }, state, _cts.Token);
            if (callback != null) task.ContinueWith(t => callback(t));
            return task;
        }

        private void Copy(Stream from, Stream to)
        {
            _phase = 2;
            var buffer = new byte[81920];
            int n;
            while ((n = from.Read(buffer, 0, buffer.Length)) > 0)
            {
                _cts.Token.ThrowIfCancellationRequested();
                to.Write(buffer, 0, n);
                Interlocked.Add(ref _done, n);
            }
        }

        private static void End(IAsyncResult ar)
        {
            var t = (Task)ar;
            try { t.Wait(); }
            catch (AggregateException e) when (!(e.InnerException is OperationCanceledException)) { throw e.InnerException; }
            catch (AggregateException) { }
        }

        public IAsyncResult BeginDownload(bool bOverwrite, AsyncCallback callback, object state) => Begin(bOverwrite, callback, state);
        public void EndDownload(IAsyncResult asyncResult) => End(asyncResult);
        public void CancelDownload(IAsyncResult asyncResult) => _cts.Cancel();
        public void GetProgress(IAsyncResult asyncResult, out DownloadProgress progress, out long bytesSent, out long bytesReceived)
        {
            progress = (DownloadProgress)_phase; bytesSent = Interlocked.Read(ref _done); bytesReceived = 0;
        }

        public IAsyncResult BeginUpload(bool bOverwrite, AsyncCallback callback, object state) => Begin(bOverwrite, callback, state);
        public void EndUpload(IAsyncResult asyncResult) => End(asyncResult);
        public void CancelUpload(IAsyncResult asyncResult) => _cts.Cancel();
        public void GetProgress(IAsyncResult asyncResult, out UploadProgress progress, out long bytesReceived, out long bytesSent)
        {
            progress = (UploadProgress)_phase; bytesReceived = Interlocked.Read(ref _done); bytesSent = 0;
        }
    }
}
