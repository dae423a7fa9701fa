/*
 * Builds and caches the FTL tree of one side of the sync and leaves four steps to subclasses:
 * listing project names, reading a project, reading robot variables and reading a file's content.
 * SetProject must come first, because every lookup goes through the project handle. The Gather
 * overloads read a whole CODESYS project, a robot, a project, only its variables, or a single
 * program. They store what they return in two caches. The Update methods then find a cached
 * project, program or file by id and load its content, so content can be deferred when gathering
 * with includeContent false. ClearCache disposes the cached projects and empties both caches.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Zallevia.Robotics.FTLFileSystem;
using Zallevia.Robotics.FTLSync.Interface;
using Zallevia.Robotics.Helper;
using Zallevia.Robotics.Robot.RobotObjectHandle;
using _3S.CoDeSys.Core.Objects;

namespace Zallevia.Robotics.FTLSync.Repositories
{
    /// <summary>
    /// Builds the FTL trees ($PlcLogic$/&lt;robot&gt;/ftl/&lt;project&gt;.tt/...) of one side of the sync; the sides
    /// differ only in where the projects, programs and file contents come from.
    /// </summary>
    public abstract class FTLSyncFileRepositoryBase : IFTLSyncFileRepository
    {
        /// <summary>
        /// Projects returned by the Gather methods, kept so the Update methods can find them by id.
        /// Each Gather appends, so gathering one project twice stores it twice, and lookups take
        /// the first match.
        /// </summary>
        private readonly List<FTLFileSystem.FTLProject> _projects = new List<FTLFileSystem.FTLProject>();
        /// <summary>
        /// Robot variables files from Gather calls, searched by UpdateRobotVariablesContentAsync.
        /// </summary>
        private readonly List<FTLFile> _robotVariablesFiles = new List<FTLFile>();

        /// <summary>
        /// Every object lookup on both sides uses this handle, so it must be set before gathering.
        /// </summary>
        protected int ProjectHandle { get; private set; }

        public void SetProject(int projectHandle)
        {
            ProjectHandle = projectHandle;
        }

        public void ClearCache()
        {
            // Projects are disposed before they are dropped; robot variables files are only
            // removed from their list.
            _projects.ForEach(project => project.Dispose());
            _projects.Clear();
            _robotVariablesFiles.Clear();
        }

        /// <summary>
        /// Returns the cache list itself, so the result reflects later Gather and ClearCache calls.
        /// </summary>
        public IReadOnlyList<FTLFileSystem.FTLProject> GetFtlProjects() => _projects;

        protected abstract Task<IEnumerable<string>> GetProjectNamesAsync(string robotName, CancellationToken ct);

        /// <summary>
        /// The project folder with its variables file (when withVariables) and its programs (all, or only the one
        /// named programName); null when the side has no such project.
        /// </summary>
        protected abstract Task<FTLFileSystem.FTLProject> ReadProjectAsync(string robotName, string projectName, bool withVariables, string programName, bool includeContent, CancellationToken ct);

        protected abstract Task<FTLFile> ReadRobotVariablesAsync(string robotName, IRobotVariablesObject robotVariablesObject, bool includeContent, CancellationToken ct);

        /// <summary>
        /// The content of a file of this side, null when it cannot be read.
        /// </summary>
        protected abstract Task<Stream> ReadContentAsync(FTLFile file, CancellationToken ct);

        /// <summary>
        /// Each robot's projects are read and cached through the per-robot overload; robot
        /// variables files are not read here.
        /// </summary>
        public async Task<IReadOnlyList<FTLFileSystem.FTLProject>> GatherFtlSyncDataAsync(bool includeContent, CancellationToken ct = default)
        {
            var projects = new List<FTLFileSystem.FTLProject>();
            foreach (var robot in CoDeSysHelper.GetRobotObjectHandles(ProjectHandle).ToList())
            {
                projects.AddRange(await GatherFtlSyncDataAsync(robot, includeContent, ct));
            }
            return projects;
        }

        public async Task<FTLFile> GatherFtlSyncDataAsync(IRobotVariablesObject robotVariablesObject, bool includeContent, CancellationToken ct = default)
        {
            var file = await ReadRobotVariablesAsync(GetRobotName(robotVariablesObject), robotVariablesObject, includeContent, ct);
            if (file != null)
            {
                _robotVariablesFiles.Add(file);
            }
            return file;
        }

        public async Task<IReadOnlyList<FTLFileSystem.FTLProject>> GatherFtlSyncDataAsync(IRobotObjectHandle robotObjectHandle, bool includeContent, CancellationToken ct = default)
        {
            var projects = new List<FTLFileSystem.FTLProject>();
            string robotName = robotObjectHandle.MetaObject.Name;
            // A name whose project cannot be read gives null; Cache skips it, and the filter below
            // drops it from the result.
            foreach (var projectName in await GetProjectNamesAsync(robotName, ct))
            {
                projects.Add(Cache(await ReadProjectAsync(robotName, projectName, true, null, includeContent, ct)));
            }
            return projects.Where(project => project != null).ToList();
        }

        public async Task<FTLFileSystem.FTLProject> GatherFtlSyncDataAsync(IFTLProjectObject projectObject, bool includeContent, CancellationToken ct = default)
        {
            // Reads the full project: its variables file and all of its programs.
            return Cache(await ReadProjectAsync(GetRobotName(projectObject), projectObject.MetaObject.Name, true, null, includeContent, ct));
        }

        public async Task<FTLFileSystem.FTLProject> GatherFtlSyncDataAsync(IFTLProjectVariablesObject projectVariablesObject, bool includeContent, CancellationToken ct = default)
        {
            var projectObject = GetProjectObject(projectVariablesObject);
            // An empty program name matches no program, so the result is the parent project with
            // only its variables file.
            return Cache(await ReadProjectAsync(GetRobotName(projectObject), projectObject.MetaObject.Name, true, string.Empty, includeContent, ct));
        }

        public async Task<FTLFileSystem.FTLProject> GatherFtlSyncDataAsync(IFTLProgramObject programObject, bool includeContent, CancellationToken ct = default)
        {
            var projectObject = GetProjectObject(programObject);
            // Variables are skipped, and only the named program of the parent project is read.
            return Cache(await ReadProjectAsync(GetRobotName(projectObject), projectObject.MetaObject.Name, false, programObject.MetaObject.Name, includeContent, ct));
        }

        public Task<bool> UpdateFtlProjectContentAsync(Guid ftlProjectId, CancellationToken ct = default)
        {
            var project = _projects.FirstOrDefault(p => p.Id == ftlProjectId);
            // The files are the project variables file, which may be null, followed by both files
            // of each program; nulls are skipped when loading.
            return UpdateContentAsync(project == null ? null : new[] { project.FTLProjectVariables }.Concat(project.FTLPrograms.SelectMany(ProgramFiles)), ct);
        }

        public Task<bool> UpdateFtlProjectVariablesContentAsync(Guid ftlProjectVariablesId, CancellationToken ct = default)
        {
            // The null-conditional check passes over projects that have no variables file.
            var file = _projects.Select(p => p.FTLProjectVariables).FirstOrDefault(f => f?.Id == ftlProjectVariablesId);
            return UpdateContentAsync(file == null ? null : new[] { file }, ct);
        }

        public Task<bool> UpdateFtlProgramContentAsync(Guid ftlProgramId, CancellationToken ct = default)
        {
            var program = _projects.SelectMany(p => p.FTLPrograms).FirstOrDefault(p => p.Id == ftlProgramId);
            // Both files of the program are reloaded; a missing one is null and is skipped.
            return UpdateContentAsync(program == null ? null : ProgramFiles(program), ct);
        }

        public Task<bool> UpdateRobotVariablesContentAsync(Guid robotVariablesId, CancellationToken ct = default)
        {
            var file = _robotVariablesFiles.FirstOrDefault(f => f.Id == robotVariablesId);
            return UpdateContentAsync(file == null ? null : new[] { file }, ct);
        }

        /// <summary>
        /// A null list means the id was not found in the cache, which is the only case that returns
        /// false. Files are loaded one after another, and true is returned even when a read yields
        /// null content.
        /// </summary>
        private async Task<bool> UpdateContentAsync(IEnumerable<FTLFile> files, CancellationToken ct)
        {
            if (files == null)
                return false;

            foreach (var file in files.Where(f => f != null))
            {
                await LoadContentAsync(file, ct);
            }
            return true;
        }

        private static IEnumerable<FTLFile> ProgramFiles(FTLFileSystem.FTLProgram program) => new[] { program.VariablesFile, program.CodeFile };

        private FTLFileSystem.FTLProject Cache(FTLFileSystem.FTLProject project)
        {
            if (project != null)
            {
                _projects.Add(project);
            }
            return project;
        }

        private async Task LoadContentAsync(FTLFile file, CancellationToken ct)
        {
            file.Content = await ReadContentAsync(file, ct);
            // A file is marked as loaded even when its content is null, so a file that could not
            // be read is not confused with one that was never read.
            file.IsContentDataInitialized = true;
        }

        protected static string GetProjectPath(string robotName, string projectName)
        {
            // For robot R1 and project Weld this gives the Weld folder, with the project extension
            // appended, below $PlcLogic$/R1/ftl.
            return FTLFileBase.CreatePath(FTLFileBase.PLC_LOGIC_PLACEHOLDER, robotName, FTLFileBase.FTL_FOLDERNAME, projectName + FTLFileBase.PROJECT_DIRECTORY_EXTENSION);
        }

        /// <summary>
        /// A file of the tree below its parent folder, loaded when includeContent.
        /// </summary>
        protected async Task<FTLFile> CreateFileAsync(string path, FTLFileBase parentDirectory, Guid codesysObjectId, bool includeContent, CancellationToken ct)
        {
            var file = new FTLFile(path) { ParentDirectory = parentDirectory, CodesysProjectObjectId = codesysObjectId };
            // Without includeContent the file stays unloaded until an Update method loads it.
            if (includeContent)
            {
                await LoadContentAsync(file, ct);
            }
            return file;
        }

        protected Task<FTLFile> CreateRobotVariablesFileAsync(string robotName, Guid codesysObjectId, bool includeContent, CancellationToken ct)
        {
            // A new folder object is made on each call to serve as the file's parent; it is not
            // cached.
            var ftlDirectory = new FTLDirectory(FTLFileBase.CreatePath(FTLFileBase.PLC_LOGIC_PLACEHOLDER, robotName, FTLFileBase.FTL_FOLDERNAME));
            return CreateFileAsync(FTLSyncHelper.CreateLocalRobotVariablesPath(robotName), ftlDirectory, codesysObjectId, includeContent, ct);
        }

        /// <summary>
        /// A program of the project with its variables (.tid) and its code (.tip) file, each only when it exists.
        /// </summary>
        protected async Task AddProgramAsync(FTLFileSystem.FTLProject project, string programName, bool hasVariables, bool hasCode, Guid codesysObjectId, bool includeContent, CancellationToken ct)
        {
            var program = new FTLFileSystem.FTLProgram { Name = programName, ParentDirectory = project, CodesysProjectObjectId = codesysObjectId };
            // For program Main the file paths become Main.tid and Main.tip inside the project
            // folder.
            string basePath = FTLFileBase.CreatePath(project.Path, programName);
            if (hasVariables)
            {
                // Both files take the program's object id and use the project, not the program, as
                // their parent.
                program.VariablesFile = await CreateFileAsync(basePath + FTLFileBase.PROGRAM_VARIABLES_FILEEXTENSION, project, codesysObjectId, includeContent, ct);
            }
            if (hasCode)
            {
                program.CodeFile = await CreateFileAsync(basePath + FTLFileBase.PROGRAM_CODE_FILEEXTENSION, project, codesysObjectId, includeContent, ct);
            }
            project.AddProgram(program);
        }

        protected IFTLProjectObject GetProjectObject(IObject childObject)
        {
            // Walks up from the child to its nearest project ancestor, then reads the full object
            // by that ancestor's id.
            var projectStub = CoDeSysHelper.GetFirstParentOfType<IFTLProjectObject>(ProjectHandle, childObject.MetaObject.ObjectGuid);
            return (IFTLProjectObject)APEnvironment.ObjectMgr.GetObjectToRead(ProjectHandle, projectStub.ObjectGuid).Object;
        }

        protected string GetRobotName(IObject ftlObject)
        {
            // Null when the object has no robot ancestor.
            return CoDeSysHelper.GetFirstParentOfType<IRobotObjectHandle>(ProjectHandle, ftlObject.MetaObject.ObjectGuid)?.Name;
        }

        /// <summary>
        /// The robot's ftl folder, the parent of the robot variables file.
        /// </summary>
        private sealed class FTLDirectory : FTLFileBase
        {
            public FTLDirectory(string path) : base(path)
            {
                // Marks this node as a folder so it can serve as the parent of the robot variables
                // file.
                IsDirectory = true;
            }
        }
    }
}
