/*
 * Validates the FTL sources of the active application by passing API sources, robot variables,
 * project variables and program texts to a native wrapper adapter. The wrapper's logged errors are
 * turned into IFTLValidationResult entries and into validation messages stored on the affected
 * objects. ExecuteValidationCommandAsync is the command entry: it picks a whole-application or a
 * selected-object run, calls ValidateAsync, and then either returns FTLSyncMessages or shows
 * message boxes. ValidateAsync runs its stages in a fixed order (API files, FTLGvl, FTLTypes, then
 * each FTL project) and can stop early at the stage that matches the selected object. Every
 * wrapper call clears the shared _errorLogger queue first, so each interpretation must read that
 * queue right after the wrapper call whose errors it reports.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Resources;
using System.Runtime.ExceptionServices;
using System.Security;
using System.Security.Permissions;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using MessageBox = System.Windows.Forms.MessageBox;
using MessageBoxButtons = System.Windows.Forms.MessageBoxButtons;
using MessageBoxIcon = System.Windows.Forms.MessageBoxIcon;
using _3S.CoDeSys.Core;
using _3S.CoDeSys.Core.Messages;
using _3S.CoDeSys.Core.Objects;
using CSharpWrapperZalleviaTeachLanguage;
using Zallevia.Robotics.CSWrapperInterfaces;
using Zallevia.Robotics.FTLFileSystem;
using Zallevia.Robotics.FTLFileSystem.Comparer;
using Zallevia.Robotics.FTLProject;
using Zallevia.Robotics.FTLSync;
using Zallevia.Robotics.FTLSync.UI;
using Zallevia.Robotics.FTLTypes;
using Zallevia.Robotics.FTLTypes.Interface;
using Zallevia.Robotics.FTLValidation.Interface;
using Zallevia.Robotics.Helper;
using Zallevia.Robotics.Messages;
using Zallevia.Robotics.Robot;
using Zallevia.Robotics.Robot.FtlGvl;
using Zallevia.Robotics.Robot.RobotObjectHandle;
using Zallevia.Robotics.Robot.RobotVariables;
using Zallevia.Robotics.Resources;

namespace Zallevia.Robotics.FTLValidation
{
        public class FTLValidator : IFTLValidator
        {
            /// <summary>
            /// Stage at which ValidateAsync stops, chosen from the type of the selected object. The
            /// values are powers of two, but the shown code only compares them with == and never
            /// combines them.
            /// </summary>
            public enum FTLValidationDepth
            {
                /// <summary>
                /// Default used when no object is selected or the selected type matches no case, so
                /// the full run takes place.
                /// </summary>
                None = 0,
                FTLGvl = 1,
                FTLTypes = 2,
                /// <summary>
                /// ValidateAsync sets this for a selected robot container but never tests it, so
                /// such a selection runs the full pass just like None.
                /// </summary>
                ZalleviaRobotics = 4,
                Robot = 8,
                RobotVariables = 0x10,
                ProjectContainer = 0x20,
                Project = 0x40,
                Program = 0x80
            }

            /// <summary>
            /// Its ErrorQueue is filled by the wrapper's logging callback during
            /// ValidateUsingCSharpWrapper. It is cleared before each wrapper call and again when a
            /// run ends, so it only ever holds the entries of the most recent call.
            /// </summary>
            private ErrorLogger _errorLogger;

            /// <summary>
            /// API sources passed to every wrapper call. They are loaded in the constructor and
            /// loaded again at the start of each ValidateAsync run.
            /// </summary>
            private List<api> _apiSources = new List<api>();

            /// <summary>
            /// Maps the wrapper's integer token types to display text. GetAdditionalDebugInfos uses
            /// it for expected-token and got-token hints.
            /// </summary>
            private MapTokenTypes _mapTokenTypes;

            /// <summary>
            /// The showErrorMessages flag is passed on to ApiHelper.GetApiSources when the initial
            /// sources are loaded.
            /// </summary>
            public FTLValidator(bool showErrorMessages = true)
            {
                _errorLogger = new ErrorLogger();
                _mapTokenTypes = MapTokenTypes.getInstance();
                // The API sources are loaded once here, and loaded again at the start of each run.
                _apiSources = ApiHelper.GetApiSources(showErrorMessages);
            }

        /// <summary>
        /// With returnErrorMessages true, all outcomes come back as FTLSyncMessages and no dialog
        /// is shown. With false, outcomes are shown in message boxes and the returned list is
        /// empty. The flag is passed to ValidateAsync inverted, as showErrorMessages. An empty
        /// arguments array raises an exception that the general catch reports as a failed
        /// validation.
        /// </summary>
        internal async Task<List<FTLSyncMessage>> ExecuteValidationCommandAsync(string[] arguments, bool returnErrorMessages = false)
        {
            List<FTLSyncMessage> validationResult = new List<FTLSyncMessage>();
            try
            {
                IProject primaryProject = APEnvironment.Engine?.Projects?.PrimaryProject;
                bool isSelectedObjectCall = arguments[0] == FTLValidationCommand.ValidationCommandTypes.SelectedObject;
                List<IFTLValidationResult> FTLValidationResultList = new List<IFTLValidationResult>();
                // The selected-object path needs exactly one selected node. A selected-object call
                // with zero or several nodes falls through to the whole-application validation
                // below.
                if (isSelectedObjectCall && primaryProject != null && primaryProject.SelectedSVNodes?.Length == 1)
                {
                    IMetaObjectStub selectedMos = CoDeSysHelper.GetSingleSelectedNodeMos(primaryProject);
                    // This early return still passes through the finally block, so the precompile
                    // warnings are cleared even here.
                    if (selectedMos == null)
                        return validationResult;
                    // Only object types that FTLHelper accepts are validated by their Guid. In
                    // message mode any other type yields one error message, and the success
                    // message below is then skipped because the list is no longer empty. In dialog
                    // mode the ArgumentException is shown by the general catch through ex.Message.
                    if (FTLHelper.IsValidFTLType(selectedMos.ObjectType))
                    {
                        FTLValidationResultList = await ValidateAsync(selectedMos.ObjectGuid, !returnErrorMessages);
                    }
                    else
                    {
                        if (returnErrorMessages)
                            validationResult.Add(new FTLSyncMessage(false, FTLSyncHelper.SyncMessageType.Error, selectedMos.ObjectType, string.Format(Resources.Resources.Error_FTL_FailedToValidateObjectType, selectedMos.Name)));
                        else
                            throw new ArgumentException(string.Format(Resources.Resources.Error_FTL_FailedToValidateObjectType, selectedMos.Name));
                    }
                }
                else
                {
                    // Whole-application run: the default Guid makes ValidateAsync use
                    // FTLValidationDepth.None.
                    FTLValidationResultList = await ValidateAsync(showErrorMessages: !returnErrorMessages);
                }
                // Valid results are dropped here, and only invalid ones become error messages.
                foreach (IFTLValidationResult ftlValidationResult in FTLValidationResultList)
                {
                    if (!ftlValidationResult.IsValid)
                    {
                        if (returnErrorMessages)
                            validationResult.Add(new FTLSyncMessage(false, FTLSyncHelper.SyncMessageType.Error, ftlValidationResult.ObjectType, ftlValidationResult.ErrorMessage));
                    }
                }
                // In message mode the success info is appended only when no error was listed.
                if (returnErrorMessages && validationResult.Count == 0)
                    validationResult.Add(new FTLSyncMessage(true, FTLSyncHelper.SyncMessageType.Info, null, Resources.Resources.Error_FTL_ValidationSucceeded_Message));
                else if (!returnErrorMessages)
                {
                    // All is true on an empty list, so a run that returns no results also shows
                    // the success box. When not all results are valid, the else branch always
                    // applies and shows only the first invalid result's message.
                    if (FTLValidationResultList.All(r => r.IsValid))
                    {
                        MessageBox.Show(Resources.Resources.Error_FTL_ValidationSucceeded_Message, Resources.Resources.Error_FTL_ValidationSucceeded_Header, MessageBoxButtons.OK, MessageBoxIcon.Information);
                        // After a successful run, leftover messages of the FTL validation category
                        // are removed from the message storage.
                        SystemInstances.MessageStorage.ClearMessages(FTLValidationMessageCategory.Instance);
                    }
                    else if (FTLValidationResultList.Any(r => !r.IsValid))
                    {
                        MessageBox.Show(FTLValidationResultList.FirstOrDefault(r => !r.IsValid).ErrorMessage, Resources.Resources.Error_FTL_ValidationFailed_Message, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                }
            }
            catch (DllNotFoundException)
            {
                if (returnErrorMessages)
                    validationResult.Add(new FTLSyncMessage(false, FTLSyncHelper.SyncMessageType.Error, null, Resources.Resources.Error_FailedToLoadFTLDLL_Message));
                else
                    MessageBox.Show(Resources.Resources.Error_FailedToLoadFTLDLL_Message, Resources.Resources.Error_FTL_ValidationFailed_Message, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            catch (VersionNotFoundException)
            {
                // VersionNotFoundException comes from System.Data. Here it is mapped to the text
                // about a wrong library version.
                if (returnErrorMessages)
                    validationResult.Add(new FTLSyncMessage(false, FTLSyncHelper.SyncMessageType.Error, null, Resources.Resources.Error_FailedToLoadFTLDLLVersion_Message));
                else
                    MessageBox.Show(Resources.Resources.Error_FailedToLoadFTLDLLVersion_Message, Resources.Resources.Error_FTL_ValidationFailed_Message, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            catch (Exception ex)
            {
                // In message mode the exception text is replaced by the generic failure text. Only
                // dialog mode shows ex.Message.
                if (returnErrorMessages)
                    validationResult.Add(new FTLSyncMessage(false, FTLSyncHelper.SyncMessageType.Error, null, Resources.Resources.Error_FTL_ValidationFailed_Message));
                else
                    MessageBox.Show(ex.Message, Resources.Resources.Error_FTL_ValidationFailed_Message, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            finally
            {
                // Runs on every exit path, including the early return for a missing selection and
                // all caught exceptions.
                FTLHelper.ClearFTLWarningsFromPrecompile();
            }
            return validationResult;
        }

        /// <summary>
        /// Passing the default Guid validates the whole active application. Cancellation is checked
        /// before starting, after FTLGvl, after FTLTypes, and at the start of each project. A
        /// cancelled run returns a single invalid cancellation result, not the results gathered so
        /// far.
        /// </summary>
        public async Task<List<IFTLValidationResult>> ValidateAsync(Guid selectedObjectGuid = default(Guid), bool showErrorMessages = true, CancellationToken ct=default(CancellationToken))
        {
            if (ct.IsCancellationRequested)
                return new List<IFTLValidationResult>()
                {
                    CreateCancellationRequestedResult(new FTLValidationResult())
                };
            // Filled through ref by GetActiveApplicationGuid, and then used for all object lookups
            // in this run.
            int projectHandle = 0;
            Guid activeApplictionGuid = CoDeSysHelper.GetActiveApplicationGuid(ref projectHandle);

            IObject activeApplication = APEnvironment.ObjectMgr?.GetObjectToRead(projectHandle, activeApplictionGuid)?.Object;
            // A missing active application ends the run with an exception.
            // ExecuteValidationCommandAsync turns that into the failure message or dialog.
            if (activeApplication == null)
            {
                throw new Exception(Resources.Resources.Error_NoActiveApplication_Message);
            }

            // Clears errors left by an earlier run. The message storage is only touched when
            // SystemInstances reports it as available.
            _errorLogger.ErrorQueue.Clear();

            if (SystemInstances.IsMessageStorageAvailable)
            {
                SystemInstances.MessageStorage.ClearMessages(FTLValidationMessageCategory.Instance);
            }

            List<IFTLValidationResult> interpretedValidationResults = new List<IFTLValidationResult>();
            FTLValidationDepth validationDepth = FTLValidationDepth.None;
            // The checks run in a fixed order and the first interface the selected type implements
            // wins. A type that matches none of them leaves the depth at None, which means a full
            // run.
            if (selectedObjectGuid != default(Guid))
            {
                Type selectedType = APEnvironment.ObjectMgr.GetMetaObjectStub(projectHandle, selectedObjectGuid).ObjectType;
                if (typeof(IFTLGlobalVarList).IsAssignableFrom(selectedType))
                {
                    validationDepth = FTLValidationDepth.FTLGvl;
                }
                else if (typeof(IFTLTypes).IsAssignableFrom(selectedType))
                {
                    validationDepth = FTLValidationDepth.FTLTypes;
                }
                else if (typeof(IRobotVariablesObject).IsAssignableFrom(selectedType))
                {
                    validationDepth = FTLValidationDepth.RobotVariables;
                }
                else if (typeof(IRobotContainerObject).IsAssignableFrom(selectedType))
                {
                    validationDepth = FTLValidationDepth.ZalleviaRobotics;
                }
                else if (typeof(IRobotObjectHandle).IsAssignableFrom(selectedType))
                {
                    validationDepth = FTLValidationDepth.Robot;
                }
                else if (typeof(IFTLProjectContainerObject).IsAssignableFrom(selectedType))
                {
                    validationDepth = FTLValidationDepth.ProjectContainer;
                }
                else if (typeof(IFTLProjectObject).IsAssignableFrom(selectedType))
                {
                    validationDepth = FTLValidationDepth.Project;
                }
                else if (typeof(IFTLProgramObject).IsAssignableFrom(selectedType))
                {
                    validationDepth = FTLValidationDepth.Program;
                }
            }
            // The API sources, which hold the FTLTypes and FTLGvl texts, are read again at the
            // start of each run, so every pass checks the current texts.
            _apiSources = ApiHelper.GetApiSources(showErrorMessages);
            // API files are validated before FTLGvl because the later stages depend on those
            // sources being readable.
            await ValidateApiFilesAsync(interpretedValidationResults);
            await ValidateFTLGvlAsync(projectHandle, activeApplictionGuid, interpretedValidationResults);

            if (ct.IsCancellationRequested)
                return new List<IFTLValidationResult>()
                {
                    CreateCancellationRequestedResult(new FTLValidationResult())
                };
           
            // These early returns skip the Distinct step at the end of the method, so duplicate
            // results are not removed on these paths.
            if (validationDepth == FTLValidationDepth.FTLGvl)
            {
                _errorLogger.ErrorQueue.Clear();
                return interpretedValidationResults;
            }

            await ValidateFTLTypesAsync(projectHandle, activeApplictionGuid, interpretedValidationResults);

            if (ct.IsCancellationRequested)
                return new List<IFTLValidationResult>()
                {
                    CreateCancellationRequestedResult(new FTLValidationResult())
                };

            if (validationDepth == FTLValidationDepth.FTLTypes)
            {
                _errorLogger.ErrorQueue.Clear();
                return interpretedValidationResults;
            }

            // Robot objects are looked up under the active application. Their robot variables
            // objects are the pool that each project later filters down to its own robot.
            IMetaObjectStub activeApplicationMos = APEnvironment.ObjectMgr?.GetMetaObjectStub(projectHandle, activeApplictionGuid);
            IRobotObjectHandle[] robotObjects = FTLHelper.GetSubordinateObjectsOfType<IRobotObjectHandle>(projectHandle, activeApplicationMos).ToArray();

            List<IRobotVariablesObject> robotVariableObjects = FTLHelper.GetRobotVariablesObjects(projectHandle, robotObjects)?.ToList();

            // For a selected robot variables object, only that object is validated against the API
            // sources. Its errors are attached to it through the robotVariablesObject argument,
            // and the run stops without looking at projects.
            if (validationDepth == FTLValidationDepth.RobotVariables)
            {
                IRobotVariablesObject robotVarsObject = APEnvironment.ObjectMgr.GetObjectToRead(projectHandle, selectedObjectGuid).Object as IRobotVariablesObject;
                CSharpWrapperFTLResult validationResult = await ValidateUsingCSharpWrapperAsync(_apiSources, new List<IRobotVariablesObject> { robotVarsObject });
                InterpretValidationResult(validationResult, interpretedValidationResults, _errorLogger.ErrorQueue.ToArray(), ApiHelper.API_FILENAME, null, null, robotVarsObject, null, null);
                APEnvironment.Engine.UpdateLanguageModel(projectHandle, selectedObjectGuid);
                _errorLogger.ErrorQueue.Clear();
                return interpretedValidationResults;
            }

            // Every FTL project under the active application is visited. The filter below skips
            // projects outside the selected scope.
            IEnumerable<IFTLProjectObject> ftlProjectObjects = FTLHelper.GetSubordinateObjectsOfType<IFTLProjectObject>(activeApplication.MetaObject.ProjectHandle, activeApplication.MetaObject).ToArray();
            foreach (IFTLProjectObject projectObject in ftlProjectObjects)
            {
                if (ct.IsCancellationRequested)
                    return new List<IFTLValidationResult>()
                    {
                        CreateCancellationRequestedResult(new FTLValidationResult())
                    };

                // Robot depth keeps projects whose nearest robot parent is the selection.
                // ProjectContainer depth keeps projects whose nearest container parent is the
                // selection. Project depth keeps only the selected project. Program depth keeps
                // projects whose direct sub-objects include the selected program. All other depths
                // keep every project.
                if (((validationDepth == FTLValidationDepth.Robot && (CoDeSysHelper.GetFirstParentOfType<IRobotObjectHandle>(projectHandle, projectObject.MetaObject.ObjectGuid).ObjectGuid != selectedObjectGuid)) || (validationDepth == FTLValidationDepth.ProjectContainer && (CoDeSysHelper.GetFirstParentOfType<IFTLProjectContainerObject>(projectHandle, projectObject.MetaObject.ObjectGuid).ObjectGuid != selectedObjectGuid)) || (validationDepth == FTLValidationDepth.Project && (projectObject.MetaObject.ObjectGuid != selectedObjectGuid)) || (validationDepth == FTLValidationDepth.Program && !projectObject.MetaObject.SubObjectGuids.Contains(selectedObjectGuid)))) continue;

                // Each project must have at least one project variables object, otherwise the
                // whole run fails with the project's name. Only the first one is validated.
                IFTLProjectVariablesObject[] variableObjects = FTLHelper.GetSubordinateObjectsOfType<IFTLProjectVariablesObject>(projectObject.MetaObject.ProjectHandle, projectObject.MetaObject).ToArray();
                if (!variableObjects.Any()) throw new Exception(Resources.Resources.Error_NoSubordinateProjectVariablesFound_Message + " " + projectObject.MetaObject.Name);

                IFTLProjectVariablesObject firstFTLProjectVariablesObject = variableObjects.First();
                // The project's robot is found by walking up its parents. Its first robot
                // variables child may be absent, and in that case robotVarsObject stays null.
                IMetaObjectStub activeRobotMos = CoDeSysHelper.GetFirstParentOfType<IRobotObjectHandle>(projectHandle, projectObject.MetaObject.ObjectGuid);
                // The project is validated against the robot variables of its own robot, and their
                // messages are attached to them.
                IMetaObjectStub activeRobotVariablesMos = CoDeSysHelper.GetFirstChildOfType<IRobotVariablesObject>(projectHandle, activeRobotMos.ObjectGuid);
                IObject robotVarsObject = null;

                if (activeRobotVariablesMos != null)
                {
                    robotVarsObject = APEnvironment.ObjectMgr.GetObjectToRead(projectHandle, activeRobotVariablesMos.ObjectGuid).Object;
                }
                // Keeps only the robot variables object that belongs to this project's robot. When
                // that robot has none, the comparison with a null Guid matches nothing and the
                // list is empty.
                List<IRobotVariablesObject> projectRobotVariables = robotVariableObjects.Where(v => v.MetaObject?.ObjectGuid == activeRobotVariablesMos?.ObjectGuid).ToList();
                CSharpWrapperFTLResult validationResultRobotVars;
                // First pass: API sources plus robot variables only, so any errors here can be
                // attributed to the robot variables.
                validationResultRobotVars = await ValidateUsingCSharpWrapperAsync(_apiSources, projectRobotVariables);
                InterpretValidationResult(validationResultRobotVars, interpretedValidationResults, _errorLogger.ErrorQueue.ToArray(), ApiHelper.API_FILENAME, projectObject, firstFTLProjectVariablesObject, robotVarsObject, null, null);

                // Any robot variables error ends the whole ValidateAsync run at this point. Later
                // projects, the FTLTypes folder check, the Distinct step and the final queue clear
                // are all skipped.
                if (_errorLogger.ErrorQueue.Any(e => e.Filetype == filetype.FILETYPE_PROJECT_GLOBAL_VARS))
                {
                    return interpretedValidationResults;
                }

                CSharpWrapperFTLResult validationResultProjectVars;
                // Second pass adds the project variables. Its errors are interpreted against the
                // same objects, so they land on the first project variables object.
                validationResultProjectVars = await ValidateUsingCSharpWrapperAsync(_apiSources, projectRobotVariables, firstFTLProjectVariablesObject);
                InterpretValidationResult(validationResultProjectVars, interpretedValidationResults, _errorLogger.ErrorQueue.ToArray(), ApiHelper.API_FILENAME, projectObject, firstFTLProjectVariablesObject, robotVarsObject, null, null);

                if (firstFTLProjectVariablesObject.MetaObject != null)
                    APEnvironment.Engine.UpdateLanguageModel(firstFTLProjectVariablesObject.MetaObject.ProjectHandle, firstFTLProjectVariablesObject.MetaObject.ObjectGuid);

                // Collects the project's programs. Each one carries its FtlProgramForDll form that
                // the wrapper consumes.
                List<IFTLProgramData> ftlPrograms = FTLHelper.GetSubordinateFtlPrograms(projectObject.MetaObject.ProjectHandle, APEnvironment.ObjectMgr.GetObjectToRead(projectHandle, projectObject.MetaObject.ObjectGuid)).ToList();

                // Third pass validates all programs together. Its result is not interpreted; only
                // its ReturnCode decides whether the per-program passes below are needed.
                CSharpWrapperFTLResult validationResultPrograms = await ValidateUsingCSharpWrapperAsync(_apiSources, projectRobotVariables, firstFTLProjectVariablesObject, ftlPrograms.Select(p => p.FtlProgramForDll).ToList());

                // When the project variables pass or the combined programs pass failed, each
                // program is validated on its own so its errors can be matched to it by file name.
                // At Program depth only the selected program gets this pass. Each single pass
                // includes the project variables again, and repeated texts are held off by the
                // message-text checks and by the final Distinct.
                if (validationResultProjectVars.ReturnCode != 0 || validationResultPrograms.ReturnCode != 0)
                {
                    foreach (IFTLProgramData ftlProgram in ftlPrograms)
                    {
                        if ((validationDepth == FTLValidationDepth.Program && ftlProgram.Program.MetaObject.ObjectGuid != selectedObjectGuid))
                        {
                            continue;
                        }
                        CSharpWrapperFTLResult validationResultProgram = await ValidateUsingCSharpWrapperAsync(_apiSources, projectRobotVariables, firstFTLProjectVariablesObject, new List<program>() { ftlProgram.FtlProgramForDll });
                        InterpretValidationResult(validationResultProgram, interpretedValidationResults, _errorLogger.ErrorQueue.ToArray(), ApiHelper.API_FILENAME, projectObject, firstFTLProjectVariablesObject, robotVarsObject, ftlProgram, null);
                        if (ftlProgram.Program.MetaObject != null)
                            APEnvironment.Engine.UpdateLanguageModel(ftlProgram.Program.MetaObject.ProjectHandle, ftlProgram.Program.MetaObject.ObjectGuid);
                    }
                    robotVarsObject = null;
                }
            }

            // Runs only when the project loop finishes without an early return.
            CheckIfFTLTypesFolderExists(projectHandle, activeApplictionGuid, interpretedValidationResults);

            // Removes results that FTLValidationResultComparer considers equal. The same error can
            // be reported by several of the passes above.
            interpretedValidationResults = interpretedValidationResults.Distinct(new FTLValidationResultComparer()).ToList();
            _errorLogger.ErrorQueue.Clear();
            return interpretedValidationResults;
        }

        /// <summary>
        /// Runs the wrapper on the API sources alone. No target objects are passed, so only API
        /// errors naming FTLGvl are stored on an object, through the GVL branch in
        /// GetInterpretedValidationResults.
        /// </summary>
        private async Task ValidateApiFilesAsync(List<IFTLValidationResult> interpretedValidationResults)
        {
            InterpretValidationResult(
                await ValidateUsingCSharpWrapperAsync(_apiSources),
                interpretedValidationResults, _errorLogger.ErrorQueue.ToArray(), ApiHelper.API_FILENAME,
                null, null, null, null, null);
        }

        private async Task ValidateFTLGvlAsync(int projectHandle, Guid activeApplicationGuid,
            List<IFTLValidationResult> interpretedValidationResults)
        {
            // Messages gathered from the GVL object itself decide whether the wrapper pass below
            // runs at all.
            List<IMessage> ftlGvlMessages = await GetFtlGvlFTLValidationMessagesAsync(_apiSources, projectHandle,
                activeApplicationGuid);

            // When GVL messages exist, one invalid result carrying the first message's text stands
            // for all of them, and the API-only wrapper pass is skipped.
            if (ftlGvlMessages.Count > 0)
            {
                interpretedValidationResults.Add(new FTLValidationResult()
                {
                    IsValid = false, ErrorMessage = ftlGvlMessages.First().Text, ObjectType = typeof(FTLGlobalVarList)
                });
            }
            else
            {
                // Labels the entries with the GVL default name. API entries whose file name
                // contains that name are written to the GVL object.
                InterpretValidationResult(
                    await ValidateUsingCSharpWrapperAsync(_apiSources), interpretedValidationResults, _errorLogger.ErrorQueue.ToArray(),
                    FTLGlobalVarList.DefaultName, null, null, null, null, null);
            }

            // Refreshes the language model of the GVL object, if the active application has one,
            // after its messages were updated.
            IMetaObjectStub ftlGvlObject = CoDeSysHelper.GetFirstChildOfType<IFTLGlobalVarList>(projectHandle, activeApplicationGuid);
            if (ftlGvlObject != null)
                APEnvironment.Engine.UpdateLanguageModel(ftlGvlObject.ProjectHandle, ftlGvlObject.ObjectGuid);

        }

        private async Task ValidateFTLTypesAsync(int projectHandle, Guid activeApplicationGuid,
            List<IFTLValidationResult> interpretedValidationResults)
        {
            // The wrapper runs on the API sources before the FTLTypes object is looked up, so its
            // error queue is ready for the interpretation below.
            CSharpWrapperFTLResult validatonResultFtlTypes = await ValidateUsingCSharpWrapperAsync(_apiSources);

            IMetaObjectStub ftlTypesMetaObject =
                CoDeSysHelper.GetFirstChildOfType<IFTLTypes>(projectHandle, activeApplicationGuid);

            // With no FTLTypes object there is nothing to attach messages to, so a valid result
            // for FTLTypesObject is recorded instead.
            if (ftlTypesMetaObject == null)
            {
                interpretedValidationResults.Add(new FTLValidationResult()
                    {IsValid = true, ObjectType = typeof(FTLTypesObject)});
            }
            else
            {
                IObject ftlTypesObject = APEnvironment.ObjectMgr.GetObjectToRead(projectHandle, ftlTypesMetaObject.ObjectGuid).Object;
                // Messages still pending from an earlier run are dropped, as for the other objects.
                (ftlTypesObject as IFTLValidationObject)?.FTLValidationMessages?.Clear();
                // Passing ftlTypesObject lets API entries whose file name contains the FTLTypes
                // default name be stored on that object.
                InterpretValidationResult(validatonResultFtlTypes, interpretedValidationResults, _errorLogger.ErrorQueue.ToArray(),
                    FTLTypesObject.DefaultName, null, null, null, null, ftlTypesObject);
                if (ftlTypesObject.MetaObject != null)
                    APEnvironment.Engine.UpdateLanguageModel(ftlTypesMetaObject.ProjectHandle,
                        ftlTypesMetaObject.ObjectGuid);
            }
        }

        /// <summary>
        /// Adds a warning when generated FTLTypes text exists but the active application's node
        /// list has no folder named FTLHelper.FTLTYPES_FOLDER_NAME. A null text is treated as
        /// empty, and empty text never produces the warning.
        /// </summary>
        private static void CheckIfFTLTypesFolderExists(int projectHandle, Guid activeApplicationGuid, ICollection<IFTLValidationResult> interpretedValidationResults)
        {
            string generatedFtlTypesString = CoDeSysHelper.GetFtlTypesText(projectHandle, activeApplicationGuid);
            generatedFtlTypesString ??= "";
            // The cast to IObjectManager8 gives access to GetProjectStructure. The folder is
            // searched among the nodes returned for the active application node, matched by its
            // plain name.
            List<IPSNode> ftlTypesFolders = ((IObjectManager8) APEnvironment.ObjectMgr).GetProjectStructure(projectHandle)
                .FindNode(CoDeSysHelper.GetActiveApplicationGuid(ref projectHandle), true).GetNodes().ToList()
                .Where(c => c.IsFolder && c.GetName(false) == FTLHelper.FTLTYPES_FOLDER_NAME).ToList();

            if (string.IsNullOrEmpty(generatedFtlTypesString) || ftlTypesFolders.Any()) return;

            interpretedValidationResults.Add(new FTLValidationResult()
            {
                ErrorMessage = string.Format(Resources.Resources.Warning_FTLTypesWereNotCreated_Message,
                    Resources.Resources.FTLTypeGenerationCommandName), IsValid = false,
                ObjectType = typeof(FTLTypesObject)
            });
        }

        /// <summary>
        /// Returns FTLGVL as string or an empty string if an error occurred.
        /// </summary>
        [SecurityCritical, HandleProcessCorruptedStateExceptions]
        public static string GetFtlGvlApiString(int projectHandle, Guid activeApplicationGuid)
        {
            // Returns an empty string when there is no GVL object or it has no ValidFTLVariables.
            // It also returns an empty string when GetApiString throws. The
            // HandleProcessCorruptedStateExceptions attribute lets the empty catch also receive
            // corrupted-state exceptions on .NET Framework.
            IMetaObject ftlGvlMetaObject = CoDeSysHelper.GetFtlGvlMetaObject(projectHandle, activeApplicationGuid);

            FtlTree currentFtlGvlVariables =
                (ftlGvlMetaObject?.Object as IFTLGlobalVarList as IFTLValidationVariables)?.ValidFTLVariables;

            if (currentFtlGvlVariables == null)
                return "";

            string apiString = "";

            try
            {
                CSharpWrapperFTLAdapter validator = new CSharpWrapperFTLAdapter();
                apiString = validator.GetApiString(currentFtlGvlVariables);
            }
            catch (Exception)
            {
            }
            return apiString;
        }

        private async Task<List<IMessage>> GetFtlGvlFTLValidationMessagesAsync(List<api> apiSources, int projectHandle,
            Guid activeApplicationGuid)
        {
            // Only a GVL object that is a GenericValidationObjectBase is examined. Otherwise both
            // the invalid names and the starting message list fall back to null and empty.
            GenericValidationObjectBase ftlGvlObject =
                CoDeSysHelper.GetFtlGvlMetaObject(projectHandle, activeApplicationGuid)?.Object as
                    GenericValidationObjectBase;
            List<string> invalidFtlGvlVariables = (ftlGvlObject as IFTLValidationVariables)?.InvalidVariableNames;
            // Starts from the object's FTLValidationMessages value, or from a new list when that
            // is null. Messages built below are added to this list.
            List<IMessage> mergedFTLValidationMessages = ftlGvlObject?.FTLValidationMessages ?? new List<IMessage>();

            if (ftlGvlObject != null && !string.IsNullOrEmpty(ftlGvlObject.Interface?.TextDocument.Text))
            {
                // The GVL text is checked by feeding it to the wrapper as the variable section of
                // a program named "gvl" with empty statements. The return value is ignored, and
                // only the error queue is inspected.
                await ValidateUsingCSharpWrapperAsync(apiSources, new List<IRobotVariablesObject>(), new FTLProjectVariablesObject(),
                    new List<program>()
                    {
                    new program()
                    {
                        name = "gvl", varSource = ftlGvlObject.Interface.TextDocument.Text, stmtSource = ""
                    }
                    }
                );

                // Only queue entries reported for the file "gvl" count as errors in the GVL text
                // itself.
                if (_errorLogger.ErrorQueue.Any(e => e.Filename == "gvl"))
                {
                    // One message is built for the whole GVL text, and one for each name listed as
                    // invalid below. Each message is added only if the object's message list
                    // does not already hold the same text.
                    string errorMessage = Resources.Resources.Error_FTLValidator_ErrorIn + ": " + string.Format(FTLGlobalVarList.DefaultName + " " +
                                          Resources.Resources.Error_FTL_InvalidDeclaredType_Message, ftlGvlObject.Interface.TextDocument.Text, string.Join(", ", Common.FTL_VALID_DATATYPES));
                    // Nothing is added when the object has no message list, so in that case the
                    // returned list stays as it started.
                    if (ftlGvlObject?.FTLValidationMessages != null && !ftlGvlObject.FTLValidationMessages.Any(s=> s.Text.Equals(errorMessage)))
                    {
                        mergedFTLValidationMessages.Add(new FTLValidationMessage(
                            ftlGvlObject.MetaObject.ProjectHandle, ftlGvlObject.MetaObject.ObjectGuid, 0, 0, 0,
                            errorMessage, Severity.Warning));
                    }
                }
            } 

            // Each invalid variable name yields its own message, built the same way as the
            // whole-text message but with the single name as the first format argument.
            if (invalidFtlGvlVariables != null)
            {
                foreach (string invalidVar in invalidFtlGvlVariables)
                {
                    string errorMessage = Resources.Resources.Error_FTLValidator_ErrorIn + ": " + string.Format(FTLGlobalVarList.DefaultName + " " +
                                          Resources.Resources.Error_FTL_InvalidDeclaredType_Message, invalidVar, string.Join(", ", Common.FTL_VALID_DATATYPES));
                    if (ftlGvlObject?.FTLValidationMessages != null && !ftlGvlObject.FTLValidationMessages.Any(s=> s.Text.Equals(errorMessage)))
                    {
                        // A GVL object without a MetaObject gets the default handle and Guid in
                        // its message.
                        mergedFTLValidationMessages.Add(new FTLValidationMessage(ftlGvlObject?.MetaObject?.ProjectHandle ?? default, ftlGvlObject?.MetaObject?.ObjectGuid ?? default, 0, 0, 0,
                                errorMessage, Severity.Warning));
                    }
                }
            }

            return mergedFTLValidationMessages;
        }

        /// <summary>
        /// ReturnCode -1 means the wrapper call itself failed, and only one generic invalid result
        /// without an ObjectType is added. Any other non-zero code interprets every log entry. A
        /// zero code adds nothing, even if the queue holds entries.
        /// </summary>
        public void InterpretValidationResult(CSharpWrapperFTLResult validationResult,
            List<IFTLValidationResult> interpretedValidationResults, IFTLErrorLogEntry[] errorLogEntries, string apiName,
            IObject projectObject, IObject firstFTLProjectVariablesObject, IObject robotVariablesObject,
            IFTLProgramData ftlProgram, IObject ftlTypesObject)
        {
            if (validationResult.ReturnCode == -1)
            {
                interpretedValidationResults.Add(new FTLValidationResult()
                {
                    IsValid = false, ErrorMessage = Resources.Resources.Error_FTLValidator_ValidationDllException
                });
                return;

            }

            if (validationResult.ReturnCode != 0)
            {
                interpretedValidationResults.AddRange(
                    GetInterpretedValidationResults(validationResult.CurrentVariables, errorLogEntries, apiName, projectObject?.MetaObject, firstFTLProjectVariablesObject,
                        robotVariablesObject, ftlProgram, ftlTypesObject));
            }
        }

        /// <summary>
        /// Each log entry yields one invalid result, except entries skipped for a missing robot
        /// variables object and "&lt;application&gt;" entries that match no target branch. The
        /// switch picks the label and ObjectType. The branches after it decide which object, if
        /// any, stores the entry as a validation message.
        /// </summary>
        private List<IFTLValidationResult> GetInterpretedValidationResults(List<FtlVar> currentVariables,
            IFTLErrorLogEntry[] errorLogEntries, string apiName, IMetaObject ftlProjectObject,
            IObject firstFTLProjectVariablesObject, IObject robotVariablesObject, IFTLProgramData ftlProgramData = null, IObject ftlTypesObject = null)
        {
            List<IFTLValidationResult> interpretedResults = new List<IFTLValidationResult>();
            foreach (IFTLErrorLogEntry errorLogEntry in errorLogEntries)
            {
                string failedObjectTypeString = "";
                string objectTypeString = "";
                Type type = null;
                // Set for program variable entries. Their message line is stored negated so it can
                // be told apart from a statement line.
                bool isProgramVariablesLine = false;

                switch (errorLogEntry.Filetype)
                {

                    case filetype.FILETYPE_API:
                        // API entries keep a null ObjectType, and their label is just the API file
                        // name.
                        objectTypeString = Resources.Resources.Error_FTLValidator_ApiFile + " " +
                                           errorLogEntry?.Filename;
                        break;
                    case filetype.FILETYPE_PROJECT_GLOBAL_VARS:
                        string robotName = "";
                        string robotVariablesName = "";
                        type = typeof(RobotVariablesObject);
                        // The null tests on int and Guid values here reduce to checking that the
                        // object and its MetaObject exist. Each name part is used only when its
                        // object still exists. For example, robot "R1" with variables "Vars" gives
                        // the label suffix "R1.Vars".
                        if (robotVariablesObject?.MetaObject?.ProjectHandle != null && robotVariablesObject.MetaObject?.ObjectGuid != null && APEnvironment.ObjectMgr.ExistsObject(robotVariablesObject.MetaObject.ProjectHandle, robotVariablesObject.MetaObject.ParentObjectGuid))
                        {
                            robotName = APEnvironment.ObjectMgr.GetObjectToRead(robotVariablesObject.MetaObject.ProjectHandle, robotVariablesObject.MetaObject.ParentObjectGuid).Name + ".";
                        }

                        if (robotVariablesObject?.MetaObject?.ProjectHandle != null && robotVariablesObject.MetaObject?.ObjectGuid != null && APEnvironment.ObjectMgr.ExistsObject(robotVariablesObject.MetaObject.ProjectHandle, robotVariablesObject.MetaObject.ObjectGuid))
                        {
                            robotVariablesName = APEnvironment.ObjectMgr.GetObjectToRead(robotVariablesObject.MetaObject.ProjectHandle, robotVariablesObject.MetaObject.ObjectGuid).Name;
                        }
                        objectTypeString = Resources.Resources.Error_FTLValidator_RobotVariables + " " + robotName + robotVariablesName;
                        break;
                    case filetype.FILETYPE_PROJECT_VAR:
                        objectTypeString = Resources.Resources.Error_FTLValidator_ProjectVariables + " " +
                                           ftlProjectObject?.Name;
                        type = typeof(FTLProjectVariablesObject);
                        break;
                    // Program entries are labelled project name, a dot, then the program file name
                    // reported by the wrapper, for example "P1.Main".
                    case filetype.FILETYPE_PROGRAM_VAR:
                        objectTypeString = Resources.Resources.Error_FTLValidator_ProgramVariables + " " +
                                           ftlProjectObject?.Name + "." + errorLogEntry.Filename;
                        type = typeof(FTLFile);
                        isProgramVariablesLine = true;
                        break;
                    case filetype.FILETYPE_PROGRAM_STMTS:
                        objectTypeString = Resources.Resources.Error_FTLValidator_ProgramStatements + " " +
                                           ftlProjectObject?.Name + "." + errorLogEntry.Filename;
                        type = typeof(FTLFile);
                        break;
                    // Entries without a file type keep a null ObjectType.
                    case filetype.NO_FILETYPE:
                        objectTypeString = ftlProjectObject?.Name + "." + errorLogEntry.Filename;
                        break;
                    // Unknown file types use the program object's type, or else the project
                    // object's type, or else the TypeUndefined text. That text is prefixed with
                    // the failed-to-validate wording.
                    default:
                        string typeString = ftlProgramData?.Program?.MetaObject.Object.GetType().ToString();
                        type = ftlProgramData?.Program?.MetaObject.Object.GetType();
                        if (typeString == null)
                        {
                            typeString = ftlProjectObject?.Object.GetType().ToString() ?? Resources.Resources.Error_FTLValidator_TypeUndefined;
                            type = ftlProjectObject?.Object.GetType();
                        }
                        failedObjectTypeString = string.Format(Resources.Resources.Error_FTL_FailedToValidateObjectType, typeString) + " ";
                        break;
                }
                // GetErrorMessage writes the incremented line back into errorLogEntry.Line. Every
                // Line value used below is therefore already one-based.
                string validationErrorMessage = failedObjectTypeString + GetErrorMessage(objectTypeString, errorLogEntry);
                // API entries that name FTLGvl are stored on the GVL object through ModifyObject.
                // This is a separate if, so the branch chain below still runs for the same entry.
                if (errorLogEntry.Filetype == filetype.FILETYPE_API && errorLogEntry.Filename.Contains(FTLGlobalVarList.DefaultName))
                {
                    int handle = 0;
                    Guid applicationGuid = CoDeSysHelper.GetActiveApplicationGuid(ref handle);
                    IMetaObject ftlGvlMetaObject = CoDeSysHelper.GetFtlGvlMetaObject(handle, applicationGuid);
                    // The GVL object is looked up again from the active application instead of
                    // being passed in, so this also works when the caller passed no objects.
                    CoDeSysHelper.ModifyObject<GenericValidationObjectBase>(ftlGvlMetaObject.ProjectHandle,
                        ftlGvlMetaObject.ObjectGuid, (ftlGvlToModify) =>
                        {
                            FTLValidationMessage vm = new FTLValidationMessage(ftlGvlToModify.MetaObject.ProjectHandle,
                                ftlGvlToModify.MetaObject.ObjectGuid, errorLogEntry.Line, 0,
                                (short) errorLogEntry.Column, validationErrorMessage, Severity.Warning);
                            if (ftlGvlToModify?.FTLValidationMessages != null)
                            {
                                // Skips a message whose text the object already holds, which keeps
                                // repeated wrapper passes from stacking duplicates.
                                if (!ftlGvlToModify.FTLValidationMessages.Any(m => m.Text.Equals(validationErrorMessage)) &&
                                    ftlGvlToModify != null)
                                {
                                    ftlGvlToModify.FTLValidationMessages.Add(vm);
                                }
                            }
                            return ftlGvlToModify?.MetaObject;
                        });
                }
                if (ftlProgramData == null && ftlTypesObject != null &&
                         ftlTypesObject?.MetaObject != null &&
                         errorLogEntry.Filetype == filetype.FILETYPE_API &&
                         errorLogEntry.Filename.Contains(FTLTypesObject.DefaultName))
                {
                    // The message is added to the object's list without a modification, so that the
                    // next build puts it with the warning list, as for programs.
                    GenericValidationObjectBase ftlTypes = ftlTypesObject as GenericValidationObjectBase;
                    FTLValidationMessage vm = new FTLValidationMessage(ftlTypes.MetaObject.ProjectHandle,
                        ftlTypes.MetaObject.ObjectGuid, errorLogEntry.Line, 0,
                        (short) errorLogEntry.Column, validationErrorMessage, Severity.Warning);
                    if (ftlTypes?.FTLValidationMessages != null)
                    {
                        if (!ftlTypes.FTLValidationMessages.Any(m => m.Text.Equals(validationErrorMessage)) &&
                            ftlTypes != null)
                        {
                            ftlTypes.FTLValidationMessages.Add(vm);
                        }
                    }
                }
                else if (ftlProgramData == null && errorLogEntry.Filetype == filetype.FILETYPE_PROJECT_GLOBAL_VARS)
                {
                    if (robotVariablesObject?.MetaObject?.ProjectHandle == null)
                        continue;

                    RobotVariablesObject rvo = robotVariablesObject as RobotVariablesObject;
                    if (rvo?.MetaObject != null && robotVariablesObject?.MetaObject != null)
                    {
                        FTLValidationMessage vm = new FTLValidationMessage(robotVariablesObject.MetaObject.ProjectHandle,
                            robotVariablesObject.MetaObject.ObjectGuid, errorLogEntry.Line, 0,
                            (short) errorLogEntry.Column,
                            validationErrorMessage, Severity.Warning);
                        if (rvo?.FTLValidationMessages != null &&
                            !rvo.FTLValidationMessages.Any(m => m.Text.Equals(validationErrorMessage)) && rvo != null)
                        {
                            rvo.FTLValidationMessages.Add(vm);
                        }
                    }
                }
                else if (ftlProgramData == null && errorLogEntry.Filetype == filetype.FILETYPE_PROJECT_VAR)
                {
                    GenericValidationObjectBase ftlProjectVars = firstFTLProjectVariablesObject as GenericValidationObjectBase;
                    FTLValidationMessage vm = new FTLValidationMessage(ftlProjectVars?.MetaObject.ProjectHandle ?? default(int),
                        ftlProjectVars?.MetaObject?.ObjectGuid ?? default(Guid), errorLogEntry.Line, 0,
                        (short)errorLogEntry.Column, validationErrorMessage, Severity.Warning);
                    if (ftlProjectVars?.FTLValidationMessages != null)
                    {
                        if (!ftlProjectVars.FTLValidationMessages.Any(m => m.Text.Equals(validationErrorMessage)) &&
                            ftlProjectVars != null)
                        {
                            ftlProjectVars.FTLValidationMessages.Add(vm);
                        }
                    }
                }
                else if (errorLogEntry.Filename.Equals(ftlProgramData?.FtlProgramForDll.name))
                {
                    int line = errorLogEntry.Line;
                    if (isProgramVariablesLine)
                    {
                        line = -line;
                    }
                    FTLValidationMessage vm = new FTLValidationMessage(ftlProgramData?.Program?.MetaObject.ProjectHandle ?? default, ftlProgramData?.Program?.MetaObject?.ObjectGuid ?? default, line, 0,
                        (short)errorLogEntry.Column, validationErrorMessage, Severity.Warning);
                    if (ftlProgramData?.Program?.FTLValidationMessages != null && !ftlProgramData.Program.FTLValidationMessages.Any(m => m.Text.Equals(validationErrorMessage)) && ftlProgramData != null)
                    {
                        ftlProgramData.Program?.FTLValidationMessages.Add(vm);
                    }
                }
                else if (errorLogEntry.Filename.Equals("<application>")) continue;

                // Every remaining entry gives an invalid result, whether or not a message was
                // stored on an object above.
                interpretedResults.Add(new FTLValidationResult()
                {
                    IsValid = false, ErrorMessage = validationErrorMessage, ObjectType = type
                });
            }

            return interpretedResults;
        }

        /// <summary>
        /// Validates the API sources, robot variables, project variables and programs with the ZalleviaTeachLanguage wrapper.
        /// </summary>
        /// <param name="apiSources">API Source Files</param>
        /// <param name="robotVariablesObjects">The robot variables objects to validate</param>
        /// <param name="ftlProjectVariablesObject">The project variables object to validate</param>
        /// <param name="ftlPrograms">The FTL programs to validate</param>
        /// <returns>The CSharpWrapperFTLResult containing the ReturnCode and Variables from the validation iteration</returns>
        public async Task<CSharpWrapperFTLResult> ValidateUsingCSharpWrapperAsync(List<api> apiSources, List<IRobotVariablesObject> robotVariablesObjects = null, IFTLProjectVariablesObject ftlProjectVariablesObject = null, List<program> ftlPrograms = null)
        {
            // The semaphore is static in AsyncFTLWrapperRacingConditionsHandler, so only one
            // wrapper call runs at a time across all validators. The finally releases it even when
            // the call throws. Task.Run moves the synchronous wrapper work off the calling thread.
            await AsyncFTLWrapperRacingConditionsHandler.semaphoreSlim.WaitAsync();
            try
            {
                return await Task.Run(() => ValidateUsingCSharpWrapper(apiSources, robotVariablesObjects, ftlProjectVariablesObject, ftlPrograms));
            }
            finally
            {
                AsyncFTLWrapperRacingConditionsHandler.semaphoreSlim.Release();
            }
        }

        /// <summary>
        /// Validates the API sources, robot variables, project variables and programs with the ZalleviaTeachLanguage wrapper.
        /// </summary>
        /// <param name="apiSources">API Source Files</param>
        /// <param name="robotVariablesObjects">The robot variables objects to validate</param>
        /// <param name="ftlProjectVariablesObject">The project variables object to validate</param>
        /// <param name="ftlPrograms">The FTL programs to validate</param>
        /// <returns>The CSharpWrapperFTLResult containing the ReturnCode and Variables from the validation iteration</returns>
        [SecurityCritical, HandleProcessCorruptedStateExceptions]
        private CSharpWrapperFTLResult ValidateUsingCSharpWrapper(List<api> apiSources, IEnumerable<IRobotVariablesObject> robotVariablesObjects = null, IFTLProjectVariablesObject ftlProjectVariablesObject = null, List<program> ftlPrograms = null)
        {
            // Failures never escape this method. A wrong library version or any exception becomes
            // ReturnCode -1 with an empty variable list, and a FatalError message is stored on the
            // project variables object.
            try
            {
                // Null arguments are replaced with empty inputs, so an API-only check passes no
                // robot variables, empty project variables and no programs.
                robotVariablesObjects ??= new List<IRobotVariablesObject>();
                ftlProjectVariablesObject ??= new FTLProjectVariablesObject();
                ftlPrograms ??= new List<program>();

                // The version is checked before every call. On failure, the message is stored on
                // the project variables object, or on the default instance created above when none
                // was passed, and only if its list lacks the same text.
                if (!CSharpWrapperZalleviaTeachLanguage.FTL_Info.ftlVersionIsValid())
                {
                    string errorMessage = Resources.Resources.Error_FTLValidator_ErrorIn + ": " + Resources.Resources.Error_FTLValidator_FTLDllVersionNotValid +
                                          " " + Resources.Resources.FTLVersion + ": FTL name=ftl32.dll, version='" +
                                          CSharpWrapperZalleviaTeachLanguage.FTL_Info.getFTLVersion() + ", isValid=" +
                                          CSharpWrapperZalleviaTeachLanguage.FTL_Info.ftlVersionIsValid() +
                                          ", is64bit=" + false;
                    FTLValidationMessage vm = new FTLValidationMessage(ftlProjectVariablesObject?.MetaObject?.ProjectHandle ?? default,
                        ftlProjectVariablesObject?.MetaObject?.ObjectGuid ?? default(Guid), 0, 0, 0, errorMessage, Severity.FatalError);
                    if ((ftlProjectVariablesObject as IFTLValidationObject)?.FTLValidationMessages != null &&
                        !(ftlProjectVariablesObject as IFTLValidationObject).FTLValidationMessages.Any(s =>
                            s.Text.Equals(errorMessage)))
                    {
                        (ftlProjectVariablesObject as IFTLValidationObject)?.FTLValidationMessages.Add(vm);
                    }

                    return new CSharpWrapperFTLResult(-1, new List<FtlVar>());
                }

                // Clearing right before the call makes the queue hold only this call's entries.
                // Callers snapshot it with ToArray after awaiting.
                _errorLogger.ErrorQueue.Clear();
                CSharpWrapperFTLAdapter validator = new CSharpWrapperFTLAdapter();
                // Robot variable texts are joined with a newline in list order, so the objects "a"
                // and "b" become "a\nb".
                string robotVariableString = string.Join("\n", robotVariablesObjects?.Select(v => v.RobotVariables)?.ToList() ?? new List<string>());
                return validator.ValidateProjectWithPrograms(_errorLogger.ErrorLoggingCallback,
                    apiSources,
                    robotVariableString,
                    ftlProjectVariablesObject.Variables,
                    ftlPrograms.ToArray(),
                    new Allocator_HGlobal()
                );
            }
            catch (Exception ex)
            {
                // The exception text is put into the FatalError message. Callers only see
                // ReturnCode -1, which InterpretValidationResult reports with a generic message.
                string errorMessage = Resources.Resources.Error_FTLValidator_ErrorIn + ": " + Resources.Resources.Error_FTLValidator_ValidationDllException + ":\n" +
                                      ex.Message;
                FTLValidationMessage vm = new FTLValidationMessage(ftlProjectVariablesObject?.MetaObject?.ProjectHandle ?? default(int),
                    ftlProjectVariablesObject?.MetaObject?.ObjectGuid ?? default(Guid), 0, 0, 0, errorMessage, Severity.FatalError);
                if ((ftlProjectVariablesObject as IFTLValidationObject)?.FTLValidationMessages != null &&
                    !(ftlProjectVariablesObject as IFTLValidationObject).FTLValidationMessages.Any(s =>
                        s.Text.Equals(errorMessage)))
                {
                    (ftlProjectVariablesObject as IFTLValidationObject)?.FTLValidationMessages.Add(vm);
                }

                return new CSharpWrapperFTLResult(-1, new List<FtlVar>());
            }
        }

        [SecurityCritical, HandleProcessCorruptedStateExceptions]
        private string GetErrorMessage(string fileNameAndType, IFTLErrorLogEntry errorLogEntry)
        {
            // Produces "<ErrorIn> <label>:\n<error><hints>\n<line part><comma><column part>". A
            // null entry makes GetAdditionalDebugInfos throw, and the catch then returns the
            // validation-library exception text instead.
            try
            {
                string additionalDebugInfos = GetAdditionalDebugInfos(errorLogEntry?.AdditionalDebugInfo);
                // The comma is judged on the raw values before the increment. Line -1 or Column -1
                // drops it, so only one of the two positions is shown.
                string seperationComma = (errorLogEntry?.Line == -1 || errorLogEntry?.Column == -1) ? "" : ", ";

                //we increase the line by 1 so we start with the first line and not with the 0'ths
                int line = errorLogEntry != null ? ++errorLogEntry.Line : -1;
                string lineString = (line <= 0) ? "" : Resources.Resources.Error_FTLValidator_Line + " " + line;
                string columnString = errorLogEntry?.Column == -1 ? "" : Resources.Resources.Error_FTLValidator_Column + " " + errorLogEntry?.Column;

                return Resources.Resources.Error_FTLValidator_ErrorIn + " " + fileNameAndType + ":\n" +
                       errorLogEntry?.ErrorString + additionalDebugInfos + "\n" + lineString +
                       seperationComma + columnString;
            }
            catch (Exception ex)
            {
                return Resources.Resources.Error_FTLValidator_ValidationDllException + ":\n" +
                       ex.Message;
            }
        }

        /// <summary>
        /// Builds the hint text appended to the wrapper's error string. FTL_LOG_ARG_END entries and
        /// unknown types add nothing. A null list makes the foreach throw, which GetErrorMessage
        /// catches.
        /// </summary>
        private string GetAdditionalDebugInfos(List<AdditionalDebugInfo> additionalDebugInfos)
        {
            StringBuilder debugInfoBuilder = new StringBuilder();
            foreach (AdditionalDebugInfo debugInfo in additionalDebugInfos)
            {
                switch (debugInfo?.type)
                {
                    case LogArgT.FTL_LOG_ARG_END:
                        break;
                    case LogArgT.FTL_LOG_ARG_EXPECTED_TOKEN_TYPE:
                        int expectedTokenInt = System.Convert.ToInt32((debugInfo as AdditionalDebugInfoExpectedTokenType)?.expectedToken);
                        // An expected token is shown only when the map knows it. Unknown tokens
                        // add nothing.
                        if (_mapTokenTypes != null && _mapTokenTypes.tokens.ContainsKey(expectedTokenInt))
                        {
                            string expectedToken = _mapTokenTypes.tokens[expectedTokenInt];
                            debugInfoBuilder.Append(" " + Resources.Resources.Error_FTLValidator_ExpectedToken + " [" + expectedToken + "]");
                        }
                        break;
                    case LogArgT.FTL_LOG_ARG_GOT_TOKEN_TYPE:
                        int gotTokenInt = System.Convert.ToInt32((debugInfo as AdditionalDebugInfoGotTokenType)?.gottenToken);
                        string gotTokenString = "";
                        // Unlike the expected token, a got token is always appended while the map
                        // exists, as empty brackets "[]" when the token is unknown.
                        if (_mapTokenTypes != null)
                        {
                            if (_mapTokenTypes.tokens.ContainsKey(gotTokenInt))
                                gotTokenString = _mapTokenTypes.tokens[gotTokenInt];
                            debugInfoBuilder.Append(" " + Resources.Resources.Error_FTLValidator_GotToken + " [" + gotTokenString + "]");
                        }
                        break;
                    case LogArgT.FTL_LOG_ARG_IDENTIFIER:
                        debugInfoBuilder.Append(" [" + (debugInfo as AdditionalDebugInfoIdentifier)?.identifiername + "]");
                        break;
                    case LogArgT.FTL_LOG_ARG_CALLLIST:
                        // A call list becomes a "FTL callstack" block with one line per element.
                        // The element's line number is left out when it is -1.
                        CallListElement[] callList = (debugInfo as AdditionalDebugInfoCallList)?.callList.ToArray();
                        if (callList != null)
                        {

                            StringBuilder callStackString = new StringBuilder();
                            callStackString.Append("\n\nFTL callstack:\n");
                            foreach (CallListElement element in callList)
                            {
                                string lineOfCallString = element?.lineOfCall != -1 ? Resources.Resources.Error_FTLValidator_Line + ": " + element?.lineOfCall + " " : "";
                                callStackString.Append(lineOfCallString + Resources.Resources.Error_FTLValidator_Name + ": " + element?.name + "\n");
                            }

                            debugInfoBuilder.Append(" " + callStackString);
                        }
                        break;
                }
            }

            return debugInfoBuilder.ToString();
        }

        /// <summary>
        /// Marks the given result invalid with the cancellation text and returns that same
        /// instance. ValidateAsync returns it alone as the whole result list.
        /// </summary>
        private static IFTLValidationResult CreateCancellationRequestedResult(IFTLValidationResult ftlValidationResult)
        {
            ftlValidationResult.IsValid = false;
            ftlValidationResult.ErrorMessage =
                string.Format(Resources.Resources.Error_CanceledValidation);
            return ftlValidationResult;
        }
    }
}
