/*
 * Exposes FTL validation as a CODESYS list command with two subcommands, full validation and
 * validation of the selected object. In batch mode exactly one argument is accepted and a primary
 * project must be open. A validator that suppresses error messages is then created on first use
 * and reused by later runs. Visibility depends on where the command appears: outside context menus
 * it is always shown, while in a context menu it appears only when exactly one selected node has a
 * valid FTL type.
 */
using System;
using System.Drawing;
using Zallevia.Robotics.Helper;
using Zallevia.Robotics.Resources;
using _3S.CoDeSys.Core;
using _3S.CoDeSys.Core.Commands;
using _3S.CoDeSys.Core.Components;

namespace Zallevia.Robotics.FTLValidation
{
    [TypeGuid(ClassGuid)]
    public class FTLValidationCommand : IListCommand
    {
        private FTLValidator _ftlValidator;
        public const string ClassGuid = "{703E819C-2089-4A97-9E86-C438BC93DBD8}";

        public Guid Category => new Guid
            (
                "{40C4AB79-40C6-4b83-BA8E-94A81D2F4725}"
            );

        public string Name => Resources.Resources.FTLValidationCommandName;
        public string Description => Resources.Resources.FTLValidationCommandName;
        public string ToolTipText => Resources.Resources.FTLValidationCommandToolTip;
        public Icon SmallIcon => Resources.Resources.ftl_project;
        public Icon LargeIcon => Resources.Resources.ftl_project;
        /// <summary>
        /// IsVisible(false) always returns true, so the command is always enabled.
        /// </summary>
        public bool Enabled => IsVisible(isContextMenu: false);
        public string[] BatchCommand => null;

        public void AddedToUI()
        {}

        public string[] CreateBatchArguments(int nIndex)
        {
            // Maps a subcommand index to its batch argument. Index 0 gives full validation and
            // index 1 gives the selected object. Any other index, including a negative one, falls
            // back to full validation.
            switch (nIndex)
            {
                case 0: return new string[] { ValidationCommandTypes.Full };
                case 1: return new string[] { ValidationCommandTypes.SelectedObject };
                default:
                    return new string[] { ValidationCommandTypes.Full };
            }
        }

        public void ExecuteBatch(string[] arguments)
        {
            if (arguments == null)
            {
                throw new ArgumentNullException($"{nameof(FTLValidationCommand)} arguments");
            }
            // Together with the next check, this enforces exactly one argument; for example, two
            // arguments raise BatchTooManyArgumentsException with count 2 and limit 1.
            if (arguments.Length < 1)
            {
                throw new BatchTooFewArgumentsException(new string[] { $"{nameof(FTLValidationCommand)}" }, arguments.Length, 1);
            }
            if(arguments.Length > 1)
            {
                throw new BatchTooManyArgumentsException(new string[] { $"{nameof(FTLValidationCommand)}" }, arguments.Length, 1);
            }

            // Checked before the validator is created, so no validator is built when no project is
            // open.
            if (APEnvironment.Engine?.Projects?.PrimaryProject == null)
            {
                throw new Exception($"{Resources.Resources.Error_NoActiveApplicationFound_Message}");
            }

            // The validator is kept in a field, so later batch runs on this command instance reuse
            // the same object.
            if (_ftlValidator == null)
            {
                _ftlValidator = new FTLValidator(showErrorMessages: false);
            }

            _ftlValidator?.ExecuteValidationCommandAsync(arguments, returnErrorMessages: false);
        }

        public bool IsVisible(bool isContextMenu)
        {
            var projects = APEnvironment.Engine?.Projects;
            var primaryProject = projects?.PrimaryProject;

            if (isContextMenu)
            {
                //display in context menu only if a valid FTL node is selected
                if (primaryProject != null)
                {
                    var selectedNodes = primaryProject.SelectedSVNodes;

                    // Zero or several selected nodes hide the command. The single-node lookup runs
                    // only once exactly one node is selected.
                    if (selectedNodes?.Length == 1)
                    {
                        var singleSelectedNode = CoDeSysHelper.GetSingleSelectedNodeMos(primaryProject);
                        return FTLHelper.IsValidFTLType(singleSelectedNode?.ObjectType);
                    }
                }

                return false;
            }

            //display in project tree if project open
            return true;
        }
     
        public void RemovedFromUI()
        {}

        /// <summary>
        /// Batch argument strings, produced by CreateBatchArguments in the same order as the
        /// Subcommands texts.
        /// </summary>
        internal static class ValidationCommandTypes
        {
            public const string Full = "Full";
            public const string SelectedObject = "Selected Object";
        }

        /// <summary>
        /// Display texts at positions 0 and 1, matching the indexes handled by
        /// CreateBatchArguments.
        /// </summary>
        public string[] Subcommands { get; } = new string[] {
            Resources.Resources.FTLSync_Full_Command_Text,
            Resources.Resources.FTLSync_SelectedObject_Command_Text };
    }
}
