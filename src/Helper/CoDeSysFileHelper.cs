/*
 * Wraps the CoDeSys online device's directory and file-transfer services in task-based methods for
 * listing, testing, creating and deleting paths on the device, and for copying files between host
 * and device. Every listing goes through GetDirectoryInfosAsync, which runs the service's
 * Begin/End call pair on a thread-pool task. The existence checks, the file lookup and the
 * recursive walks build on that result, and the walks drop the "." and ".." entries through
 * GetFilteredDirInfos. Device paths are split and joined with '/', and entries are told apart only
 * by the numeric Flag values in the fields below. Both transfer methods connect if needed, start
 * the transfer and poll it every 10 ms while mirroring progress to an engine progress callback; a
 * finally block then disconnects, closes the stream and ends the transfer.
 */
using _3S.CoDeSys;
using _3S.CoDeSys.Core;
using _3S.CoDeSys.Core.Online;
using Zallevia.Robotics;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Zallevia.Robotics.Helper
{
    public static class CoDeSysFileHelper
    {
        /// <summary>
        /// Value of IDirInfo.Flag that the listing methods treat as a regular file. Entries whose
        /// flag is neither this nor DirectoryFlag are skipped by every walk below.
        /// </summary>
        internal static uint FileFlag = 0;

        internal static uint DirectoryFlag = 2;

        /// <summary>
        /// Used both to split incoming device paths and to join a parent path with an entry name.
        /// Host file paths never pass through it.
        /// </summary>
        internal static char DirectorySeparator = '/';

        /// <summary>
        /// Null placeholders. EmptyIDirArr is what GetDirectoryInfosAsync returns for a null path
        /// or a null service, so callers must treat a null array as an empty or missing listing.
        /// </summary>
        internal static IDirInfo EmptyIDir = null;

        internal static IDirInfo[] EmptyIDirArr = null;

        /// <summary>
        /// Check if the directory exists on the device. Determine if the <paramref name="targetDirectoryName"/> has a <see cref="IDirInfo"/> with the name "."
        /// </summary>
        /// <param name="directoryFunctionService"></param>
        /// <param name="targetDirectoryName"></param>
        internal static async Task<bool> DirectoryExistsAsync(IDirectoryFunctionService directoryFunctionService, string targetDirectoryName)
        {
            // The test relies on the directory's own listing containing a "." entry flagged as a
            // directory. A null listing gives false through the ?? fallback.
            var dirInfos = await GetDirectoryInfosAsync(directoryFunctionService, targetDirectoryName).ConfigureAwait(false);
            return dirInfos?.Any(x => x.Flag == DirectoryFlag && x.Name == ".") ?? false;
        }

        /// <summary>
        /// Checks if the file exists. Determine if the directory of the file has a <see cref="IDirInfo"/> with the name of the <paramref name="targetFileName"/>
        /// </summary>
        /// <param name="directoryFunctionService"></param>
        /// <param name="targetFileName"></param>
        internal static async Task<bool> FileExistsAsync(IDirectoryFunctionService directoryFunctionService, string targetFileName)
        {
            IDirInfo fileInfo = null;

            try
            {
                // GetFileInfoAsync throws when the name has no '/', because Substring gets a
                // length of -1; it also throws on service errors. Both catches turn any such
                // failure into false, so the reason a lookup failed is lost.
                fileInfo = await GetFileInfoAsync(directoryFunctionService, targetFileName).ConfigureAwait(false);
            }
            catch (NullReferenceException) { }
            catch (Exception) { }

            return fileInfo != null;
        }

        internal static Task<IDirInfo[]> GetDirectoryInfosAsync(IDirectoryFunctionService directoryFunctionService, string targetPath)
        {
            return Task.Run(() =>
            {
                // A null path returns null without calling the service.
                if (targetPath == null)
                    return EmptyIDirArr;

                // The Begin/End pair runs inside Task.Run so the caller's thread is not held by
                // the End call. With a null service both calls are skipped and the result is null.
                var result = directoryFunctionService?.BeginGetDirectoryInfos(null, null, targetPath, true);
                return directoryFunctionService?.EndGetDirectoryInfo(result) ?? EmptyIDirArr;
            });
        }

        internal static async Task<IDirInfo> GetFileInfoAsync(IDirectoryFunctionService directoryFunctionService, string targetFileName)
        {
            // The device path is split at its last '/', so "a/b/c.txt" lists "a/b" and looks for "c.txt".
            var separatorIndex = targetFileName.LastIndexOf(DirectorySeparator);
            // A name without any '/' makes separatorIndex -1, and this Substring then throws
            // ArgumentOutOfRangeException.
            var path = targetFileName.Substring(0, separatorIndex);
            targetFileName = targetFileName.Substring(separatorIndex + 1);
            var dirInfos = await GetDirectoryInfosAsync(directoryFunctionService, path).ConfigureAwait(false);
            // Only entries flagged as files match, so a directory with the same name gives null,
            // as does a null listing.
            return dirInfos?.FirstOrDefault(x => x.Flag == FileFlag && x.Name == targetFileName);
        }

        /// <summary>
        /// Create a directory recursively on the plc device.
        /// </summary>
        internal static Task<bool> CreateDirectoryAsync(IDirectoryFunctionService directoryFunctionService, string targetDirectory)
        {
            // RemoveEmptyEntries drops leading, trailing and doubled separators. For example,
            // "/$PlcLogic$/app//logs/" becomes the segments "$PlcLogic$", "app" and "logs", and
            // the rebuilt paths have no leading '/'. A null argument throws here, before any task
            // starts.
            var splitPath = targetDirectory.Split(new char[] { DirectorySeparator }, StringSplitOptions.RemoveEmptyEntries);

            // A path with no segments, such as an empty string or only '/', gives false without
            // starting a task.
            if (splitPath.Length == 0)
                return Task.FromResult(false);

            return Task.Run(async () =>
            {
                try
                {
                    var currentPath = new StringBuilder();
                    // Walks the prefixes in order: "$PlcLogic$", then "$PlcLogic$/app", then
                    // "$PlcLogic$/app/logs". Each parent therefore exists before its child is
                    // created.
                    foreach (var item in splitPath)
                    {
                        // The separator is added only once the builder already holds a segment,
                        // which keeps the first prefix free of a leading '/'.
                        if (!string.IsNullOrWhiteSpace(currentPath.ToString()))
                        {
                            currentPath.Append(DirectorySeparator);
                        }
                        currentPath.Append(item);

                        // Because this check sits inside the loop, a null service returns false on
                        // the first segment before any device call.
                        if (directoryFunctionService == null)
                            return false;

                        bool directoryExists = await DirectoryExistsAsync(directoryFunctionService, currentPath.ToString()).ConfigureAwait(false);

                        //Skip $PlcLogic$ because it already exists, but the return of directory operations is false in this case
                        if (!currentPath.ToString().Equals("$PlcLogic$") && !directoryExists)
                        {
                            // A failed create stops the walk and returns false. Directories
                            // already created for earlier prefixes stay on the device.
                            try
                            {
                                directoryFunctionService?.CreateDirectory(currentPath.ToString());
                            }
                            catch (Exception) { return false; }
                        }
                    }

                    // True means each prefix either existed or was created without an exception.
                    // The return value of CreateDirectory itself is never checked.
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            });
        }

        /// <summary>
        /// Write a file to the specified location on the device.
        /// </summary>
        internal static async Task<bool> WriteFileToDeviceAsync(IOnlineDevice3 onlineDevice, System.IO.Stream file, string targetFileName, bool alreadyConnected, CancellationToken ct = default)
        {
            //empty object for call SharedConnect because we need to specify an connection object for the disconnect too
            var connectionObject = new object();

            bool writeFileCanceledOrFailed = false;

            var downloadSuccessful = false;

            IProgressCallback progressCallback = null;

            // A null device returns false before the stream is touched, so the caller's stream
            // stays open on this path.
            if (onlineDevice == null)
                return downloadSuccessful;

            IFileDownload2 fileDownload = null;

            // A null stream is replaced by an empty MemoryStream, so zero bytes are sent and
            // bytesTotal below is 0.
            if (file == null)
                file = new MemoryStream();

            IAsyncResult asyncResult = null;
            try
            {
                // Passing the token to Task.Run means an already cancelled token skips the whole
                // body. The resulting cancellation exception ends in the outer catch and gives
                // false, as does the wrapped exception rethrown by the inner catch.
                await Task.Run(async () =>
                {
                    try
                    {
                        //Connect only for download process in order to disable the monitoring connection during the download and hence prevent mixup of communicaton
                        if (!alreadyConnected)
                            onlineDevice.SharedConnect(connectionObject);

                        // The `as` cast yields null for a download object without IFileDownload2.
                        // On that path, and on the cancellation check below, the method returns
                        // early, yet the finally block still disconnects, finishes progress and
                        // closes the stream. EndDownload is skipped there because asyncResult is
                        // null.
                        fileDownload = onlineDevice.CreateFileDownload(file, targetFileName) as IFileDownload2;

                        if (fileDownload == null)
                        {
                            writeFileCanceledOrFailed = true;
                            return;
                        }

                        if (ct.IsCancellationRequested)
                        {
                            writeFileCanceledOrFailed = true;
                            return;
                        }

                        // Captured once, before the transfer, and used as the total both for the
                        // progress bar and for the percentage below.
                        var bytesTotal = file.Length;

                        asyncResult = fileDownload.BeginDownload(true, null, null);

                        // The progress setup runs through CoDeSysHelper.DispatchAsync and is
                        // awaited before polling starts. If the engine gives no callback,
                        // progressCallback stays null and the loop below only waits and checks the
                        // token.
                        await Task.Factory.FromAsync(CoDeSysHelper.DispatchAsync(() =>
                        {
                            progressCallback = APEnvironment.Engine?.StartLengthyOperation();
                            progressCallback?.NextTask(string.Format(Zallevia.Robotics.Resources.Resources.FileDownloadProgressText, targetFileName), (int)bytesTotal, "byte(s)");
                        }), (result) => { }).ConfigureAwait(false);

                        // Polls every 10 ms until the download's wait handle is signalled. Each
                        // pass checks the token first, so a cancellation leaves through return and
                        // the finally block cancels the download.
                        while (!asyncResult.AsyncWaitHandle.WaitOne(10, false))
                        {
                            if (ct.IsCancellationRequested)
                            {
                                writeFileCanceledOrFailed = true;
                                return;
                            }

                            fileDownload.GetProgress(asyncResult, out DownloadProgress progress, out long bytesSent, out long bytesReceived);

                            if (progressCallback != null)
                            {
                                switch (progress)
                                {
                                    case DownloadProgress.DP_NONE:
                                    case DownloadProgress.DP_PREPARE:
                                        await CoDeSysHelper.DispatchAsync(() =>
                                        {
                                            progressCallback.TaskProgress("Initializing");

                                        }).ConfigureAwait(false);
                                        break;
                                    case DownloadProgress.DP_DOWNLOADING:
                                        await CoDeSysHelper.DispatchAsync(() =>
                                        {
                                            // Percentage of bytes sent; for example, 512 of 2048
                                            // bytes gives 25. With bytesTotal at 0 the division
                                            // gives NaN or infinity before the int cast.
                                            progressCallback.TaskProgress("Download", (int)((double)bytesSent / bytesTotal * 100));
                                        }).ConfigureAwait(false);
                                        break;
                                    case DownloadProgress.DP_FINISHING:
                                        // Reaching the finishing phase marks success here, before
                                        // the completion check in the finally block.
                                        downloadSuccessful = true;
                                        await CoDeSysHelper.DispatchAsync(() =>
                                        {
                                            progressCallback.TaskProgress("Finishing");
                                        }).ConfigureAwait(false);
                                        break;
                                    default:
                                        break;
                                }

                                // An abort from the progress UI cancels the download but does not
                                // leave the loop. Polling continues until the cancelled operation
                                // signals its wait handle.
                                if (progressCallback.Aborting)
                                {
                                    writeFileCanceledOrFailed = true;
                                    fileDownload.CancelDownload(asyncResult);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // The error is shown through the engine's message service and then
                        // rethrown with a prefix from the resources. The finally block runs first,
                        // and the outer catch then turns the exception into false.
                        writeFileCanceledOrFailed = true;
                        await CoDeSysHelper.DispatchAsync(() =>
                        {
                            APEnvironment.Engine?.MessageService?.Error(ex.Message);
                        }).ConfigureAwait(false);

                        downloadSuccessful = false;
                        throw new Exception(Zallevia.Robotics.Resources.Resources.Error_SourceTransferFailed_Message + ": " + ex.Message);
                    }
                    finally
                    {
                        // Cancels the device transfer only if it was started. A token cancelled
                        // before BeginDownload leaves asyncResult null.
                        if (ct.IsCancellationRequested && asyncResult != null)
                        {
                            fileDownload?.CancelDownload(asyncResult);
                            writeFileCanceledOrFailed = true;
                        }

                        // Disconnect errors are swallowed so that the progress, stream and
                        // transfer cleanup after it still runs.
                        try
                        {
                            //Disconnect only if we connect earlier because we shouldn't interrupt a monitoring connection which is also running
                            if (!alreadyConnected && onlineDevice.IsConnected)
                                onlineDevice.SharedDisconnect(connectionObject);
                        }
                        catch { }

                        //close download process progress and clear progress bar
                        await CoDeSysHelper.DispatchAsync(() =>
                        {
                            progressCallback?.Finish();
                        }).ConfigureAwait(false);

                        // The stream is closed on every path that enters the body, including a
                        // caller-supplied one, so the caller must not reuse it after this call.
                        file.Close();

                        // EndDownload is called only when a transfer was started. Success here
                        // requires the operation to have completed without being flagged as
                        // cancelled or failed.
                        if (fileDownload != null && asyncResult != null)
                        {
                            if (asyncResult.IsCompleted && !writeFileCanceledOrFailed)
                            {
                                downloadSuccessful = true;
                            }

                            fileDownload.EndDownload(asyncResult);
                        }
                    }
                }, ct).ConfigureAwait(false);
            }
            catch (Exception)
            {
                downloadSuccessful = false;
            }

            return downloadSuccessful;
        }

        /// <summary>
        /// Read a file from the device. Read the specified file and the specified location on the device.
        /// </summary>
        internal static async Task<bool> ReadFileFromDeviceAsync(IOnlineDevice3 onlineDevice, string targetFileName, string hostFullFileName, bool alreadyConnected, CancellationToken ct = default)
        {
            //empty object for call SharedConnect because we need to specify an connection object for the disconnect too
            var connectionObject = new Object();

            bool readFileCanceledOrFailed = false;

            var uploadSuccessful = false;

            // A null device returns false at once, and no host file is created.
            if (onlineDevice == null)
                return uploadSuccessful;

            IProgressCallback progressCallback = null;
            IFileUpload2 fileUpload = null;

            System.IO.FileStream file = null;
            IAsyncResult asyncResult = null;
            // Unlike the write method, this Task.Run gets no token and has no outer catch. The
            // wrapped exception from the inner catch therefore faults the returned task and
            // reaches the caller instead of becoming false.
            await Task.Run(async () =>
            {
                try
                {
                    //Connect only for download process in order to disable the monitoring connection during the download and hence prevent mixup of communicaton
                    if (!alreadyConnected)
                        onlineDevice.SharedConnect(connectionObject);

                    // FileMode.Create creates the host file or truncates an existing one, and it
                    // does so before the device upload object exists. A failed or cancelled upload
                    // leaves this file in place, because nothing here deletes it.
                    file = new System.IO.FileStream(hostFullFileName, FileMode.Create);

                    // As in the write method, a failed cast or an early cancellation returns
                    // through the finally block with asyncResult null. EndUpload is then skipped
                    // and the result is false.
                    fileUpload = onlineDevice.CreateFileUpload(file, targetFileName) as IFileUpload2;

                    if (fileUpload == null)
                    {
                        readFileCanceledOrFailed = true;
                        return;
                    }

                    if (ct.IsCancellationRequested)
                    {
                        readFileCanceledOrFailed = true;
                        return;
                    }

                    // bytesTotal is the host file length, read before the upload writes to the file; when
                    // it is zero the percentage below is NaN or infinity before the int cast.
                    long bytesTotal = file.Length;

                    asyncResult = fileUpload.BeginUpload(true, null, null);

                    await Task.Factory.FromAsync(CoDeSysHelper.DispatchAsync(() =>
                    {
                        progressCallback = APEnvironment.Engine?.StartLengthyOperation();
                        progressCallback?.NextTask(string.Format(Zallevia.Robotics.Resources.Resources.FileUploadProgressText, targetFileName, hostFullFileName), (int)bytesTotal, "byte(s)");
                    }), result => { }).ConfigureAwait(false);

                    // Same 10 ms poll as the write method: cancellation returns out of the loop,
                    // and the finally block cancels the upload.
                    while (!asyncResult.AsyncWaitHandle.WaitOne(10, false))
                    {
                        if (ct.IsCancellationRequested)
                        {
                            readFileCanceledOrFailed = true;
                            return;
                        }

                        // The out values are named in the order this call declares them. The
                        // percentage below compares bytesReceived against bytesTotal.
                        fileUpload.GetProgress(asyncResult, out UploadProgress uploadProgress, out long bytesReceived, out long bytesSent);

                        if (progressCallback != null)
                        {
                            switch (uploadProgress)
                            {
                                case UploadProgress.UP_NONE:
                                case UploadProgress.UP_PREPARE:
                                    await CoDeSysHelper.DispatchAsync(() =>
                                    {
                                        progressCallback.TaskProgress("Initializing", 0);
                                    }).ConfigureAwait(false);
                                    break;
                                case UploadProgress.UP_SENDING:
                                    await CoDeSysHelper.DispatchAsync(() =>
                                    {
                                        progressCallback.TaskProgress("Upload", (int)((double)bytesReceived / bytesTotal * 100));
                                    }).ConfigureAwait(false);
                                    break;
                                case UploadProgress.UP_FINISHING:
                                    // The finishing phase marks success early, as in the write
                                    // method.
                                    uploadSuccessful = true;
                                    await CoDeSysHelper.DispatchAsync(() =>
                                    {
                                        progressCallback.TaskProgress("Finishing", 0);
                                    }).ConfigureAwait(false);
                                    break;
                                default:
                                    break;
                            }

                            // A UI abort cancels the upload, and the loop keeps polling until the
                            // wait handle is signalled.
                            if (progressCallback.Aborting)
                            {
                                readFileCanceledOrFailed = true;
                                fileUpload.CancelUpload(asyncResult);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    readFileCanceledOrFailed = true;
                    // The message is reported on the engine's message service before the exception
                    // is rethrown with the resource prefix.
                    await CoDeSysHelper.DispatchAsync(() =>
                    {
                        APEnvironment.Engine?.MessageService?.Error(ex.Message);
                    }).ConfigureAwait(false);

                    throw new Exception(Zallevia.Robotics.Resources.Resources.Error_SourceTransferFailed_Message + ": " + ex.Message);
                }
                finally
                {
                    // Cancellation only applies to an upload that was started.
                    if (ct.IsCancellationRequested && asyncResult != null)
                    {
                        readFileCanceledOrFailed = true;
                        fileUpload?.CancelUpload(asyncResult);
                    }

                    try
                    {
                        //Disconnect only if we connect earlier because we shouldn't interrupt a monitoring connection which is also running
                        if (!alreadyConnected && onlineDevice.IsConnected)
                            onlineDevice.SharedDisconnect(connectionObject);
                    }
                    catch { }
                    finally
                    {
                        // This nested finally runs even if the disconnect attempt fails, so
                        // progress is finished and the host file is closed in either case.
                        await CoDeSysHelper.DispatchAsync(() =>
                        {
                            progressCallback?.Finish();
                        }).ConfigureAwait(false);

                        // Null-conditional because the FileStream constructor may have thrown,
                        // leaving file null.
                        file?.Close();

                        // EndUpload runs only for a started upload. Success requires completion
                        // without a cancel or failure flag.
                        if (fileUpload != null && asyncResult != null)
                        {
                            if (asyncResult.IsCompleted && !readFileCanceledOrFailed)
                            {
                                uploadSuccessful = true;
                            }

                            fileUpload.EndUpload(asyncResult);
                        }
                    }
                }
            }).ConfigureAwait(false);

            return uploadSuccessful;
        }

        internal static Task<bool> DeleteDirectoryAsync(IDirectoryFunctionService directoryFunctionService, string targetDirectory)
        {
            return Task.Run(() =>
            {
                try
                {
                    // With a null service both calls are skipped and the method still returns
                    // true. Only an exception thrown by the service gives false.
                    var fileDelete = directoryFunctionService?.BeginDeleteDir(null, null, targetDirectory);
                    directoryFunctionService?.EndDeleteDir(fileDelete);

                    return true;
                }
                catch
                {
                    return false;
                }
            });
        }

        internal static Task<bool> DeleteFileAsync(IDirectoryFunctionService directoryFunctionService, string targetFileName)
        {
            return Task.Run(() =>
            {
                try
                {
                    // A null name gives false without a device call. A null service, as in
                    // DeleteDirectoryAsync, gives true.
                    if (targetFileName == null)
                        return false;

                    var fileDelete = directoryFunctionService?.BeginDeleteFile(null, null, targetFileName);
                    directoryFunctionService?.EndDeleteFile(fileDelete);

                    return true;
                }
                catch
                {
                    return false;
                }
            });
        }

        /// <summary>
        /// Lists file paths under targetPath, depth first. For example, "logs" holding the file
        /// "a.txt" and the directory "old" with "b.txt" yields "logs/a.txt" and "logs/old/b.txt".
        /// Each path is the parent path, then '/', then the entry name.
        /// </summary>
        internal static async Task<IEnumerable<string>> GetFilesAsync(IDirectoryFunctionService directoryFunctionService, string targetPath, bool recursive)
        {
            List<string> fileList = new List<string>();

            if (directoryFunctionService == null)
                return fileList;

            var directoryInfos = await GetDirectoryInfosAsync(directoryFunctionService, targetPath).ConfigureAwait(false);

            // A null listing returns the empty list, so a missing path looks the same as an empty
            // directory.
            if (directoryInfos == null || directoryInfos.Equals(EmptyIDir))
                return fileList;

            foreach (var info in GetFilteredDirInfos(directoryInfos))
            {
                var path = $"{targetPath}{DirectorySeparator}{info.Name}";

                // Files from a subdirectory are inserted at the point where that subdirectory
                // appears in the device's listing order.
                if (info.Flag == FileFlag)
                {
                    fileList.Add(path);
                }
                else if (info.Flag == DirectoryFlag & recursive)
                {
                    // The recursion passes true, and each level awaits its own listing before
                    // continuing, so the walk is strictly sequential.
                    var subdirectoryFiles = await GetFilesAsync(directoryFunctionService, path, true).ConfigureAwait(false);
                    fileList.AddRange(subdirectoryFiles);
                }
            }

            return fileList;
        }

        /// <summary>
        /// Collects directory paths in pre-order: each directory is added before the ones beneath
        /// it, for example "a", "a/b", "a/b/c", "a/d".
        /// </summary>
        internal static async Task<IEnumerable<string>> GetDirectoriesAsync(IDirectoryFunctionService directoryFunctionService, string targetPath, bool recursive)
        {
            List<string> directories = new List<string>();

            if (directoryFunctionService == null)
                return directories;

            var directoryInfos = await GetDirectoryInfosAsync(directoryFunctionService, targetPath).ConfigureAwait(false);

            if (directoryInfos == null || directoryInfos.Equals(EmptyIDir))
                return directories;

            foreach (var info in GetFilteredDirInfos(directoryInfos))
            {
                // Entries flagged neither as a file nor as a directory are ignored.
                if (info.Flag != FileFlag)
                {
                    if (info.Flag == DirectoryFlag)
                    {
                        var currentPath = $"{targetPath}{DirectorySeparator}{info.Name}";

                        directories.Add(currentPath);

                        if (recursive)
                        {
                            var dirs = await GetDirectoriesAsync(directoryFunctionService, currentPath, true).ConfigureAwait(false);
                            directories.AddRange(dirs);
                        }
                    }
                }
            }

            return directories;
        }

        /// <summary>
        /// Deletes the contents before the directory itself: files go through DeleteFileAsync and
        /// subdirectories through recursion. dirPath is removed last through DeleteDirectoryAsync.
        /// </summary>
        internal static async Task<bool> DeleteDirectoriesRecursivelyAsync(IDirectoryFunctionService directoryFunctionService, string dirPath, CancellationToken ct = default)
        {
            if (directoryFunctionService == null)
                return await Task.FromResult(false).ConfigureAwait(false);

            IDirInfo[] dirInfos = await GetDirectoryInfosAsync(directoryFunctionService, dirPath).ConfigureAwait(false);

            // A path whose listing is null gives false without any delete call.
            if (dirInfos == null || dirInfos.Equals(EmptyIDir))
                return await Task.FromResult (false).ConfigureAwait(false);

            foreach (var info in GetFilteredDirInfos(dirInfos))
            {
                // Cancellation is checked before each entry and again before the final delete. On
                // cancel, entries already removed stay removed and false is returned.
                if (ct.IsCancellationRequested)
                    return await Task.FromResult(false).ConfigureAwait(false);

                var path = $"{dirPath}{DirectorySeparator}{info.Name}";

                // Results of the nested deletes are ignored. Only the final DeleteDirectoryAsync
                // result is returned to the caller.
                if (info.Flag == FileFlag)
                    await DeleteFileAsync(directoryFunctionService, path).ConfigureAwait(false);
                else if (info.Flag == DirectoryFlag)
                    await DeleteDirectoriesRecursivelyAsync(directoryFunctionService, path, ct).ConfigureAwait(false);
            }

            if (ct.IsCancellationRequested)
                return await Task.FromResult(false).ConfigureAwait(false);
            else
                return await DeleteDirectoryAsync(directoryFunctionService, dirPath).ConfigureAwait(false);
        }

        /// <summary>
        /// Removing "." and ".." keeps the walks from listing the same directory or its parent
        /// again, which would recurse without end. ToList takes a snapshot of the listing.
        /// </summary>
        private static IReadOnlyList<IDirInfo> GetFilteredDirInfos(IEnumerable<IDirInfo> dirInfos)
        {
            return dirInfos.Where(dirInfo => dirInfo.Name != "." && dirInfo.Name != "..").ToList();
        }
    }
}
