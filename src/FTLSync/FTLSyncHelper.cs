using System;
using System.Collections.Generic;
using Zallevia.Robotics.FTLFileSystem;
using Zallevia.Robotics.FTLProject;
using Zallevia.Robotics.FTLProgram;
using Zallevia.Robotics.FTLSync.Model;
using Zallevia.Robotics.Robot.RobotVariables;
using Zallevia.Robotics.Robot.RobotObjectHandle;
using Zallevia.Robotics.Helper;

namespace Zallevia.Robotics.FTLSync
{
    /// <summary>
    /// Helper class for FTL Synchronization that contains static constants and helper methods.
    /// </summary>
    public static class FTLSyncHelper
    {
        /// <summary>
        /// Severity of a message shown during synchronization; the values are kept in rising order
        /// of severity.
        /// </summary>
        public enum SyncMessageType
        {
            Info,
            Warning,
            Error
        }

        /// <summary>
        /// The strings double as batch arguments, so ExecuteBatch compares against them verbatim
        /// and renaming one changes what a stored batch call selects.
        /// </summary>
        public static class SyncCommandTypes
        {
            public const string Full = "Full";
            public const string SelectedObject = "Selected Object";
        }

        /// <summary>
        /// Process-wide state shared by all projects; ExecuteBatch overwrites it on every run, so
        /// it reflects only the most recent sync command.
        /// </summary>
        public static string CurrentSyncCommandType = SyncCommandTypes.SelectedObject;

        /// <summary>
        /// Attempts to get an <see cref="IFTLProjectObject"/> with the given path from the CoDeSys project.
        /// </summary>
        /// <param name="projectHandle">A handle to the CoDeSys project.</param>
        /// <param name="ftlProject">The <see cref="FTLProject"/> to find the relevant <see cref="IFTLProjectObject"/> for.</param>
        /// <returns>The relevant <see cref="IFTLProjectObject"/> for the current <see cref="FTLProject"/>.</returns>
        internal static IFTLProjectObject GetProjectObject(int projectHandle, FTLFileSystem.FTLProject ftlProject)
        {
            return GetProjectObject(projectHandle, ftlProject.Path);
        }

        /// <summary>
        /// Attempts to get an <see cref="IFTLProjectObject"/> with the given path from the CoDeSys project.
        /// </summary>
        /// <param name="projectHandle">A handle to the CoDeSys project.</param>
        /// <param name="projectPath">The <see cref="FTLFileSystem.FTLProject.Path"/> to find the relevant <see cref="IFTLProjectObject"/>.</param>
        /// <returns>The relevant <see cref="IFTLProjectObject"/> for the current <see cref="FTLProject"/>.</returns>
        internal static IFTLProjectObject GetProjectObject(int projectHandle, string projectPath)
        {
            // A null result means no container was found, so there is no project to match and the
            // caller gets null.
            IEnumerable<IFTLProjectContainerObject> projectContainers = FTLHelper.GetFTLProjectContainerObjects(projectHandle);
            if (projectContainers == null)
            {
                return null;
            }

            foreach (IFTLProjectContainerObject projectContainer in projectContainers)
            {
                IEnumerable<IFTLProjectObject> ftlProjects = FTLHelper.GetFTLProjectObjects(projectHandle, projectContainer);
                foreach (IFTLProjectObject ftlProject in ftlProjects)
                {
                    /* Get Robot node. */
                    var robotObjectHandle = CoDeSysHelper.GetFirstParentOfType<IRobotObjectHandle>(projectHandle, ftlProject.MetaObject.ObjectGuid);

                    /* Get Application node. */
                    Guid applicationObjectGuid = CoDeSysHelper.GetFirstParentOfType<_3S.CoDeSys.ApplicationObject.IApplicationObject>(projectHandle, robotObjectHandle?.ObjectGuid ?? Guid.Empty)?.ObjectGuid ?? Guid.Empty;
                    /* Check if both nodes are from the currently active application. */
                    Guid activeApplicationGuid = CoDeSysHelper.GetActiveApplicationGuid(ref projectHandle);

                    // Only projects under a robot in the active application count, so identical
                    // names under other applications never match.
                    if (robotObjectHandle == null || applicationObjectGuid != activeApplicationGuid)
                    {
                        continue;
                    }

                    string localPath = CreateLocalFTLProjectPath(robotObjectHandle.Name, ftlProject);
                    // Ordinal, case-sensitive match against the path built from the robot name, so
                    // the caller must produce paths through CreateLocalFTLProjectPath or
                    // CreatePath.
                    if (projectPath.Equals(localPath))
                    {
                        return ftlProject;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Constructs the Path of a FTL project.
        /// </summary>
        /// <param name="robotName">Name of the associated robot.</param>
        /// <param name="projectObject">The <see cref="IFTLProjectObject" /> to extract the name from.</param>
        /// <returns>Path of the given FTL project.</returns>
        internal static string CreateLocalFTLProjectPath(string robotName, IFTLProjectObject projectObject)
        {
            // The path is PLC_LOGIC_PLACEHOLDER/robot/ftl/<name>.tt, so a project named Weld under
            // robot R1 gives ".../R1/ftl/Weld.tt".
            return FTLFileBase.CreatePath(FTLFileBase.PLC_LOGIC_PLACEHOLDER, robotName, FTLFileBase.FTL_FOLDERNAME, projectObject.MetaObject.Name + FTLFileBase.PROJECT_DIRECTORY_EXTENSION);
        }

        /// <summary>
        /// Constructs the path to the variableFile associated with the given robot
        /// </summary>
        /// <param name="robotName"></param>
        /// <returns></returns>
        public static string CreateLocalRobotVariablesPath(string robotName)
        {
            // Every robot shares the fixed file name _globalvars.tid beside its projects in the
            // robot's ftl folder.
            return FTLFileBase.CreatePath(FTLFileBase.PLC_LOGIC_PLACEHOLDER, robotName, FTLFileBase.FTL_FOLDERNAME, FTLFileBase.ROBOT_VARIABLES_FILENAME);
        }

        /// <summary>
        /// Set the <see cref="CompareMode"/> for a given <see cref="FTLCompareItemBase"/> and any of its child items to <see cref="CompareMode.Full"/>.
        /// </summary>
        /// <param name="compareItem">The item to prepare for content reload.</param>
        internal static void PrepareCompareItemForContentReload(FTLCompareItemBase compareItem)
        {
            // Only project items have children; every other item type is switched alone and
            // returns here.
            compareItem.CompareMode = CompareMode.Full;

            if (!(compareItem is FTLProjectCompareItem projectItem))
                return;

            // A project item's variables and programs are reset too, so reloading a project also
            // reloads all its content.
            if (projectItem.ProjectVariablesCompareItem != null)
                projectItem.ProjectVariablesCompareItem.CompareMode = CompareMode.Full;
            foreach (FTLProgramCompareItem programItem in projectItem.ProgramCompareItems)
            {
                programItem.CompareMode = CompareMode.Full;
            }
        }
    }
}
