/*
 * Reads the FTL tree from the open CODESYS project rather than from a device. It finds the
 * project, program and variables objects through the project handle and builds the same
 * folder-and-file structure as the device side. Each file keeps the object id of its source
 * object. ReadContentAsync later reads that object again by this id to produce the file's text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Zallevia.Robotics.FTLFileSystem;
using Zallevia.Robotics.Helper;

namespace Zallevia.Robotics.FTLSync.Repositories
{
    /// <summary>
    /// The project side: the FTL projects, programs and variables objects of the CODESYS project.
    /// </summary>
    public class FTLSyncFileRepository : FTLSyncFileRepositoryBase
    {
        protected override Task<IEnumerable<string>> GetProjectNamesAsync(string robotName, CancellationToken ct)
        {
            // Completes synchronously; ToList materializes the names before the task is returned.
            return Task.FromResult(FTLHelper.GetFTLProjectObjects(ProjectHandle, robotName).Select(project => project.MetaObject.Name).ToList().AsEnumerable());
        }

        protected override async Task<FTLFileSystem.FTLProject> ReadProjectAsync(string robotName, string projectName, bool withVariables, string programName, bool includeContent, CancellationToken ct)
        {
            string path = GetProjectPath(robotName, projectName);
            IFTLProjectObject projectObject = FTLSyncHelper.GetProjectObject(ProjectHandle, path);
            if (projectObject == null)
                return null;

            // The project's object id is stored so the tree can be matched back to the CODESYS
            // object.
            var project = new FTLFileSystem.FTLProject(path, robotName) { CodesysProjectObjectId = projectObject.MetaObject.ObjectGuid };
            // Without withVariables the variables object is not looked up, so the project gets no
            // variables file.
            var variablesObject = withVariables ? FTLHelper.GetFTLProjectVariablesObject(ProjectHandle, projectObject) : null;
            if (variablesObject != null)
            {
                project.FTLProjectVariables = await CreateFileAsync(FTLFileBase.CreatePath(path, FTLFileBase.PROJECT_VARIABLES_FILENAME), project, variablesObject.MetaObject.ObjectGuid, includeContent, ct);
            }

            foreach (var programObject in FTLHelper.GetFTLProgramObjects(ProjectHandle, projectObject).ToList())
            {
                // A null programName keeps every program, an empty one keeps none, and the
                // comparison ignores case.
                if (programName == null || string.Equals(programName, programObject.MetaObject.Name, StringComparison.InvariantCultureIgnoreCase))
                {
                    // One program object holds both the variables and the statements, so both
                    // files are always created and share the program's object id; ReadContentAsync
                    // tells them apart by file type.
                    await AddProgramAsync(project, programObject.MetaObject.Name, true, true, programObject.MetaObject.ObjectGuid, includeContent, ct);
                }
            }
            return project;
        }

        protected override Task<FTLFile> ReadRobotVariablesAsync(string robotName, IRobotVariablesObject robotVariablesObject, bool includeContent, CancellationToken ct)
        {
            // There is no existence check here, so a file is always built from the given object.
            return CreateRobotVariablesFileAsync(robotName, robotVariablesObject.MetaObject.ObjectGuid, includeContent, ct);
        }

        /// <summary>
        /// The text of the file's object: a program's statements (.tip) or variables (.tid), or the variables of a
        /// project or a robot.
        /// </summary>
        protected override Task<Stream> ReadContentAsync(FTLFile file, CancellationToken ct)
        {
            string text;
            // An object that cannot be found gives null here and falls through to the default
            // case.
            switch (APEnvironment.ObjectMgr.GetObjectToRead(ProjectHandle, file.CodesysProjectObjectId)?.Object)
            {
                case IFTLProgramObject program:
                    // Both files of a program point at the same object: the code file gets its
                    // statements, and every other file type gets its variables.
                    text = file.Type == FTLFileType.ProgramCode ? program.Statements : program.Variables;
                    break;
                case IFTLProjectVariablesObject projectVariables:
                    text = projectVariables.Variables;
                    break;
                case IRobotVariablesObject robotVariables:
                    text = robotVariables.RobotVariables;
                    break;
                default:
                    // An object of any other type has no FTL text, so the content is null.
                    return Task.FromResult<Stream>(null);
            }
            // Null text becomes an empty stream; Encoding.UTF8.GetBytes writes no byte order mark.
            return Task.FromResult<Stream>(new MemoryStream(Encoding.UTF8.GetBytes(text ?? string.Empty)));
        }
    }
}
