/*
 * Reads the FTL tree of a controller through its online device: the project folders below the
 * robot's ftl folder, the program and variables files inside them, and the robot variables file.
 * SetDevice must run first; it stores the device and the directory service that the listing and
 * lookup methods use. Device files carry Guid.Empty as their CODESYS object id because they have
 * no project object. Content is copied from the device through a temporary host file into memory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Zallevia.Robotics.FTLFileSystem;
using Zallevia.Robotics.FTLSync.Interface;
using _3S.CoDeSys.Core.Online;
using static Zallevia.Robotics.Helper.CoDeSysFileHelper;

namespace Zallevia.Robotics.FTLSync.Repositories
{
    /// <summary>
    /// The controller side: the folders and files below $PlcLogic$/&lt;robot&gt;/ftl on the device.
    /// </summary>
    public class FTLRemoteSyncFileRepository : FTLSyncFileRepositoryBase, IFTLRemoteSyncFileRepository
    {
        private IOnlineDevice3 _onlineDevice;
        private IDirectoryFunctionService _directoryService;

        public void SetDevice(IOnlineDevice3 onlineDevice)
        {
            _onlineDevice = onlineDevice;
            // A null device leaves the directory service null, so ReadProjectAsync then returns
            // null for every project.
            _directoryService = _onlineDevice?.CreateDirFunctionService();
        }

        protected override async Task<IEnumerable<string>> GetProjectNamesAsync(string robotName, CancellationToken ct)
        {
            var directories = await GetDirectoriesAsync(_directoryService, FTLFileBase.CreatePath(FTLFileBase.PLC_LOGIC_PLACEHOLDER, robotName, FTLFileBase.FTL_FOLDERNAME), false);
            // Only folders with the project extension count as projects, and the extension is
            // stripped, so a folder Weld.tt yields the name Weld.
            return directories.Where(directory => directory.EndsWith(FTLFileBase.PROJECT_DIRECTORY_EXTENSION)).Select(Path.GetFileNameWithoutExtension).ToList();
        }

        /// <summary>
        /// Programs are the .tid and .tip files of the project folder grouped by name; _globalvars.tid holds the
        /// project variables.
        /// </summary>
        protected override async Task<FTLFileSystem.FTLProject> ReadProjectAsync(string robotName, string projectName, bool withVariables, string programName, bool includeContent, CancellationToken ct)
        {
            string path = GetProjectPath(robotName, projectName);
            if (_directoryService == null || !await DirectoryExistsAsync(_directoryService, path))
                return null;

            var fileNames = (await GetFilesAsync(_directoryService, path, false)).Select(Path.GetFileName).ToList();
            var project = new FTLFileSystem.FTLProject(path, robotName);
            // Remove both tests whether the variables file is present and takes it out of the
            // list, so it is attached once and cannot turn into a program below.
            if (withVariables && fileNames.Remove(FTLFileBase.PROJECT_VARIABLES_FILENAME))
            {
                project.FTLProjectVariables = await CreateFileAsync(FTLFileBase.CreatePath(path, FTLFileBase.PROJECT_VARIABLES_FILENAME), project, Guid.Empty, includeContent, ct);
            }

            // The variables file is excluded again because it stays in the list when withVariables
            // is false; as a .tid file it would otherwise become a program named after it.
            var programs = fileNames.Where(name => name != FTLFileBase.PROJECT_VARIABLES_FILENAME && (name.EndsWith(FTLFileBase.PROGRAM_VARIABLES_FILEEXTENSION) || name.EndsWith(FTLFileBase.PROGRAM_CODE_FILEEXTENSION)))
                .GroupBy(Path.GetFileNameWithoutExtension)
                .Where(program => programName == null || string.Equals(programName, program.Key, StringComparison.InvariantCultureIgnoreCase));
            // Each group is one program: Main.tid and Main.tip give program Main with both files,
            // while a lone Main.tip gives one with a code file only. A null programName keeps
            // every group, an empty one keeps none, and matching ignores case.
            foreach (var program in programs)
            {
                await AddProgramAsync(project, program.Key, program.Any(name => name.EndsWith(FTLFileBase.PROGRAM_VARIABLES_FILEEXTENSION)),
                    program.Any(name => name.EndsWith(FTLFileBase.PROGRAM_CODE_FILEEXTENSION)), Guid.Empty, includeContent, ct);
            }
            return project;
        }

        protected override async Task<FTLFile> ReadRobotVariablesAsync(string robotName, IRobotVariablesObject robotVariablesObject, bool includeContent, CancellationToken ct)
        {
            // The device has robot variables only when file info exists at the robot variables
            // path; otherwise no file is returned.
            if (await GetFileInfoAsync(_directoryService, FTLSyncHelper.CreateLocalRobotVariablesPath(robotName)) == null)
                return null;

            return await CreateRobotVariablesFileAsync(robotName, Guid.Empty, includeContent, ct);
        }

        /// <summary>
        /// Uploads the device file through a temporary host file.
        /// </summary>
        protected override async Task<Stream> ReadContentAsync(FTLFile file, CancellationToken ct)
        {
            // GetTempFileName creates an empty host file, which the upload then fills.
            string hostFileName = Path.GetTempFileName();
            try
            {
                // Without a device the connection flag passed is false; a failed upload gives null
                // content.
                if (!await ReadFileFromDeviceAsync(_onlineDevice, file.Path, hostFileName, _onlineDevice?.IsConnected ?? false, ct))
                    return null;

                // The bytes are copied into memory so the stream stays valid after the temporary
                // file is deleted below.
                return new MemoryStream(File.ReadAllBytes(hostFileName));
            }
            finally
            {
                // Runs whether the upload succeeded, failed or threw, so the temporary file is
                // removed in every case.
                File.Delete(hostFileName);
            }
        }
    }
}
