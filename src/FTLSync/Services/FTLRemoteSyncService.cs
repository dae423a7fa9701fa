/*
 * Mirrors sync operations onto a connected device's file system, deleting and writing projects,
 * programs and variable files at their Path through the CoDeSysFileHelper functions. SetDevice
 * must be called first. It stores the online device and creates one directory service for the
 * delete methods, and those methods return false while these fields are unset. Multi-file
 * operations combine results with &=, so one failed step makes the result false while the
 * remaining steps still run. A cancellation seen between steps returns false. The projectHandle
 * parameter is not used here.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Zallevia.Robotics.FTLFileSystem;
using Zallevia.Robotics.FTLSync.Interface;
using _3S.CoDeSys.Core.Components;
using _3S.CoDeSys.Core.Online;
using _3S.CoDeSys.Core.Objects;
using static Zallevia.Robotics.Helper.CoDeSysFileHelper;
using CoDeSysHelper = Zallevia.Robotics.Helper.CoDeSysHelper;

namespace Zallevia.Robotics.FTLSync.Services
{
    [TypeGuid(FTLRemoteSyncService.ClassGuid)]
    public class FTLRemoteSyncService : IFTLRemoteSyncService
    {
        public const string ClassGuid = "{975DFB6C-C3A3-4FDE-8702-C6BEB4704F3A}";
        /// <summary>
        /// Set by SetDevice; the write methods need it, and so does the project delete.
        /// </summary>
        private IOnlineDevice3 _onlineDevice = null;
        /// <summary>
        /// Created from _onlineDevice in SetDevice and reused by all delete methods.
        /// </summary>
        private IDirectoryFunctionService _directoryService = null;

        public async Task<bool> DeleteFTLProjectAsync(int projectHandle, FTLFileSystem.FTLProject project, CancellationToken ct = default(CancellationToken))
        {
            // Deleting a project needs both the device and the directory service, unlike the file
            // and program deletes.
            if (project == null || _onlineDevice == null || _directoryService == null || ct.IsCancellationRequested)
            {
                return false;
            }

            bool directoryExists;
            try
            {
                // Any exception from the existence check becomes false instead of propagating;
                // GWNotConnectedException is caught separately but ends the same way.
                directoryExists = await DirectoryExistsAsync(_directoryService, project.Path).ConfigureAwait(false);
            }
            catch (GWNotConnectedException)
            {
                return false;
            }
            catch (System.Exception)
            {
                return false;
            }

            if (directoryExists)
            {
                // Only an existing directory is deleted. A directory that is already absent counts
                // as a successful delete.
                return await DeleteDirectoryAsync(_directoryService, project.Path).ConfigureAwait(false);
            }
            else
            {
                return true;
            }
        }

        public async Task<bool> DeleteFTLFileAsync(int projectHandle, FTLFile variablesFile, CancellationToken ct = default(CancellationToken))
        {
            // Only the directory service is required here, not the device itself.
            if (variablesFile == null || _directoryService == null || ct.IsCancellationRequested)
            {
                return false;
            }

            return await DeleteFileAsync(_directoryService, variablesFile.Path).ConfigureAwait(false);
        }

        public async Task<bool> DeleteFTLProgramAsync(int projectHandle, FTLFileSystem.FTLProgram program, CancellationToken ct = default(CancellationToken))
        {
            if (program == null || _directoryService == null || ct.IsCancellationRequested)
            {
                return false;
            }

            var result = true;
            // The variables file is deleted before the code file. A null VariablesFile or CodeFile
            // passes a null path to DeleteFileAsync. If the first delete fails, the code file is
            // still deleted unless cancellation was requested in between.
            result &= await DeleteFileAsync(_directoryService, program.VariablesFile?.Path).ConfigureAwait(false);
            if (ct.IsCancellationRequested)
            {
                return false;
            }

            result &= await DeleteFileAsync(_directoryService, program.CodeFile?.Path).ConfigureAwait(false);

            return result;
        }

        public async Task<bool> WriteFTLProjectAsync(int projectHandle, FTLFileSystem.FTLProject project, bool includeChildren, CancellationToken ct = default(CancellationToken))
        {
            if (project == null || _onlineDevice == null || ct.IsCancellationRequested)
            {
                return false;
            }

            var success = true;
            // This uses a fresh directory service rather than _directoryService, so writing
            // depends only on the device being set.
            var directoryService = _onlineDevice.CreateDirFunctionService();
            if (directoryService == null)
            {
                return false;
            }

            bool directoryExists;
            try
            {
                // Any failure while checking the directory aborts the write with false before
                // anything is created.
                directoryExists = await DirectoryExistsAsync(directoryService, project.Path).ConfigureAwait(false);
            }
            catch (System.Exception)
            {
                return false;
            }

            if (!directoryExists)
            {
                // A failed directory creation marks the result false, but child files are still
                // written.
                success &= await CreateDirectoryAsync(directoryService, project.Path).ConfigureAwait(false);
            }

            // With includeChildren false, the only effect is making sure the project directory
            // exists.
            if (!includeChildren)
            {
                return success;
            }

            if (project.FTLProjectVariables != null)
            {
                // The project variables file is written before the programs.
                success &= await WriteFTLFileAsync(projectHandle, project.FTLProjectVariables, ct).ConfigureAwait(false);
            }

            if (ct.IsCancellationRequested)
            {
                return false;
            }

            if (project.FTLPrograms != null)
            {
                foreach (FTLFileSystem.FTLProgram program in project.FTLPrograms)
                {
                    success &= await WriteFTLProgramAsync(projectHandle, program, ct).ConfigureAwait(false);
                    if (ct.IsCancellationRequested)
                    {
                        return false;
                    }
                }
            }

            return success;
        }

        public async Task<bool> WriteFTLFileAsync(int projectHandle, FTLFile variablesFile, CancellationToken ct = default(CancellationToken))
        {
            if (variablesFile == null || _onlineDevice == null || ct.IsCancellationRequested)
            {
                return false;
            }

            // The current connection state is passed to the helper as alreadyConnected.
            return await WriteFileToDeviceAsync(_onlineDevice, variablesFile.Content, variablesFile.Path, alreadyConnected: _onlineDevice.IsConnected, ct).ConfigureAwait(false);
        }

        public async Task<bool> WriteFTLProgramAsync(int projectHandle, FTLFileSystem.FTLProgram program, CancellationToken ct = default(CancellationToken))
        {
            if (program == null || _onlineDevice == null || ct.IsCancellationRequested)
            {
                return false;
            }

            var result = true;

            // The variables file is written before the code file, and cancellation is checked
            // between them. A failure in the first write does not stop the second.
            result &= await WriteFileToDeviceAsync(_onlineDevice, program.VariablesFile?.Content, program.VariablesFile?.Path, alreadyConnected: _onlineDevice.IsConnected, ct).ConfigureAwait(false);
            if (ct.IsCancellationRequested)
            {
                return false;
            }

            result &= await WriteFileToDeviceAsync(_onlineDevice, program.CodeFile?.Content, program.CodeFile?.Path, alreadyConnected: _onlineDevice.IsConnected, ct).ConfigureAwait(false);

            return result;
        }

        public void SetDevice(IOnlineDevice3 onlineDevice)
        {
            // Passing null clears both the device and the directory service, which makes every
            // operation return false until a device is set again.
            _onlineDevice = onlineDevice;
            _directoryService = _onlineDevice?.CreateDirFunctionService();
        }
    }
}
