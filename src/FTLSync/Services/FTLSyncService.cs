/*
 * Applies sync operations to the CoDeSys project tree instead of to a device. Deletes remove the
 * object named by CodesysProjectObjectId. Writes read the file streams into text and create or
 * update the matching project, project-variables, robot-variables or program object. Writes find
 * the owning FTL project object through FTLSyncHelper.GetProjectObject, which matches a path built
 * from robot name and project name inside the active application, so a ParentDirectory.Path must
 * follow that layout. Most failures come back as false with the exception swallowed; only a delete
 * constraint violation is rethrown. The cancellation token is passed along but never checked.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Zallevia.Robotics.FTLFileSystem;
using Zallevia.Robotics.FTLProgram;
using Zallevia.Robotics.FTLProject;
using Zallevia.Robotics.FTLSync.Interface;
using Zallevia.Robotics.Robot.RobotVariables;
using _3S.CoDeSys.Core.Components;
using _3S.CoDeSys.Core.Objects;
using FTLHelper = Zallevia.Robotics.Helper.FTLHelper;
using CoDeSysHelper = Zallevia.Robotics.Helper.CoDeSysHelper;

namespace Zallevia.Robotics.FTLSync.Services
{
    [TypeGuid(FTLSyncService.ClassGuid)]
    public class FTLSyncService : IFTLSyncService
    {
        public const string ClassGuid = "{AACDA53E-F45C-41CC-A3B3-6C01C64D4363}";

        public Task<bool> DeleteFTLProjectAsync(int projectHandle, FTLFileSystem.FTLProject project, CancellationToken ct = default(CancellationToken))
        {
            // All three deletes go through one path keyed only by the object id; the kind of item
            // does not change how it is removed.
            return DeleteCodesysProjectItemAsync(projectHandle, project.CodesysProjectObjectId);
        }

        public Task<bool> DeleteFTLFileAsync(int projectHandle, FTLFile variablesFile, CancellationToken ct = default(CancellationToken))
        {
            return DeleteCodesysProjectItemAsync(projectHandle, variablesFile.CodesysProjectObjectId);
        }

        public Task<bool> DeleteFTLProgramAsync(int projectHandle, FTLFileSystem.FTLProgram program, CancellationToken ct = default(CancellationToken))
        {
            return DeleteCodesysProjectItemAsync(projectHandle, program.CodesysProjectObjectId);
        }

        private Task<bool> DeleteCodesysProjectItemAsync(int projectHandle, Guid id)
        {
            IMetaObject metaObject = null;
            IMetaObject parentObject = null;
            try
            {
                // The object and its parent are read before removal only so their names can go
                // into a rethrown constraint exception. If the object cannot be read, the general
                // catch returns false.
                metaObject = APEnvironment.ObjectMgr.GetObjectToRead(projectHandle, id);
                parentObject = APEnvironment.ObjectMgr.GetObjectToRead(projectHandle, metaObject.ParentObjectGuid);
                APEnvironment.ObjectMgr.RemoveObject(projectHandle, id);
                return Task.FromResult(true);
            }
            catch (DeleteObjectConstraintException)
            {
                // The constraint exception is rethrown with the handle, id and names; a name is
                // empty when its lookup had not completed.
                throw new DeleteObjectConstraintException(projectHandle, id, metaObject?.Name ?? "", parentObject?.Name ?? "");
            }
            catch (Exception)
            {
                // ignored
            }

            // Reached only after a general exception, such as an unknown id; a successful removal
            // returns from inside the try.
            return Task.FromResult(false);
        }


        public async Task<bool> WriteFTLProjectAsync(int projectHandle, FTLFileSystem.FTLProject project, bool includeChildren, CancellationToken ct = default(CancellationToken))
        {
            // The lookup runs first so a project object that already exists is reused rather than
            // created again.
            IFTLProjectObject existingProject = FTLSyncHelper.GetProjectObject(projectHandle, project);

            try
            {
                if (existingProject == null)
                {
                    // The object name is the last path segment without its extension: a path
                    // ending in "Weld" plus an extension gives "Weld". existingProject is not
                    // refreshed afterwards; the child writes look the project up again by path.
                    Guid createdProjectObjectGuid = Helper.CoDeSysHelper.CreateProjectObject(projectHandle, System.IO.Path.GetFileNameWithoutExtension(project.Path), project.AssociatedRobotName);
                    if (createdProjectObjectGuid == Guid.Empty)
                    {
                        return false;
                    }
                }

                // Writing an empty variables file (Stream.Null) whose ParentDirectory is the
                // project lets WriteFTLFileAsync find the project by path and create an empty
                // variables object. Its result is ignored.
                if (project.FTLProjectVariables == null)
                {
                    // This will cause the creation of a "FTLProjectVariables" Codesys object for the FTLProject.
                    await WriteFTLFileAsync(projectHandle, new FTLFile(project.Path + FTLFileBase.PathSeparator + FTLFileBase.PROJECT_VARIABLES_FILENAME)
                    {
                        Content = Stream.Null,
                        ParentDirectory = project
                    }, ct).ConfigureAwait(false);
                }

                // Child results are ignored, so the method returns true unless something throws.
                // If FTLProjectVariables was null, null is passed on the last write below, which
                // just returns false.
                if (includeChildren)
                {
                    // A null FTLPrograms throws here and is turned into false by the catch.
                    foreach (FTLFileSystem.FTLProgram program in project.FTLPrograms)
                    {
                        await WriteFTLProgramAsync(projectHandle, program, ct).ConfigureAwait(false);
                    }

                    await WriteFTLFileAsync(projectHandle, project.FTLProjectVariables, ct).ConfigureAwait(false);
                }
            }
            catch (AddObjectConstraintException)
            {
                return false;
            }
            catch (System.Exception)
            {
                return false;
            }

            return true;
        }

        public async Task<bool> WriteFTLFileAsync(int projectHandle, FTLFile variablesFile, CancellationToken ct = default(CancellationToken))
        {
            if (variablesFile == null)
            {
                return false;
            }

            try
            {
                var variables = "";
                // The content is copied so that the StreamReader, which is disposed after reading,
                // reads and disposes the copy instead of the caller's stream. Null or unreadable
                // content leaves variables empty.
                System.IO.Stream variablesStream = CreateCopy(variablesFile.Content);
                if (variablesStream != null && variablesStream.CanRead)
                {
                    using (var variablesReader = new StreamReader(variablesStream))
                    {
                        variables = await variablesReader.ReadToEndAsync().ConfigureAwait(false);
                    }
                }

                // The parent directory's path decides whether this is a project-level or
                // robot-level variables file.
                string localVariablesPath = variablesFile.ParentDirectory?.Path;
                var projectObject = FTLSyncHelper.GetProjectObject(projectHandle, localVariablesPath);
                // When no project matches and the path lies in the robot's FTL folder under the
                // PLC logic placeholder, the file holds robot variables. For a path ending in
                // placeholder/R1/FTL folder, the robot name is "R1", the name of the parent
                // folder.
                if (projectObject == null && !string.IsNullOrEmpty(localVariablesPath) && localVariablesPath.Contains(FTLFileBase.PLC_LOGIC_PLACEHOLDER) && localVariablesPath.EndsWith(FTLFileBase.FTL_FOLDERNAME))
                {
                    string robotName = System.IO.Directory.GetParent(localVariablesPath)?.Name;
                    // If no robot has that name, the helper returns without doing anything, and
                    // the method still reports true.
                    CreateOrUpdateRobotVariablesObject(projectHandle, Helper.FTLHelper.GetRobotObjectByName(projectHandle, robotName), variables);
                }
                else
                {
                    // A path that fits neither case cannot be placed in the tree, so the write
                    // fails.
                    if (projectObject == null)
                    {
                        return false;
                    }

                    CreateOrUpdateProjectVariablesObject(projectHandle, projectObject.MetaObject.ObjectGuid, variables);
                }
            }
            catch (AddObjectConstraintException)
            {
                return false;
            }
            catch (System.Exception)
            {
                return false;
            }

            return true;
        }

        public async Task<bool> WriteFTLProgramAsync(int projectHandle, FTLFileSystem.FTLProgram program, CancellationToken ct = default(CancellationToken))
        {
            if (program == null)
            {
                return false;
            }

            try
            {
                var codeText = "";
                // Code and variables are read the same way; a missing file or content gives empty
                // text rather than an error.
                System.IO.Stream codeStream = CreateCopy(program.CodeFile?.Content);
                if (codeStream != null && codeStream.CanRead)
                {
                    using (var codeReader = new StreamReader(codeStream))
                    {
                        codeText = await codeReader.ReadToEndAsync().ConfigureAwait(false);
                    }
                }

                var variablesText = "";
                System.IO.Stream variablesStream = CreateCopy(program.VariablesFile?.Content);
                if (variablesStream != null && variablesStream.CanRead)
                {
                    using (var variablesReader = new StreamReader(variablesStream))
                    {
                        variablesText = await variablesReader.ReadToEndAsync().ConfigureAwait(false);
                    }
                }

                // The owning project is found from the program's parent directory path; without a
                // match nothing is written.
                IFTLProjectObject projectObject = FTLSyncHelper.GetProjectObject(projectHandle, program.ParentDirectory?.Path);
                if (projectObject == null)
                {
                    return false;
                }

                // The program's extension is stripped, so the object name is the bare file name.
                var programName = System.IO.Path.GetFileNameWithoutExtension(program.Name);
                CreateOrUpdateProgramObject(projectHandle, programName, projectObject.MetaObject.ObjectGuid, codeText, variablesText);
            }
            catch (AddObjectConstraintException)
            {
                return false;
            }
            catch (ObjectNameNotUniqueException2)
            {
                // A program name that collides with an existing object gives false.
                return false;
            }
            catch (System.Exception)
            {
                return false;
            }

            return true;
        }

        private static System.IO.Stream CreateCopy(System.IO.Stream original)
        {
            if (original == null)
            {
                return null;
            }

            // The original is rewound so its full content is copied whatever was read before, and
            // it is left at its end. A stream that cannot seek throws NotSupportedException, which
            // the callers turn into false.
            original.Seek(0, SeekOrigin.Begin);
            System.IO.Stream copiedStream = new MemoryStream();
            original.CopyTo(copiedStream);
            copiedStream.Seek(0, SeekOrigin.Begin);

            return copiedStream;
        }

        private static void CreateOrUpdateProjectVariablesObject(int projectHandle, Guid parentProjectObjectGuid, string variables)
        {
            // Guid.Empty from this lookup means the project has no variables object yet.
            Guid projectVariablesObjectGuid = FTLHelper.GetProjectVariablesObjectGuid(projectHandle, parentProjectObjectGuid);
            if (projectVariablesObjectGuid == Guid.Empty)
            {
                var projectVariablesObject = new FTLProjectVariablesObject()
                {
                    Variables = variables
                };
                // The new variables object gets a fresh guid and the default name, and is added
                // directly under the project object.
                APEnvironment.ObjectMgr.AddObject(projectHandle, parentProjectObjectGuid, Guid.NewGuid(), projectVariablesObject, FTLProjectVariablesObject.DefaultName, 0);
            }
            else if (projectVariablesObjectGuid != Guid.Empty)
            {
                // The variables text is changed through the modify helper's callback, which
                // returns the edited MetaObject.
                CoDeSysHelper.ModifyObject<IFTLProjectVariablesObject>(projectHandle, projectVariablesObjectGuid, projectVariablesObjectToModify =>
                {
                    projectVariablesObjectToModify.Variables = variables;

                    return projectVariablesObjectToModify.MetaObject;
                });
            }
        }

        private static void CreateOrUpdateRobotVariablesObject(int projectHandle, IMetaObjectStub robotObjectHandle, string variables)
        {
            if (robotObjectHandle == null)
            {
                return;
            }

            // The robot's variables object is the first child of that type under the robot node;
            // null means none exists yet.
            IMetaObjectStub robotVariablesObject = CoDeSysHelper.GetFirstChildOfType<IRobotVariablesObject>(projectHandle, robotObjectHandle.ObjectGuid);
            if (robotVariablesObject == null)
            {
                var newRobotVariablesObject = new RobotVariablesObject()
                {
                    RobotVariables = variables
                };
                APEnvironment.ObjectMgr.AddObject(projectHandle, robotObjectHandle.ObjectGuid, Guid.NewGuid(), newRobotVariablesObject, RobotVariablesObject.DefaultName, 0);
            }
            else
            {
                CoDeSysHelper.ModifyObject<RobotVariablesObject>(projectHandle, robotVariablesObject.ObjectGuid, robotVariablesObjectToModify =>
                {
                    robotVariablesObjectToModify.RobotVariables = variables;

                    return robotVariablesObjectToModify.MetaObject;
                });
            }
        }

        private static void CreateOrUpdateProgramObject(int projectHandle, string programName, Guid parentProjectObjectGuid, string code, string variables)
        {
            // The program is looked up by name under the project object; Guid.Empty means it must
            // be created.
            var programObjectGuid = FTLHelper.GetFTLProgramObjectGuid(projectHandle, programName, parentProjectObjectGuid);
            if (programObjectGuid != Guid.Empty)
            {
                CoDeSysHelper.ModifyObject<IFTLProgramObject>(projectHandle, programObjectGuid, programObjectToModify =>
                {
                    programObjectToModify.Statements = code;
                    programObjectToModify.Variables = variables;

                    return programObjectToModify.MetaObject;
                });
            }
            else
            {
                // New programs are created through the registered program factory. If the factory
                // is missing or does not return an FTLProgramObject, nothing is added and the
                // caller still reports true.
                var factory = APEnvironment.ObjectMgr.ObjectFactoryManager.GetFactory(new Guid(FTLProgramObjectFactory.ClassGuid));
                var newFTLProgram = factory?.Create() as FTLProgramObject;
                if (newFTLProgram == null)
                {
                    return;
                }

                newFTLProgram.Statements = code;
                newFTLProgram.Variables = variables;

                // The program gets a fresh guid and the stripped file name, so a later sync of the
                // same file finds and updates it by name.
                APEnvironment.ObjectMgr.AddObject(projectHandle, parentProjectObjectGuid, Guid.NewGuid(), newFTLProgram, programName, -1);
            }
        }
    }
}
