/*
 * Runs FTLTypesGenerator on the primary project as a command and reports the import outcome in
 * message boxes. ExecuteBatch checks for zero arguments and a primary project, then runs the
 * generator synchronously and receives its result paired with the empty-source flag in an
 * FTLTypesImport. Failures to load the wrapper library and temp-file failures become warnings,
 * while any other exception ends the command without a message.
 */
using System;
using System.Data;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using MessageBox = System.Windows.Forms.MessageBox;
using MessageBoxButtons = System.Windows.Forms.MessageBoxButtons;
using MessageBoxIcon = System.Windows.Forms.MessageBoxIcon;
using _3S.CoDeSys.Core.Commands;
using _3S.CoDeSys.Core.Components;
using _3S.CoDeSys.ObjectCommands;
using Zallevia.Robotics.Resources;

namespace Zallevia.Robotics.FTLTypes
{
    [TypeGuid(ClassGuid)]
    public class FTLTypesGenerationCommand : IStandardCommand
    {
        public const string ClassGuid = "{DFC2B1E7-3B81-4B92-A8AE-F42B861DE59B}";

        public Guid Category => new Guid("{40C4AB79-40C6-4b83-BA8E-94A81D2F4725}");

        public string Name => Resources.Resources.FTLTypeGenerationCommandName;

        public string Description => Resources.Resources.FTLTypeGenerationCommandName;

        public string ToolTipText => Resources.Resources.FTLTypeGenerationCommandToolTip;

        public Icon SmallIcon => Resources.Resources.ftl_project;

        public Icon LargeIcon => Resources.Resources.ftl_project;

        /// <summary>
        /// IsVisible(false) returns true, so the command is always enabled.
        /// </summary>
        public bool Enabled => IsVisible(false);

        public string[] BatchCommand => null;

        /// <summary>
        /// The generator keeps its error logger in a static field, so every command instance shares
        /// the same error queue.
        /// </summary>
        private FTLTypesGenerator _ftlTypesGenerator = new FTLTypesGenerator();

        public void AddedToUI()
        {
        }

        public string[] CreateBatchArguments() => new string[0];

        public void ExecuteBatch(string[] arguments)
        {
            if (arguments == null)
            {
                throw new ArgumentNullException(nameof(FTLTypesGenerationCommand) + @" arguments");
            }
            // Any argument fails here; the command takes exactly zero, which matches the empty
            // array CreateBatchArguments produces.
            if (arguments.Length != 0)
            {
                throw new BatchTooManyArgumentsException(new[] {nameof(FTLTypesGenerationCommand)}, arguments.Length, 0);
            }

            // This check sits before the try block, so its exception reaches the caller instead of
            // a message box.
            if (APEnvironment.Engine?.Projects?.PrimaryProject == null)
            {
                throw new Exception(Resources.Resources.Error_NoActiveApplicationFound_Message);
            }

            try
            {
                // GetResult rethrows the task's exception itself, so the specific catches below match.
                FTLTypesImport importResult = GenerateFTLTypesAsync(APEnvironment.Engine?.Projects?.PrimaryProject?.Handle ?? 0).GetAwaiter().GetResult();
                NativeXmlImportResult? result = importResult?.Result;
                // Example: an FTLTypes source that exists but is empty sets FTLTypesFileIsEmpty,
                // so unless the result is Error the command returns without showing any message.
                if (importResult.FTLTypesFileIsEmpty && result != NativeXmlImportResult.Error) {
                    return;
                }
                if (result.HasValue)
                {
                    switch (result.Value)
                    {
                        // The generator returns Canceled when it produced no content and logged no
                        // errors, so this case is reported as no changes.
                        case NativeXmlImportResult.Canceled:
                            MessageBox.Show(Resources.Resources.FTLTypesCreationNoChanges_Message, Resources.Resources.FTLTypesCreationSucceeded_Header, MessageBoxButtons.OK, MessageBoxIcon.Information);
                            break;
                        case NativeXmlImportResult.Ok:
                            MessageBox.Show(Resources.Resources.FTLTypesCreationSucceeded_Message, Resources.Resources.FTLTypesCreationSucceeded_Header, MessageBoxButtons.OK, MessageBoxIcon.Information);
                            break;
                        case NativeXmlImportResult.Skipped:
                            MessageBox.Show(Resources.Resources.FTLTypesCreationSkipped_Message, Resources.Resources.FTLTypesCreationSucceeded_Header, MessageBoxButtons.OK, MessageBoxIcon.Information);
                            break;
                        // Error covers both validation failures found by the generator and errors
                        // from the import service, and it is shown as a warning.
                        case NativeXmlImportResult.Error:
                            MessageBox.Show(Resources.Resources.FTLTypesCreationErrors_Message, Resources.Resources.FTLTypesCreationError_Header, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }
                else
                {
                    throw new ArgumentOutOfRangeException();
                }
            }
            catch (DllNotFoundException ex)
            {
                // A DllNotFoundException means a native library could not be located; all three
                // mapped failures share the validation-failed header.
                MessageBox.Show(Resources.Resources.Error_FailedToLoadFTLDLL_Message, 
                    Resources.Resources.Error_FTL_ValidationFailed_Message, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            catch (VersionNotFoundException ex)
            {
                MessageBox.Show(Resources.Resources.Error_FailedToLoadFTLDLLVersion_Message, 
                    Resources.Resources.Error_FTL_ValidationFailed_Message, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            catch (FileLoadException ex)
            {
                // The generator raises FileLoadException when creating, marking or writing the
                // temporary export file fails.
                MessageBox.Show(Resources.Resources.Error_FTL_TypesGeneration_FailedToWriteTmpFile_Message,
                    Resources.Resources.Error_FTL_ValidationFailed_Message,
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// With no await inside, the generator runs on the calling thread and the task is already
        /// complete when it is returned; any exception is stored in the task.
        /// </summary>
        private async Task<FTLTypesImport> GenerateFTLTypesAsync(int projectHandle)
        {
            bool isEmpty;
            return new FTLTypesImport(_ftlTypesGenerator.GenerateFTLTypes(projectHandle, out isEmpty), isEmpty);
        }

        public bool IsVisible(bool isContextMenu) => !isContextMenu;

        public void RemovedFromUI()
        {
        }
    }

    /// <summary>
    /// Pairs the import result with whether the FTLTypes source was present but empty, so the
    /// command can tell the two cases apart.
    /// </summary>
    internal class FTLTypesImport
    {
        public bool FTLTypesFileIsEmpty { get; }
        public NativeXmlImportResult Result { get; }

        public FTLTypesImport(NativeXmlImportResult result, bool ftlTypesIsEmpty)
        {
            this.Result = result;
            this.FTLTypesFileIsEmpty = ftlTypesIsEmpty;
        }
    }
}
