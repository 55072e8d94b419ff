/*
 * Manages the NC program loaded at the machine control. OpenProgram parses a local file with a
 * fresh interpreter and copies the main file and its subroutines into the NC repository.
 * InitializeProgramAtControl then syncs the repository to the remote side, switches the task to
 * AUTO and opens the main file's remote path. GenerateRestartProgram builds a second program from
 * a selected block and makes it active when the build succeeds, while RevertToMain and
 * UnloadProgram return the control to the main program or to a do-nothing sentinel file. Locked is
 * set when a load, restart or unload starts and cleared in the asynchronous callbacks; Enabled
 * combines service readiness with !Locked. Sampled motion lines are looked up in a line-number
 * index of the active document to drive ActiveBlock, and each unlock records LastExecuted.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Solsarel.Cnc.Configuration;
using Solsarel.Cnc.Interp;
using Solsarel.Cnc.Interp.Gui;
using Solsarel.Cnc.Machine.Pose;
using Solsarel.Core;
using Solsarel.Core.Command;
using Solsarel.Core.Factory;
using Solsarel.Core.Files;
using Solsarel.Core.Reactive;
using Solsarel.Core.Tasks;
using Bellefen.Core;
using Bellefen.Core.Interface;
using Bellefen.Service;
using ReactiveUI;
using Serilog;

namespace Solsarel.Cnc.Machine.Automatic
{
    /// <summary>
    /// Owns at most one main program and one restart program at a time. Documents is null and the
    /// unsaved state is always false, so callers work only through ActiveDocument.
    /// </summary>
    public class MachineNcProgramWorkspace :
        ReactiveUI.ReactiveObject,
        Interp.INcProgramWorkspace,
        Solsarel.Core.Workspace.IWorkspace<NcProgram>,
        ILastExecutedProvider,
        IDisposable
    {
        // Do-nothing program the interpreter is switched to when a program
        // is unloaded.
        private const string NoProgramSentinelFileName = "mint_no_program.ngc";
        /// <summary>
        /// Holds the connections of the published pipelines built in the constructor; Dispose(bool)
        /// disposes it.
        /// </summary>
        private readonly IDisposable cleanup_ = null;
        /// <summary>
        /// Makes a second Dispose call a no-op.
        /// </summary>
        private bool disposed_ = false;

        private readonly ISchedulerProvider schedulerProvider_ = null;
        private readonly IFactory<INcInterp, NcInterpFactoryArgs> interpFactory_ = null;
        private readonly TaskStatusTopic taskTopic_ = null;
        private readonly MotionStatusTopic motionTopic_ = null;
        private readonly ICommandService command_ = null;
        private readonly NcWorkspaceConfig config_ = null;
        private readonly IPositionProvider positionProvider_ = null;
        private readonly ICommandHandler<SyncRemoteCommand> syncHandler_ = null;
        private readonly INcRestartBuilder ncRestartBuilder_ = null;
        /// <summary>
        /// Shows operator-facing error messages when a load, restart load or unload fails.
        /// </summary>
        private readonly ICommandHandler<MachineErrorMessageCommand> errorNotifier_ = null;

        /// <summary>
        /// Maps a block's line number to its block for the active document. It is rebuilt on every
        /// ActiveDocument assignment, so the motion-line lookup always matches the program
        /// currently shown.
        /// </summary>
        private Dictionary<int, NcCodeBlock> activeDocumentBlocksByLineNumber_ = new Dictionary<int, NcCodeBlock>();

        /// <summary>
        /// Last combined readiness of the command, task and motion topics. Both the readiness
        /// pipeline and the lock pipeline combine it with !Locked to recompute Enabled.
        /// </summary>
        private bool servicesReady_ = false;
        private bool enabled_ = false;
        /// <summary>
        /// True only when all three services are ready and the workspace is not locked. OpenProgram
        /// silently does nothing while it is false.
        /// </summary>
        public bool Enabled
        {
            get => enabled_;
            private set => this.RaiseAndSetIfChanged(ref enabled_, value);
        }
        public IObservable<bool> EnabledObs { get; private set; }
        private bool locked_ = false;
        /// <summary>
        /// Set while a load, restart or unload is in progress, or after Lock(). UnloadProgram and
        /// Lock return early while it is set.
        /// </summary>
        public bool Locked
        {
            get => locked_;
            private set => this.RaiseAndSetIfChanged(ref locked_, value);
        }
        public IObservable<bool> LockedObs { get; private set; }
        private NcCodeBlock activeBlock_ = null;
        /// <summary>
        /// Block currently highlighted. The motion-line pipeline sets it, Lock, UnloadProgram and
        /// RevertToMain clear it, and Unlock resets it to the first block of the active document.
        /// </summary>
        public NcCodeBlock ActiveBlock
        {
            get => activeBlock_;
            private set => this.RaiseAndSetIfChanged(ref activeBlock_, value);
        }
        public IObservable<NcCodeBlock> ActiveBlockObs { get; }
        private NcLastExecutedInfo lastExecuted_ = null;
        /// <summary>
        /// Snapshot of the block, interpreter position and work offset index, taken whenever Locked
        /// goes false with a document loaded. Lock, UnloadProgram and GenerateRestartProgram clear
        /// it.
        /// </summary>
        public NcLastExecutedInfo LastExecuted
        {
            get => lastExecuted_;
            private set => this.RaiseAndSetIfChanged(ref lastExecuted_, value);
        }

        public IObservable<NcLastExecutedInfo> LastExecutedObs { get; }
        private NcProgram mainProgram_ = null;
        private NcProgram restartProgram_ = null;
        private NcProgram activeDocument_ = null;
        /// <summary>
        /// Besides storing the value, the setter rebuilds the line index and raises
        /// RestartIsActive, which depends on ActiveDocument.
        /// </summary>
        public NcProgram ActiveDocument
        {
            get => activeDocument_;
            set
            {
                this.RaiseAndSetIfChanged(ref activeDocument_, value);

                // Runs even when the assigned value is unchanged; a null document yields an empty
                // index.
                activeDocumentBlocksByLineNumber_ = BuildBlockIndex(activeDocument_);

                this.RaisePropertyChanged(nameof(RestartIsActive));
            }

        }
        public bool ActiveDocumentUnsaved => false;
        public IObservable<bool> ActiveDocumentUnsavedObs => Observable.Return(false);
        public DynamicData.IObservableList<NcProgram> Documents => null;
        /// <summary>
        /// Reference comparison, so it is true only while the restart program object itself is the
        /// active document.
        /// </summary>
        public bool RestartIsActive =>
            ActiveDocument != null
            && restartProgram_ != null
            && ActiveDocument == restartProgram_;
        /// <summary>
        /// File-name part of the active main file. It is empty with no active document, and null
        /// when the main file or its NcFile is missing, because Path.GetFileName passes null
        /// through.
        /// </summary>
        public string Title
        {
            get
            {
                if (ActiveDocument == null)
                {
                    return string.Empty;
                }

                return Path.GetFileName(ActiveDocument.InterpMainFile?.File?.FileName);
            }
        }

        /// <summary>
        /// Rejects each null dependency with ArgumentNullException, then builds and connects every
        /// pipeline at once. Their connections are kept in cleanup_, so the workspace is live as
        /// soon as it is constructed.
        /// </summary>
        public MachineNcProgramWorkspace(
            ISchedulerProvider schedulerProvider,
            IPositionProvider positionProvider,
            IFactory<INcInterp, NcInterpFactoryArgs> interpFactory,
            ICommandService command,
            IStatusService status,
            NcWorkspaceConfig config,
            ICommandHandler<SyncRemoteCommand> syncHandler,
            INcRestartBuilder ncRestartBuilder,
            ICommandHandler<MachineErrorMessageCommand> errorNotifier)
        {
            schedulerProvider_ =
                schedulerProvider
                ?? throw new ArgumentNullException(nameof(schedulerProvider));
            positionProvider_ =
                positionProvider
                ?? throw new ArgumentNullException(nameof(positionProvider));
            interpFactory_ =
                interpFactory
                ?? throw new ArgumentNullException(nameof(interpFactory));
            command_ =
                command
                ?? throw new ArgumentNullException(nameof(command));
            // A null status and a status lacking either topic both report the "status" parameter.
            motionTopic_ =
                status?.MotionStatusTopic
                ?? throw new ArgumentNullException(nameof(status));
            taskTopic_ =
                status?.TaskStatusTopic
                ?? throw new ArgumentNullException(nameof(status));
            config_ =
                config
                ?? throw new ArgumentNullException(nameof(config));
            syncHandler_ =
                syncHandler
                ?? throw new ArgumentNullException(nameof(syncHandler));
            ncRestartBuilder_ =
                ncRestartBuilder
                ?? throw new ArgumentNullException(nameof(ncRestartBuilder));
            errorNotifier_ =
                errorNotifier
                ?? throw new ArgumentNullException(nameof(errorNotifier));

            //-Enabled
            var svcenabled =
                this.WhenAnyValue(
                    x => x.command_.Ready,
                    x => x.taskTopic_.Ready,
                    x => x.motionTopic_.Ready,
                    (bool cmd, bool t, bool m) => cmd && t && m)
                    .Do(x => {
                        // Stored before Enabled is computed, so later lock transitions recompute
                        // Enabled from the latest readiness.
                        servicesReady_ = x;
                        Enabled = x && !Locked;
                    })
                    .StartWith(taskTopic_.Ready)
                    .ObserveOn(schedulerProvider_.Immediate)
                    .Publish(servicesReady_);
            // EnabledObs replays Enabled with duplicates removed, starting from the current
            // ready-and-unlocked value. Publish with an initial value hands late subscribers the
            // latest value.
            var taskmode =
                this.WhenAnyValue(x => x.Enabled)
                    .StartWith(servicesReady_ && !Locked)
                    .DistinctUntilChanged()
                    .ObserveOn(schedulerProvider_.Immediate)
                    .Publish(enabled_);
            //--Interface
            EnabledObs = taskmode;
            // Current motion line, sampled on the default scheduler.
            var motionlineupdated =
                Observable
                    .FromEventPattern(
                        h => motionTopic_.MotionProcessingStatusChanged += h,
                        h => motionTopic_.MotionProcessingStatusChanged -= h)
                    .ObserveOn(schedulerProvider_.Default)
                    .Sample(TimeSpan.FromMilliseconds(150))
                    .Select(_ => motionTopic_.MotionLine);
            var activeblock =
                motionlineupdated
                    .DistinctUntilChanged()
                    .Select(motionLine =>
                    {
                        // Only in AUTO can the toolpath be followed by motion line
                        // number; outside AUTO retain the last known highlight.
                        if (taskTopic_.TaskMode != TaskMode.AUTO)
                        {
                            return ActiveBlock;
                        }

                        if (ActiveDocument == null
                            || activeDocumentBlocksByLineNumber_ == null)
                        {
                            return null;
                        }

                        // The index lookup is a dictionary probe, so a highlight costs the same
                        // for any program length.
                        return activeDocumentBlocksByLineNumber_.TryGetValue(
                            motionLine, out NcCodeBlock block) ? block : ActiveBlock;
                    })
                    .Do(x =>
                    {
                        ActiveBlock = x;
                    })
                    .Publish(ActiveBlock);
            ActiveBlockObs = activeblock;

            // On each transition to unlocked with a document loaded, LastExecuted records the
            // active block, the interpreter position and the work offset index. The block is
            // recorded only for a Main run; restart runs record null. Enabled is recomputed on
            // both locking and unlocking. The StartWith(false) start runs this once at
            // construction, when no document exists and only Enabled is computed.
            var lockstatus =
                this.WhenAnyValue(x => x.Locked)
                    .StartWith(false)
                    .DistinctUntilChanged()
                    .ObserveOn(schedulerProvider_.Immediate)
                    .Do(islocked =>
                    {
                        if (!islocked
                            && ActiveDocument != null)
                        {
                            NcCodeBlock activeBlock =
                                ActiveDocument.RunType == NcProgramRunType.Main
                                ? ActiveBlock
                                : null;
                            LastExecuted =
                                new NcLastExecutedInfo(
                                    activeBlock,
                                    positionProvider_.RelativePosition.InterpPosition,
                                    positionProvider_?.ActiveWorkOffset?.Index ?? 1);
                        }
                        Enabled = servicesReady_ && !Locked;
                    })
                    .Publish(Locked);
            LockedObs = lockstatus;

            var titledsub =
                this.WhenAnyValue(x => x.ActiveDocument)
                    .ObserveOn(schedulerProvider_.Immediate)
                    .Subscribe(_ =>
                    {
                        // Title is computed rather than stored, so its change must be raised
                        // whenever ActiveDocument changes.
                        this.RaisePropertyChanged(nameof(Title));
                    });

            // LastExecutedObs starts with the current snapshot and then follows every change,
            // including resets to null.
            var lastexecutedsub =
                this.WhenAnyValue(x => x.LastExecuted)
                    .StartWith(LastExecuted)
                    .ObserveOn(schedulerProvider_.Immediate)
                    .Publish(LastExecuted);
            LastExecutedObs = lastexecutedsub;

            // All pipelines are connected here; disposing cleanup_ disconnects them together.
            var presubcleanup =
                new CompositeDisposable(
                    svcenabled.Connect(),
                    taskmode.Connect(),
                    activeblock.Connect(),
                    lockstatus.Connect(),
                    titledsub,
                    lastexecutedsub.Connect()
                );
            cleanup_ = presubcleanup;
        }

        /// <summary>
        /// Throws for a null path and silently returns while not Enabled. It rejects a name that
        /// equals a system NC file name unless the path contains the repository directory
        /// (case-insensitive, slash-normalized substring test). It also rejects names containing
        /// anything but letters, digits, '.', '_', '-' and whitespace. Locked is released by the
        /// sync callback after success, or directly on cancellation or any exception.
        /// </summary>
        public void OpenProgram(
            string localPath,
            NcPostMetaData ncPostMetaData,
            System.Threading.CancellationToken cancellationToken,
            IProgress<BackgroundTaskProgress> progress)
        {
            if (localPath == null)
            {
                throw new ArgumentNullException(nameof(localPath));
            }

            if (!Enabled)
            {
                return;
            }

            // Names are compared in upper case so the checks ignore case.
            string fnameUpper = Path.GetFileName(localPath).ToUpperInvariant();
            if (config_.SystemNcFileNames.FirstOrDefault(
                    x => x.ToUpperInvariant() == fnameUpper)
                != null
                && !localPath.NormalizeFileSlashes().ToUpperInvariant().Contains(
                    config_.NcRepositoryDirectory.NormalizeFileSlashes().ToUpperInvariant()))
            {
                throw new InvalidNcNameException(NcNameExceptionCode.NcNameConflict);
            }

            // For example, "part#1.ngc" is rejected for the '#', while "Part 1-a.ngc" passes.
            if (fnameUpper.Any(x =>
                    x != '.' && !char.IsLetterOrDigit(x)
                    && x != '_' && x != '-' && !char.IsWhiteSpace(x)))
            {
                throw new InvalidNcNameException(NcNameExceptionCode.BadName);
            }

            // Locked is set before any state changes, so Enabled drops and concurrent opens or
            // unloads are refused.
            Locked = true;

            try
            {
                // Removes any previous main and restart programs and their repository files before
                // loading.
                CloseProgram();

                FileInfo fileInfo = new FileInfo(localPath);

                mainProgram_ = new NcProgram
                {
                    RunType = NcProgramRunType.Main,
                    PostMetaData = ncPostMetaData
                };

                // Each open gets a fresh interpreter, so no state from an earlier parse carries
                // over.
                INcInterp interp = interpFactory_.Create(null);
                var progressHelper =
                    new WorkspaceProgressHelper(progress);
                progressHelper.ProgressState =
                    WorkspaceProgressState.Parsing;

                // The parse result and saved error are stored on the program rather than thrown,
                // so loading continues even when the interpreter reports an error.
                NcInterpCode interperror =
                    interp.OpenFile(
                        fileInfo.FullName,
                        ncPostMetaData,
                        cancellationToken,
                        progressHelper);
                mainProgram_.InterpCode = interperror;
                mainProgram_.InterpErrorMessage = interp.SavedError;
                mainProgram_.ProgramHasPlasma =
                    interp.MachineState.ProgramHasPlasma;
                mainProgram_.PlasmaPierceCount =
                    interp.MachineState.PlasmaPierceCount;

                progressHelper.ProgressState =
                    WorkspaceProgressState.Uploading;
                BackgroundTaskProgress progresscounter = new BackgroundTaskProgress();
                // The first FileTable entry is taken as the main file; an empty table makes First
                // throw, which the catch below turns into cleanup and rethrow.
                NcFile mainInterpFile = interp.FileTable.First().Value;
                int subroutinecount = 0;
                // Held as double so the percentage below is not integer division.
                double totalsubroutines =
                    interp.FileTable.Count;
                foreach (KeyValuePair<string, NcFile> kvp
                    in interp.FileTable)
                {
                    // Cancellation is checked before each copy. Files copied in earlier iterations
                    // are already recorded on mainProgram_, so CloseProgram removes them from the
                    // repository.
                    if (cancellationToken.IsCancellationRequested)
                    {
                        CloseProgram();
                        Locked = false;
                        return;
                    }

                    string shortname =
                        Path.GetFileName(kvp.Value.FileName);
                    // Both paths keep only the file name, joined to the configured repository or
                    // remote directory with '/' and then slash-normalized.
                    var aliasedfile =
                        new AliasedNcFile
                        {
                            File = kvp.Value,
                            RepositoryPath = string.Format(
                                CultureInfo.InvariantCulture,
                                "{0}/{1}",
                                config_.NcRepositoryDirectory,
                                shortname).NormalizeFileSlashes(),
                            RemotePath = string.Format(
                                CultureInfo.InvariantCulture,
                                "{0}/{1}",
                                config_.RemoteNcDirectory,
                                shortname).NormalizeFileSlashes()
                        };

                    // Protect sub/macros that share a filename with the system NC files
                    if (config_.SystemNcFileNames.FirstOrDefault(
                        x => x.ToUpperInvariant() == shortname.ToUpperInvariant()) == null)
                    {
                        // Overwrites any repository file of the same name left by an earlier copy.
                        File.Copy(aliasedfile.File.FileName, aliasedfile.RepositoryPath, overwrite: true);
                    }

                    // Reference comparison against the first FileTable entry picks out the main
                    // file.
                    if (kvp.Value == mainInterpFile)
                    {
                        mainProgram_.InterpMainFile = aliasedfile;
                    }
                    else
                    {
                        if (mainProgram_.SubroutineFiles == null)
                        {
                            mainProgram_.SubroutineFiles =
                                new List<AliasedNcFile>();
                        }

                        mainProgram_.SubroutineFiles.Add(aliasedfile);

                        subroutinecount++;
                        // Example: a table of four files (main plus three subroutines) reports 25,
                        // 50 and 75; the main file counts in the total but reports nothing.
                        progresscounter.TotalProgress =
                            (int)((subroutinecount / totalsubroutines) * 100);
                        progressHelper.Report(progresscounter);
                    }
                }

                // Assigned only after every file is copied, so the block index is built from the
                // complete main file.
                ActiveDocument = mainProgram_;
                // Locked stays true here; the sync callback in InitializeProgramAtControl clears
                // it.
                InitializeProgramAtControl();
            }
            catch
            {
                // Any failure removes partial state and repository copies, unlocks, and rethrows
                // the original exception.
                CloseProgram();
                Locked = false;
                throw;
            }
        }

        /// <summary>
        /// Builds the Restart program for the workspace-owned main NC program,
        /// commits the generated image into the NC repository and loads it
        /// at the control.
        /// </summary>
        public void GenerateRestartProgram(NcSelection restartSelection, NcProgramRunType runType)
        {
            // Silently ignored with no loaded main program or no selection.
            if (mainProgram_ == null
                || restartSelection == null)
            {
                return;
            }

            if (restartSelection.Block.LineNumber < 2)
            {
                return;
            }

            Locked = true;
            LastExecuted = null;

            // Deletes the previous restart file first; if that program was active, ActiveDocument
            // becomes null.
            CloseAndCleanupInternal(restartProgram_);
            restartProgram_ = null;

            string[] restartImage;
            // The builder gets its own fresh interpreter, and the image comes back through the out
            // parameter whatever the result code.
            NcInterpCode buildResult =
                ncRestartBuilder_.BuildRestartProgram(
                    restartSelection,
                    mainProgram_,
                    interpFactory_.Create(null),
                    runType,
                    out restartImage);

            restartProgram_ = new NcProgram { RunType = runType, RestartSourceProgram = mainProgram_, ProgramHasPlasma = mainProgram_.ProgramHasPlasma };

            // Commit the generated Restart file into the NC repository.
            string restartFileName =
                Path.GetFileName(
                    mainProgram_.InterpMainFile.File.FileName
                    .ToLowerInvariant()
                    .Replace(".ngc", "-jd2rst.ngc")
                    .Replace(".jd2job", "-jd2rst.ngc"));
            // The restart file name is the main file's lowercased name with its extension replaced
            // by a fixed suffix ending in .ngc, stored in the same repository and remote
            // directories.
            var committedLocalFile = new NcFile { RawContents = restartImage };
            var repositoryFile = new AliasedNcFile
            {
                File = committedLocalFile,
                RepositoryPath = string.Format(
                    CultureInfo.InvariantCulture,
                    "{0}/{1}",
                    config_.NcRepositoryDirectory,
                    restartFileName).NormalizeFileSlashes(),
                RemotePath = string.Format(
                    CultureInfo.InvariantCulture,
                    "{0}/{1}",
                    config_.RemoteNcDirectory,
                    restartFileName).NormalizeFileSlashes()
            };
            // The image is written to the repository even when the build failed, overwriting any
            // earlier restart file.
            File.WriteAllLines(repositoryFile.RepositoryPath, restartImage);

            restartProgram_.InterpMainFile = repositoryFile;

            // Fall back to the main program when the restart build failed.
            if (buildResult == NcInterpCode.Ok)
            {
                ActiveDocument = restartProgram_;
            }
            else
            {
                ActiveDocument = mainProgram_;
            }
            // Both outcomes are pushed to the control; Locked is released in the sync callback.
            InitializeProgramAtControl();
        }

        /// <summary>
        /// Syncs the repository to the remote side; on success it sets AUTO mode and, once that
        /// completes with Done, opens the active document's remote path. On sync failure the main
        /// program is closed entirely, while a restart program falls back to main. In every case
        /// Locked is cleared and doneInitialize runs once the sync result arrives.
        /// </summary>
        private void InitializeProgramAtControl(
            Action doneInitialize = null)
        {
            syncHandler_.Execute(
                new SyncRemoteCommand(
                    SyncRemoteDirection.ToRemote,
                    syncres =>
                    {
                        if (syncres == SyncResult.Success)
                        {
                            // ActiveDocument is read when the mode callback runs, not when this
                            // method was called.
                            command_.SendEmcTaskSetMode(
                                TaskMode.AUTO,
                                modeargs =>
                                {
                                    if (modeargs.CommandStatus
                                        == CommandStatusType.Done)
                                    {
                                        command_.SendEmcTaskPlanOpen(
                                            ActiveDocument.InterpMainFile?.RemotePath);
                                    }
                                });
                        }
                        else if (ActiveDocument == mainProgram_)
                        {
                            CloseProgram();

                            errorNotifier_.Execute(
                                new MachineErrorMessageCommand(
                                    "Program Loading Error",
                                    "Program load failed. Retry loading."));
                        }
                        else
                        {
                            // RevertToMain deletes the restart file and reopens the main program
                            // at the control without another sync.
                            RevertToMain();

                            errorNotifier_.Execute(
                                new MachineErrorMessageCommand(
                                    "Program Loading Error",
                                    "Restart program load failed. Returning to main program."));
                        }

                        // Unlocks as soon as the sync result arrives; the mode and open commands
                        // may still be pending.
                        Locked = false;
                        doneInitialize?.Invoke();
                    }));

        }

        /// <summary>
        /// Clears local state only: no command reaches the control and Locked is left as it is.
        /// </summary>
        private void CloseProgram()
        {
            ActiveDocument = null;
            CloseAndCleanupInternal(restartProgram_);
            restartProgram_ = null;
            // Must run before mainProgram_ is nulled, because CloseAndCleanupInternal deletes
            // subroutine files only while the program is still mainProgram_.
            CloseAndCleanupInternal(mainProgram_);
            mainProgram_ = null;

        }

        /// <summary>
        /// Ignored while locked. Locked is cleared when the sentinel open completes with Done, or
        /// when the sync, mode or open step fails with Error, Rejected or Unknown, in which case
        /// the operator is also notified.
        /// </summary>
        public void UnloadProgram()
        {
            if (Locked)
            {
                return;
            }

            Locked = true;
            LastExecuted = null;
            ActiveBlock = null;

            // Swap the interpreter to an inert sentinel before closing the
            // program documents.
            WriteNoProgramSentinel();
            // The sentinel is written first so the sync below uploads it along with the cleaned
            // repository.
            CloseProgram();
            syncHandler_.Execute(
                new SyncRemoteCommand(
                    SyncRemoteDirection.ToRemote,
                    syncres =>
                    {
                        if (syncres == SyncResult.Success)
                        {
                            command_.SendEmcTaskSetMode(
                                TaskMode.AUTO,
                                modeargs =>
                                {
                                    if (modeargs.CommandStatus == CommandStatusType.Done)
                                    {
                                        command_.SendEmcTaskPlanOpen(
                                            GetNoProgramSentinelRemotePath(),
                                        openargs =>
                                        {
                                            if (openargs.CommandStatus == CommandStatusType.Done)
                                            {
                                                Locked = false;
                                            }
                                            else if (openargs.CommandStatus
                                                == CommandStatusType.Error
                                                || openargs.CommandStatus
                                                == CommandStatusType.Rejected
                                                || openargs.CommandStatus
                                                == CommandStatusType.Unknown)
                                            {
                                                NotifyUnloadFailed();
                                                Locked = false;
                                            }
                                        });
                                    }
                                    else if (modeargs.CommandStatus == CommandStatusType.Error
                                        || modeargs.CommandStatus == CommandStatusType.Rejected
                                        || modeargs.CommandStatus == CommandStatusType.Unknown)
                                    {
                                        NotifyUnloadFailed();
                                        Locked = false;
                                    }
                                });
                        }
                        else
                        {
                            NotifyUnloadFailed();
                            Locked = false;
                        }
                    }));
            
        }

        /// <summary>
        /// Writes the do-nothing sentinel program into the NC repository. The
        /// sync pass immediately after this copies it to the controller.
        /// </summary>
        private void WriteNoProgramSentinel()
        {
            // Creates the repository directory if needed and overwrites any earlier sentinel.
            Directory.CreateDirectory(config_.NcRepositoryDirectory);
            File.WriteAllLines(
                GetNoProgramSentinelRepositoryPath(),
                new[] { "(MINT no program loaded)", "M2" });
        }

        /// <summary>
        /// Local path built with Path.Combine; the remote counterpart below joins with '/'
        /// explicitly.
        /// </summary>
        private string GetNoProgramSentinelRepositoryPath()
        {
            return Path
                .Combine(
                    config_.NcRepositoryDirectory,
                    NoProgramSentinelFileName)
                .NormalizeFileSlashes();
        }

        private string GetNoProgramSentinelRemotePath()
        {
            return string.Format(
                    CultureInfo.InvariantCulture,
                    "{0}/{1}",
                    config_.RemoteNcDirectory,
                    NoProgramSentinelFileName)
                .NormalizeFileSlashes();
        }

        /// <summary>
        /// Surfaces an unload failure to the operator.
        /// </summary>
        private void NotifyUnloadFailed()
        {
            errorNotifier_.Execute(
                new MachineErrorMessageCommand(
                    "Program Unload Error",
                    "Load a valid program."));
        }

        /// <summary>
        /// Does not sync and does not touch Locked; the main program's files are expected to be
        /// already on the remote side. onRevertComplete runs only when the open finishes with Done.
        /// </summary>
        public void RevertToMain(Action onRevertComplete = null)
        {

            ActiveDocument = mainProgram_;
            ActiveBlock = null;
            // Runs after ActiveDocument is switched to main, so the restart cleanup does not clear
            // the active document.
            CloseAndCleanupInternal(restartProgram_);
            restartProgram_ = null;
            command_.SendEmcTaskSetMode(
                TaskMode.AUTO,
                modeargs =>
                {
                    if (modeargs.CommandStatus == CommandStatusType.Done)
                    {
                        command_.SendEmcTaskPlanOpen(
                            ActiveDocument.InterpMainFile?.RemotePath,
                            openargs =>
                            {
                                if (openargs.CommandStatus == CommandStatusType.Done)
                                {
                                    onRevertComplete?.Invoke();
                                }
                            });
                    }
                });
        }

        /// <summary>
        /// Closes the given program if it is the active document and removes
        /// its repository file; subroutine files are removed only for the
        /// main program.
        /// </summary>
        private void CloseAndCleanupInternal(NcProgram program)
        {
            if (program == null)
            {
                return;
            }

            if (ActiveDocument != null && ActiveDocument == program)
            {
                ActiveDocument = null;
            }

            CheckAndDeleteRepoFile(program.InterpMainFile?.RepositoryPath);

            // Subroutine files belong to the main program only; restart programs have just their
            // single generated file.
            if (program == mainProgram_ && program.SubroutineFiles != null)
            {
                foreach (AliasedNcFile subfile in program.SubroutineFiles)
                {
                    CheckAndDeleteRepoFile(subfile.RepositoryPath);
                }
            }
        }

        /// <summary>
        /// Blank paths are ignored and system NC file names are never deleted. Delete errors are
        /// swallowed so cleanup of the remaining files continues.
        /// </summary>
        private void CheckAndDeleteRepoFile(string repoPath)
        {
            if (string.IsNullOrWhiteSpace(repoPath))
            {
                return;
            }

            // System NC files are kept in the repository.
            string fname = Path.GetFileName(repoPath);
            if (config_.SystemNcFileNames.FirstOrDefault(
                    x => x.ToUpperInvariant() == fname.ToUpperInvariant()) == null)
            {
                try
                {
                    File.Delete(repoPath);
                }
                catch
                {
                }
            }
        }

        private static Dictionary<int, NcCodeBlock> BuildBlockIndex(NcProgram program)
        {
            var index = new Dictionary<int, NcCodeBlock>();
            var blocks = program?.InterpMainFile?.File?.Blocks;
            if (blocks == null)
            {
                return index;
            }

            foreach (NcCodeBlock block in blocks)
            {
                if (block != null && !index.ContainsKey(block.LineNumber))
                {
                    index.Add(block.LineNumber, block);
                }
            }

            return index;
        }

        /// <summary>
        /// No-op when already locked; otherwise clears the last-executed snapshot and the
        /// highlight.
        /// </summary>
        public void Lock()
        {
            if (Locked)
            {
                return;
            }

            Locked = true;
            LastExecuted = null;
            ActiveBlock = null;

        }

        /// <summary>
        /// Unlocks unconditionally and highlights the first block of the active main file, or null
        /// when there is none.
        /// </summary>
        public void Unlock()
        {
            Locked = false;
            ActiveBlock =
                ActiveDocument?.InterpMainFile?.File?.Blocks?.FirstOrDefault();
            return;
        }

        #region IDisposable Support

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes the pipeline connections only when called from Dispose(); later calls return at
        /// once.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposed_)
            {
                return;
            }

            if (disposing)
            {
                cleanup_.Dispose();
            }

            disposed_ = true;
        }

        #endregion IDisposable Support
    }
}
