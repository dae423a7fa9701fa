/*
 * Opens the FTL sync view for the primary project, either for the whole project or for one
 * selected node. A subcommand index becomes a batch argument string through
 * CreateBatchArguments(int). ExecuteBatch reads that string and stores the mode in the shared
 * static FTLSyncHelper.CurrentSyncCommandType. It then works out which node to compare from a
 * single selection and hands the project handle, node guid and CompareMode to the sync view
 * service. IsVisible decides both context-menu visibility and Enabled: outside a context menu it
 * returns true, and inside one it needs exactly one selected node of a valid FTL type.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Zallevia.Robotics.FTLSync;
using Zallevia.Robotics.FTLSync.Model;
using Zallevia.Robotics.FTLSync.Services;
using Zallevia.Robotics.Resources;
using Zallevia.Theme;
using _3S.CoDeSys.Core;
using _3S.CoDeSys.Core.Commands;
using _3S.CoDeSys.Core.Components;
using _3S.CoDeSys.Core.Objects;
using CoDeSysHelper = Zallevia.Robotics.Helper.CoDeSysHelper;

namespace Zallevia.Robotics.FTLSync
{
    [TypeGuid(FTLSyncDialogCommand.ClassGuid)]
    public class FTLSyncDialogCommand : IListCommand
    {
        public const string ClassGuid = "{3F56E40F-A32E-493A-BC9E-E71250EA2CC7}";

        /// <summary>
        /// The order here matters: index 0 is the full sync and index 1 the selected-object sync,
        /// matching the cases in CreateBatchArguments(int).
        /// </summary>
        public string[] Subcommands { get; } = new string[]
        {
            Resources.Resources.FTLSync_Full_Command_Text,
            Resources.Resources.FTLSync_SelectedObject_Command_Text
        };

        public Guid Category => new Guid("{40C4AB79-40C6-4b83-BA8E-94A81D2F4725}");
        public string Name => Resources.Resources.FTLProjectSyncCommandName;
        public string Description => Resources.Resources.FTLProjectSyncCommandName;
        public string ToolTipText => Resources.Resources.FTLProjectSyncCommandToolTip;
        public Icon SmallIcon => Resources.Resources.ftl_project;
        public Icon LargeIcon => Resources.Resources.ftl_project;
        /// <summary>
        /// IsVisible(false) returns true without looking at the project, so the command stays
        /// enabled when no project is open; ExecuteBatch then throws at the primary-project check.
        /// </summary>
        public bool Enabled => IsVisible(false);
        public string[] BatchCommand => null;

        public void AddedToUI()
        {
        }

        public string[] CreateBatchArguments()
        {
            // This yields one empty argument, which passes the length checks; because "" is not
            // the selected-object string, it runs a full sync.
            return new[] { "" };
        }

        public void ExecuteBatch(string[] arguments)
        {
            if (arguments == null)
            {
                throw new ArgumentNullException("FTLSyncDialogCommand arguments");
            }

            // Exactly one argument is accepted: the sync type string.
            if (arguments.Length < 1)
            {
                throw new BatchTooFewArgumentsException(new[] { "FTLSyncDialogCommand" }, arguments.Length, 1);
            }

            if (arguments.Length > 1)
            {
                throw new BatchTooManyArgumentsException(new[] { "FTLSyncDialogCommand" }, arguments.Length, 1);
            }

            if (APEnvironment.Engine?.Projects?.PrimaryProject == null)
            {
                throw new Exception(Resources.Resources.Error_NoActiveApplicationFound_Message);
            }

            IProject project = APEnvironment.Engine?.Projects?.PrimaryProject;
            var nodeGuid = Guid.Empty;

            // Only the exact SelectedObject string selects that mode; "Full", "" or any other
            // value falls back to Full. The static is set before the view opens, so anything that
            // reads CurrentSyncCommandType sees this run's mode.
            bool isSelectedObjectSync = arguments[0] == FTLSyncHelper.SyncCommandTypes.SelectedObject;
            FTLSyncHelper.CurrentSyncCommandType = isSelectedObjectSync ? FTLSyncHelper.SyncCommandTypes.SelectedObject : FTLSyncHelper.SyncCommandTypes.Full;

            if (isSelectedObjectSync && project != null)
            {
                // With no selection or several selected nodes, nodeGuid stays Guid.Empty and the
                // view still opens in SelectedObject mode.
                if (project.SelectedSVNodes?.Length == 1)
                {
                    var selectedMetaObject = CoDeSysHelper.GetSingleSelectedNodeMos(project);
                    if (selectedMetaObject == null)
                    {
                        // If the single selection cannot be resolved to an object, the method
                        // returns without opening the view.
                        return;
                    }

                    if (Helper.FTLHelper.IsValidFTLType(selectedMetaObject.ObjectType))
                    {
                        // A robot container leaves nodeGuid empty. A project container is replaced
                        // by its parent. Any other valid FTL type uses its own guid.
                        if (!typeof(IRobotContainerObject).IsAssignableFrom(selectedMetaObject.ObjectType))
                        {
                            if (typeof(IFTLProjectContainerObject).IsAssignableFrom(selectedMetaObject.ObjectType))
                            {
                                nodeGuid = selectedMetaObject.ParentObjectGuid; //We want the robot object not the container object for compare to start correctly
                            }
                            else
                            {
                                nodeGuid = selectedMetaObject.ObjectGuid;
                            }
                        }
                    }
                    else
                    {
                        // A selected object that is not a valid FTL type aborts the command with
                        // an error naming that object.
                        throw new ArgumentException(string.Format(Resources.Resources.Error_FTL_FailedToSyncObjectType, selectedMetaObject.Name));
                    }
                }
            }

            // The compare mode is read back from the static that was just set, so it always
            // matches isSelectedObjectSync.
            APEnvironment.SyncViewService.ShowSyncView(project.Handle, nodeGuid, FTLSyncHelper.CurrentSyncCommandType == FTLSyncHelper.SyncCommandTypes.SelectedObject ? CompareMode.SelectedObject : CompareMode.Full);
        }

        public bool IsVisible(bool isContextMenu)
        {
            IProject project = APEnvironment.Engine?.Projects?.PrimaryProject;

            if (isContextMenu)
            {
                if (project != null)
                {
                    if (project.SelectedSVNodes?.Length == 1)
                    {
                        // If the selected node cannot be resolved, a null type is passed to the
                        // FTL type check.
                        return Helper.FTLHelper.IsValidFTLType(CoDeSysHelper.GetSingleSelectedNodeMos(project)?.ObjectType);
                    }
                }

                return false;
            }

            return true;
        }

        public void RemovedFromUI()
        {
        }

        /// <summary>
        /// Index 1 maps to SelectedObject; index 0 and any unknown index map to Full.
        /// </summary>
        public string[] CreateBatchArguments(int nIndex)
        {
            switch (nIndex)
            {
                case 0:
                    return new[] { FTLSyncHelper.SyncCommandTypes.Full };
                case 1:
                    return new[] { FTLSyncHelper.SyncCommandTypes.SelectedObject };
                default:
                    return new[] { FTLSyncHelper.SyncCommandTypes.Full };
            }
        }
    }
}
