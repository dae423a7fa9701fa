/*
 * Wraps the standard Cut, Copy and Paste commands so that calls are passed through to the original
 * command, except GetEnabled, which reports them disabled while a robot object is selected. Each
 * subclass supplies only the original command's GUID through OriginalCommandGuid and carries its
 * own TypeGuid.
 */
using System;
using System.Drawing;
using _3S.CoDeSys.Core;
using _3S.CoDeSys.Core.Commands;
using _3S.CoDeSys.Core.Components;
using Zallevia.Robotics.Helper;

namespace Zallevia.Robotics.Robot.CustomizedCommands
{
    public class CustomizedRobotCommandBase : ICustomizedStandardCommand
    {
        /// <summary>
        /// Subclasses override this to name which standard command they customize.
        /// </summary>
        public virtual Guid OriginalCommandGuid { get; }

        public void AddedToUI(ICommand originalCommand)
        {
            originalCommand.AddedToUI();
        }

        public void RemovedFromUI(ICommand originalCommand)
        {
            originalCommand.RemovedFromUI();
        }

        public Guid GetCategory(ICommand originalCommand) { return originalCommand.Category; }

        public string GetName(ICommand originalCommand) { return originalCommand.Name; }

        public string GetDescription(ICommand originalCommand) { return originalCommand.Description; }

        public string GetToolTipText(ICommand originalCommand) { return originalCommand.ToolTipText; }

        public Icon GetSmallIcon(ICommand originalCommand) { return originalCommand.SmallIcon; }

        public Icon GetLargeIcon(ICommand originalCommand) { return originalCommand.LargeIcon; }

        public bool GetEnabled(ICommand originalCommand)
        {
            // Checked first, so a robot selection disables the command without reading the
            // original's Enabled.
            if (CoDeSysHelper.IsRobotObjectSelected())
                return false;

            var enabled = false;
            // An exception from the original's Enabled getter is swallowed and treated as
            // disabled.
            try
            {
                enabled = originalCommand.Enabled;
            }
            catch (Exception)
            {
                // ignored
            }

            return enabled;
        }

        public bool IsVisible(bool bContextMenu, ICommand originalCommand)
        { return originalCommand.IsVisible(bContextMenu); }

        public string[] GetBatchCommand(ICommand originalCommand) { return originalCommand.BatchCommand; }

        public void ExecuteBatch(string[] arguments, ICommand originalCommand)
        { originalCommand.ExecuteBatch(arguments); }

        public string[] CreateBatchArguments(bool bInvokedByContextMenu, IStandardCommand originalCommand)
        {
            // Uses the context-menu-aware overload when the original implements IStandardCommand2;
            // otherwise the flag is dropped and the parameterless form is called.
            var command = originalCommand as IStandardCommand2;
            return command != null
                ? command.CreateBatchArguments(bInvokedByContextMenu)
                : originalCommand.CreateBatchArguments();
        }
    }

    /// <summary>
    /// Each TypeGuid identifies the customizing class itself, separate from the GUID of the command
    /// it wraps.
    /// </summary>
    [TypeGuid("{120EDB02-4B7D-41E7-B9CD-6F30C12812DF}")]
    public class CustomizedCutCommand : CustomizedRobotCommandBase
    { public override Guid OriginalCommandGuid { get; } = Common.GUID_EDITCUT;
    }

    [TypeGuid("{640BF910-E5F5-43C5-9514-8C27D7857DFB}")]
    public class CustomizedCopyCommand : CustomizedRobotCommandBase
    { public override Guid OriginalCommandGuid { get; } = Common.GUID_EDITCOPY;
    }

    [TypeGuid("{8193879A-A6EC-46B0-A3A2-30A1F6D60194}")]
    public class CustomizedPasteCommand : CustomizedRobotCommandBase
    { public override Guid OriginalCommandGuid { get; } = Common.GUID_EDITPASTE;
    }
}
