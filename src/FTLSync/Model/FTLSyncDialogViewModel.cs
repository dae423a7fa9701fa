/*
 * Drives the synchronization dialog from comparison to transfer. CompareAsync points both
 * repositories at the project and the online device, gathers the items in the scope of the
 * selected object and rebuilds CompareItems in a fixed row order. The shift commands move actions
 * across all rows. SyncAsync validates, walks the rows in that order through
 * ApplySelectedActionsAsync and TransferAsync, then compares again or asks to close. IsBusy, the
 * current cancellation source and the failed-compare flag are shared: no compare or sync starts
 * while another runs, and a sync is refused after a failed compare.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Zallevia.Robotics.FTLFileSystem;
using Zallevia.Robotics.FTLSync.Interface;
using Zallevia.Robotics.FTLSync.Repositories;
using Zallevia.Robotics.FTLSync.Services;
using Zallevia.Robotics.FTLSync.UI;
using Zallevia.Robotics.FTLValidation;
using Zallevia.Robotics.Helper;
using Zallevia.Robotics.Robot.RobotObjectHandle;

namespace Zallevia.Robotics.FTLSync.Model
{
    /// <summary>
    /// View model of the synchronization dialog: compares the FTL items of the project with those
    /// on the controller, lets the user choose the action of each, validates and applies them.
    /// </summary>
    public class FTLSyncDialogViewModel : ObservableBase, IDisposable
    {
        private readonly int _projectHandle;
        /// <summary>
        /// Guid.Empty means nothing is selected, so LoadCompareItemsAsync compares the items of
        /// every robot.
        /// </summary>
        private readonly Guid _codesysObjectGuid;
        private readonly CompareMode _compareMode;
        private readonly IFTLSyncFileRepository _localRepository;
        private readonly IFTLRemoteSyncFileRepository _remoteRepository;
        private readonly IFTLSyncService _localSyncService;
        private readonly IFTLRemoteSyncService _remoteSyncService;
        /// <summary>
        /// Replaced at the start of every compare and sync; Cancel and Dispose cancel whichever
        /// source was created last.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        private bool _isBusy;
        /// <summary>
        /// Set when the last compare threw and cleared when a new compare starts; while it is set,
        /// SyncAsync does nothing.
        /// </summary>
        private bool _compareFailed;
        private string _statusText;

        public FTLSyncDialogViewModel(int projectHandle, Guid codesysObjectGuid, CompareMode compareMode,
            IFTLSyncFileRepository localRepository, IFTLRemoteSyncFileRepository remoteRepository,
            IFTLSyncService localSyncService, IFTLRemoteSyncService remoteSyncService)
        {
            _projectHandle = projectHandle;
            _codesysObjectGuid = codesysObjectGuid;
            _compareMode = compareMode;
            _localRepository = localRepository;
            _remoteRepository = remoteRepository;
            _localSyncService = localSyncService;
            _remoteSyncService = remoteSyncService;

            // The commands start the async operations without awaiting them; CompareAsync and
            // SyncAsync catch their own exceptions and report them in Messages. Every guard
            // returns true, so the commands are always enabled and the IsBusy checks inside the
            // methods decide what runs.
            ShiftAllSelectedActionsLeftCommand = new ActionCommand(() => ShiftAllSelectedActions(item => item.ShiftSelectedActionLeft()), () => true);
            ShiftAllSelectedActionsRightCommand = new ActionCommand(() => ShiftAllSelectedActions(item => item.ShiftSelectedActionRight()), () => true);
            CompareCommand = new ActionCommand(() => CompareAsync(), () => true);
            ValidateCommand = new ActionCommand(() => ValidateAsync(), () => true);
            SyncCommand = new ActionCommand(() => SyncAsync(), () => true);
            CancelCommand = new ActionCommand(Cancel, () => true);
        }

        /// <summary>
        /// The view model over the project's and the controller's repository and sync service.
        /// </summary>
        public static FTLSyncDialogViewModel Create(int projectHandle, Guid codesysObjectGuid, CompareMode compareMode)
        {
            // Each call builds new repositories and services, so two view models share none of
            // them.
            return new FTLSyncDialogViewModel(projectHandle, codesysObjectGuid, compareMode,
                new FTLSyncFileRepository(), new FTLRemoteSyncFileRepository(),
                new FTLSyncService(), new FTLRemoteSyncService());
        }

        /// <summary>
        /// Raised when the dialog should close, after a cancel while idle or a sync that asks for
        /// it.
        /// </summary>
        public event EventHandler CloseRequested;

        public event EventHandler<SyncResult> SyncFinished;

        public ICommand ShiftAllSelectedActionsLeftCommand { get; }
        public ICommand ShiftAllSelectedActionsRightCommand { get; }
        public ICommand CompareCommand { get; }
        public ICommand ValidateCommand { get; }
        public ICommand SyncCommand { get; }
        public ICommand CancelCommand { get; }

        /// <summary>
        /// The rows of the dialog: robot variables, then each project followed by its variables
        /// and its programs.
        /// </summary>
        public AdvancedObservableCollection<FTLCompareItemBase> CompareItems { get; } = new AdvancedObservableCollection<FTLCompareItemBase>();

        public ObservableCollection<FTLSyncMessage> Messages { get; } = new ObservableCollection<FTLSyncMessage>();

        public bool CloseOnSuccess { get; set; }

        public bool IsBusy
        {
            get => _isBusy;
            private set
            {
                _isBusy = value;
                OnPropertyChanged(nameof(IsBusy));
            }
        }

        public string StatusText
        {
            get => _statusText;
            private set
            {
                _statusText = value;
                OnPropertyChanged(nameof(StatusText));
            }
        }

        /// <summary>
        /// Moves every row one step from its own action: a project row hands its new action to its
        /// children, so each child gets its own action back before it is shifted.
        /// </summary>
        private void ShiftAllSelectedActions(Action<FTLCompareItemBase> shift)
        {
            // The snapshot is taken before any shift, because shifting a project row overwrites
            // the actions of its non-equal children. Example, shifting right: the project is None
            // and a child is ToLocal. The project moves to ToTarget and pushes ToTarget to the
            // child; the child is then restored to ToLocal and shifted to None.
            var actions = CompareItems.ToDictionary(item => item, item => item.SelectedAction);
            foreach (var item in CompareItems)
            {
                item.SelectedAction = actions[item];
                shift(item);
            }
        }

        /// <summary>
        /// Reads both sides (all robots, or the robot, project, variables or program selected) and
        /// rebuilds the rows.
        /// </summary>
        public async Task CompareAsync()
        {
            // A second compare while busy returns at once, which is why SyncAsync calls this only
            // after it has cleared IsBusy.
            if (IsBusy)
                return;

            IsBusy = true;
            StatusText = Resources.Resources.SyncDialogAnimationTextRefreshing;
            _cancellationTokenSource = new CancellationTokenSource();
            try
            {
                // Old rows are disposed and removed before loading, and new rows are added only at
                // the end of the load, so after a failed load the list stays empty and the error
                // message is the only result.
                ClearCompareItems();
                _compareFailed = false;
                await LoadCompareItemsAsync(_cancellationTokenSource.Token);
            }
            catch (Exception ex)
            {
                _compareFailed = true;
                Messages.Add(new FTLSyncMessage(false, FTLSyncHelper.SyncMessageType.Error, null, Resources.Resources.FTLSync_Error_Message + " " + ex.Message));
            }
            finally
            {
                StatusText = null;
                IsBusy = false;
            }
        }

        private async Task LoadCompareItemsAsync(CancellationToken ct)
        {
            // Both repositories and the remote sync service are pointed at the current project and
            // online device, and both caches are cleared before anything is gathered.
            var onlineDevice = CoDeSysHelper.GetOnlineDevice(_projectHandle);
            _localRepository.SetProject(_projectHandle);
            _remoteRepository.SetProject(_projectHandle);
            _remoteRepository.SetDevice(onlineDevice);
            _remoteSyncService.SetDevice(onlineDevice);
            _localRepository.ClearCache();
            _remoteRepository.ClearCache();

            var localProjects = new List<FTLFileSystem.FTLProject>();
            var remoteProjects = new List<FTLFileSystem.FTLProject>();
            var robotVariablesObjects = new List<IRobotVariablesObject>();
            // The selected object sets the scope, and the first matching case wins for an object
            // that implements several of these interfaces. A robot brings all its projects and its
            // robot variables. A project, project variables or program object brings its single
            // project. No selection, or any other type, brings every project and the variables of
            // every robot.
            object selectedObject = _codesysObjectGuid == Guid.Empty ? null : APEnvironment.ObjectMgr.GetObjectToRead(_projectHandle, _codesysObjectGuid)?.Object;
            switch (selectedObject)
            {
                case IRobotObjectHandle robotObjectHandle:
                    localProjects.AddRange(await _localRepository.GatherFtlSyncDataAsync(robotObjectHandle, true, ct) ?? new FTLFileSystem.FTLProject[0]);
                    remoteProjects.AddRange(await _remoteRepository.GatherFtlSyncDataAsync(robotObjectHandle, true, ct) ?? new FTLFileSystem.FTLProject[0]);
                    robotVariablesObjects.Add(FTLHelper.GetRobotVariablesObject(_projectHandle, robotObjectHandle));
                    break;
                case IRobotVariablesObject robotVariablesObject:
                    robotVariablesObjects.Add(robotVariablesObject);
                    break;
                case IFTLProjectObject projectObject:
                    localProjects.Add(await _localRepository.GatherFtlSyncDataAsync(projectObject, true, ct));
                    remoteProjects.Add(await _remoteRepository.GatherFtlSyncDataAsync(projectObject, true, ct));
                    break;
                case IFTLProjectVariablesObject projectVariablesObject:
                    localProjects.Add(await _localRepository.GatherFtlSyncDataAsync(projectVariablesObject, true, ct));
                    remoteProjects.Add(await _remoteRepository.GatherFtlSyncDataAsync(projectVariablesObject, true, ct));
                    break;
                case IFTLProgramObject programObject:
                    localProjects.Add(await _localRepository.GatherFtlSyncDataAsync(programObject, true, ct));
                    remoteProjects.Add(await _remoteRepository.GatherFtlSyncDataAsync(programObject, true, ct));
                    break;
                default:
                    localProjects.AddRange(await _localRepository.GatherFtlSyncDataAsync(true, ct) ?? new FTLFileSystem.FTLProject[0]);
                    remoteProjects.AddRange(await _remoteRepository.GatherFtlSyncDataAsync(true, ct) ?? new FTLFileSystem.FTLProject[0]);
                    robotVariablesObjects.AddRange(CoDeSysHelper.GetRobotObjectHandles(_projectHandle).Select(robot => FTLHelper.GetRobotVariablesObject(_projectHandle, robot)));
                    break;
            }

            var items = new List<FTLCompareItemBase>();
            foreach (var robotVariablesObject in robotVariablesObjects.Where(robotVariables => robotVariables != null))
            {
                FTLFile localFile = await _localRepository.GatherFtlSyncDataAsync(robotVariablesObject, true, ct);
                FTLFile remoteFile = await _remoteRepository.GatherFtlSyncDataAsync(robotVariablesObject, true, ct);
                if (localFile != null || remoteFile != null)
                {
                    items.Add(new RobotVariablesCompareItem(localFile, remoteFile, _compareMode));
                }
            }

            // Null projects are dropped here, since the single-project cases add whatever each
            // repository returns.
            remoteProjects.RemoveAll(project => project == null);
            foreach (var localProject in localProjects.Where(project => project != null))
            {
                // Projects pair by path, ignoring case; a paired remote project is removed so it
                // matches only once, and the ones left over become remote-only rows after all
                // local ones.
                var remoteProject = remoteProjects.FirstOrDefault(project => string.Equals(project.Path, localProject.Path, StringComparison.InvariantCultureIgnoreCase));
                remoteProjects.Remove(remoteProject);
                AddProjectItems(items, new FTLProjectCompareItem(localProject, remoteProject, _compareMode));
            }
            foreach (var remoteProject in remoteProjects)
            {
                AddProjectItems(items, new FTLProjectCompareItem(null, remoteProject, _compareMode));
            }

            // All rows are added in one call at the end, so CompareItems is filled only after
            // every read has finished. The order is robot variables rows first, then each project
            // followed directly by its children, and ApplySelectedActionsAsync relies on this
            // order.
            CompareItems.Add(items);
        }

        private static void AddProjectItems(List<FTLCompareItemBase> items, FTLProjectCompareItem projectItem)
        {
            items.Add(projectItem);
            // Children go right after their project, so the sync visits a project before its
            // variables and programs.
            items.AddRange(projectItem.ChildCompareItems);
        }

        private void ClearCompareItems()
        {
            // Project items dispose their own variables and program items.
            foreach (var item in CompareItems.Where(item => item is FTLProjectCompareItem || item is RobotVariablesCompareItem).ToList())
            {
                item.Dispose();
            }
            CompareItems.Clear();
        }

        /// <summary>
        /// Validates the FTL code (all of it, or the selected object); returns false and lists the
        /// errors when any is found.
        /// </summary>
        public async Task<bool> ValidateAsync()
        {
            StatusText = Resources.Resources.SyncDialogAnimationTextValidating;
            // SelectedObject mode validates only the selected object; every other mode validates
            // everything.
            string syncCommandType = _compareMode == CompareMode.SelectedObject ? FTLSyncHelper.SyncCommandTypes.SelectedObject : FTLSyncHelper.SyncCommandTypes.Full;
            List<FTLSyncMessage> validationMessages = await new FTLValidator(false).ExecuteValidationCommandAsync(new[] { syncCommandType }, returnErrorMessages: true);
            // Messages is replaced by this validation's messages, so earlier compare or sync
            // messages disappear.
            Messages.Clear();
            foreach (var message in validationMessages)
            {
                Messages.Add(message);
            }
            StatusText = null;
            // True when no message is an error that did not succeed; an empty list also counts as
            // valid.
            return validationMessages.All(message => message.OperationSucceeded || message.SyncMessageType != FTLSyncHelper.SyncMessageType.Error);
        }

        /// <summary>
        /// Validates, then applies the selected action of every row and compares again; nothing is
        /// done while the last compare failed, so its message stays.
        /// </summary>
        public async Task<SyncResult> SyncAsync()
        {
            // A refused sync returns an unsuccessful result without raising SyncFinished.
            if (IsBusy || _compareFailed)
                return new SyncResult(false, CloseOnSuccess);

            IsBusy = true;
            _cancellationTokenSource = new CancellationTokenSource();
            var result = new SyncResult(false, CloseOnSuccess);
            try
            {
                // A failed validation leaves the result unsuccessful and the validator's messages
                // in place, and nothing is transferred.
                if (await ValidateAsync())
                {
                    StatusText = Resources.Resources.SyncDialogAnimationTextSyncing;
                    result.IsSuccessFul = await ApplySelectedActionsAsync(_cancellationTokenSource.Token);
                    Messages.Add(result.IsSuccessFul
                        ? new FTLSyncMessage(true, FTLSyncHelper.SyncMessageType.Info, null, Resources.Resources.Information_SynchronizationCompleted_Message)
                        : new FTLSyncMessage(false, FTLSyncHelper.SyncMessageType.Error, null, Resources.Resources.SyncDialogErrorMessageSyncFailed));
                }
            }
            catch (Exception ex)
            {
                Messages.Add(new FTLSyncMessage(false, FTLSyncHelper.SyncMessageType.Error, null, Resources.Resources.FTLSync_Error_Message + " " + ex.Message));
            }
            finally
            {
                StatusText = null;
                IsBusy = false;
            }

            // Raised after IsBusy is cleared, on both success and failure. A successful sync then
            // either requests closing, when CloseOnSuccess was set as the sync began (the result
            // captured it), or compares again so the rows show the new state.
            SyncFinished?.Invoke(this, result);
            if (result.IsSuccessFul && result.CloseOnSuccess)
            {
                CloseRequested?.Invoke(this, EventArgs.Empty);
            }
            else if (result.IsSuccessFul)
            {
                await CompareAsync();
            }
            return result;
        }

        /// <summary>
        /// A project is created before its items and, once deleted, its items are skipped.
        /// </summary>
        private async Task<bool> ApplySelectedActionsAsync(CancellationToken ct)
        {
            // Every row is tried even after a failure; success ends up false if any transfer
            // returned false. A cancel returns false before the next row.
            var success = true;
            FTLProjectCompareItem deletedProjectItem = null;
            // Iterates a copy of the rows in their built order; a project row always comes before
            // its own children, so a created project exists before its items are written.
            foreach (var item in CompareItems.ToList())
            {
                if (ct.IsCancellationRequested)
                    return false;
                if (item.SelectedAction == SyncAction.None)
                    continue;

                switch (item)
                {
                    case FTLProjectCompareItem projectItem:
                        deletedProjectItem = null;
                        success &= await TransferAsync(item.SelectedAction, projectItem.LocalProject, projectItem.RemoteProject,
                            (service, project) => service.WriteFTLProjectAsync(_projectHandle, project, false, ct),
                            (service, project) => service.DeleteFTLProjectAsync(_projectHandle, project, ct));
                        // ToTarget with no local project, or ToLocal with no remote one, means the
                        // transfer deleted the project, so its variables and programs that follow
                        // are skipped.
                        if ((item.SelectedAction == SyncAction.ToTarget && projectItem.LocalProject == null) || (item.SelectedAction == SyncAction.ToLocal && projectItem.RemoteProject == null))
                        {
                            deletedProjectItem = projectItem;
                        }
                        break;
                    case FTLProjectVariablesCompareItem variablesItem:
                        // The membership check limits the skip to the children of the deleted
                        // project.
                        if (deletedProjectItem?.ProjectVariablesCompareItem == variablesItem)
                            continue;
                        success &= await TransferAsync(item.SelectedAction, variablesItem.LocalVariablesFile, variablesItem.RemoteVariablesFile,
                            (service, file) => service.WriteFTLFileAsync(_projectHandle, file, ct),
                            (service, file) => service.DeleteFTLFileAsync(_projectHandle, file, ct));
                        break;
                    case FTLProgramCompareItem programItem:
                        if (deletedProjectItem?.ProgramCompareItems.Contains(programItem) == true)
                            continue;
                        success &= await TransferAsync(item.SelectedAction, programItem.LocalProgram, programItem.RemoteProgram,
                            (service, program) => service.WriteFTLProgramAsync(_projectHandle, program, ct),
                            (service, program) => service.DeleteFTLProgramAsync(_projectHandle, program, ct));
                        break;
                    case RobotVariablesCompareItem robotVariablesItem:
                        success &= await TransferAsync(item.SelectedAction, robotVariablesItem.LocalVariablesFile, robotVariablesItem.RemoteVariablesFile,
                            (service, file) => service.WriteFTLFileAsync(_projectHandle, file, ct),
                            (service, file) => service.DeleteFTLFileAsync(_projectHandle, file, ct));
                        break;
                }
            }
            return success;
        }

        /// <summary>
        /// ToTarget writes the project's item to the controller, or deletes the controller's item
        /// when the project has none; ToLocal does the same the other way.
        /// </summary>
        private Task<bool> TransferAsync<T>(SyncAction action, T local, T remote, Func<IFTLSyncService, T, Task<bool>> write, Func<IFTLSyncService, T, Task<bool>> delete) where T : class
        {
            // Example: ToTarget with a local program and no remote one writes the local program
            // through the remote service; ToTarget with only a remote program deletes it through
            // the remote service. Any action other than ToTarget is handled as ToLocal, but rows
            // with None never reach this method.
            IFTLSyncService targetService = action == SyncAction.ToTarget ? _remoteSyncService : _localSyncService;
            T source = action == SyncAction.ToTarget ? local : remote;
            T target = action == SyncAction.ToTarget ? remote : local;
            return source != null ? write(targetService, source) : delete(targetService, target);
        }

        /// <summary>
        /// Stops a running compare or sync; when nothing runs, asks to close the dialog.
        /// </summary>
        public void Cancel()
        {
            // While busy, a cancel only requests cancellation; the running operation stops where
            // it observes the token, clears IsBusy and keeps the dialog open.
            if (IsBusy)
            {
                StatusText = Resources.Resources.SyncDialogAnimationTextAborting;
                _cancellationTokenSource?.Cancel();
                return;
            }
            CloseRequested?.Invoke(this, EventArgs.Empty);
        }

        public void Dispose()
        {
            // Cancels any running operation and disposes the rows, which also detaches their file
            // handlers.
            _cancellationTokenSource?.Cancel();
            ClearCompareItems();
        }
    }
}
