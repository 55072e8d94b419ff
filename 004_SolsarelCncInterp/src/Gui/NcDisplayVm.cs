/*
 * Combines a graphic view model and a code-listing view model over one shared program workspace,
 * and ties their selections together in both directions. While activated, it watches the
 * workspace's active document to set the title and show the code panel, turns code-line selections
 * into graphic entity selections, and turns graphic selections back into a code line index and the
 * interaction service's current selection. A flag local to each activation stops the code index it
 * writes from being fed back into the graphic view. NcFileCreationHandler writes program text to a
 * new numbered file in a temp directory and passes the path to an open-file handler. It is enabled
 * only while it is not already generating and the open handler is enabled.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using System.IO;
using ReactiveUI;
using Solsarel.Core;
using Solsarel.Core.Command;
using Solsarel.Core.Gui;
using Solsarel.Core.Reactive;
using Solsarel.Core.Translation;

namespace Solsarel.Cnc.Interp.Gui
{
    public class NcDisplayVm
        : VmBase
    {
        #region Fields

        readonly INcProgramWorkspace ncWorkspace_;
        readonly NcUserInteractionService ncUserInteractionService_;

        #endregion

        #region Constructors

        /// <summary>
        /// Throws on a null workspace or interaction service. The optional render settings and
        /// metadata resolver go straight to the graphic view model, which substitutes its own
        /// defaults when they are null. Both child view models get the same workspace, so they
        /// always see the same active document.
        /// </summary>
        public NcDisplayVm(ISchedulerProvider schedulerProvider, ITranslationProvider translator, INcProgramWorkspace ncWorkspace, NcUserInteractionService ncUserInteractionService, bool rotaryInverted, NcRenderSettings renderSettings = null, INcRenderMetadataResolver renderMetadataResolver = null)
            : base(schedulerProvider, translator)
        {
            if (ncWorkspace == null)
                throw new ArgumentNullException(nameof(ncWorkspace));
            if (ncUserInteractionService == null)
                throw new ArgumentNullException(nameof(ncUserInteractionService));

            ncWorkspace_ = ncWorkspace;
            ncUserInteractionService_ = ncUserInteractionService;
            NcGraphicDisplayVm = new NcGraphicDisplayVm(schedulerProvider,
                                                        translator,
                                                        ncWorkspace,
                                                        rotaryInverted,
                                                        renderSettings,
                                                        renderMetadataResolver);
            NcCodeDisplayVm = new NcCodeDisplayVm(schedulerProvider,
                                                  translator,
                                                  ncWorkspace,
                                                  null);

            // Subscriptions exist only while the view is activated. Each one is added to the
            // activation's disposables so deactivation removes them; the selection flag is
            // recreated on every activation.
            this.WhenActivated(disposables =>
            {
                // True only while the graphic-selection handler below is writing SelectedIndex.
                // The code-index stream drops those changes so a graphic pick is not sent back
                // into SelectEntityFromBlockIndex.
                bool updatingCodeSelection = false;

                this
                    .WhenAnyValue(x => x.ncWorkspace_.ActiveDocument)
                    .ObserveOn(SchedulerProvider.Dispatcher)
                    .Subscribe(doc => 
                    {
                        // Any missing link in the chain (no document, no main file, no file)
                        // yields null, which gives the translated "No Program Loaded" title.
                        var docFile = doc?.InterpMainFile?.File?.FileName;
                        if (string.IsNullOrWhiteSpace(docFile))
                            Title = Translator.Translate("No Program Loaded");
                        else
                            Title = Path.GetFileName(docFile);
                        // Opens the code panel when the document carries an interpreter code other
                        // than None. This is the only place NcCodeVisible is set, and it is never
                        // set back to false.
                        if (doc != null && doc.InterpCode != NcInterpCode.None)
                            NcCodeVisible = true;
                    })
                    .DisposeWith(disposables);

                this
                    .WhenAnyValue(x => x.NcCodeDisplayVm.SelectedIndex)
                    .Where(_ => !updatingCodeSelection)
                    .ObserveOn(SchedulerProvider.Dispatcher)
                    .Subscribe(index =>
                    {
                        // While the workspace is locked, moving through the code listing leaves
                        // the graphic selection unchanged.
                        if (ncWorkspace_.Locked) return;
                        NcGraphicDisplayVm.SelectEntityFromBlockIndex(index);
                    })
                    .DisposeWith(disposables);

                this
                    .WhenAnyValue(x => x.NcGraphicDisplayVm.UserSelection)
                    .ObserveOn(SchedulerProvider.Dispatcher)
                    .Subscribe(selection =>
                    {
                        updatingCodeSelection = true;
                        // The try/finally clears the flag even if the SelectedIndex setter throws;
                        // otherwise every later code selection would be filtered out for the rest
                        // of the activation.
                        try
                        {
                            NcCodeDisplayVm.SelectedIndex = selection?.Block?.LineNumber ?? -1;
                        }
                        finally
                        {
                            updatingCodeSelection = false;
                        }
                        // The interaction service is updated after the code index, and also
                        // receives a null selection.
                        ncUserInteractionService_.UserNcSelection = selection;
                    })
                    .DisposeWith(disposables);
            });
        }

        #endregion

        #region Properties

        bool ncCodeVisible_;
        public bool NcCodeVisible { get => ncCodeVisible_; private set => this.RaiseAndSetIfChanged(ref ncCodeVisible_, value); }

        public NcGraphicDisplayVm NcGraphicDisplayVm { get; }
        public NcCodeDisplayVm NcCodeDisplayVm { get; }

        #endregion
    }

    public class NcFileCreationHandler
        : ReactiveObject, ICommandHandler<CreateNcFileCommand>, IDisposable
    {
        #region Fields

        /// <summary>
        /// Holds the connection of the published enabled stream; disposing it ends the subscription
        /// to Generating and to the open handler's enabled stream.
        /// </summary>
        readonly IDisposable cleanup_;
        bool disposed_;
        /// <summary>
        /// Counter for file-name suffixes on this instance. It starts at 0 and only ever increases,
        /// so names already tried are not tried again.
        /// </summary>
        int programIndex_ = 0;

        readonly ISchedulerProvider schedulerProvider_;
        readonly ICommandHandler<NgcOpenFileCommand> openHandler_;
        readonly string tempDirectoryPath_;
        readonly string extension_;

        #endregion

        #region Constructors

        public NcFileCreationHandler(ISchedulerProvider schedulerProvider,
                                     ICommandHandler<NgcOpenFileCommand> openHandler,
                                     string tempDirectoryPath,
                                     string extension)
        {
            if (schedulerProvider == null)
                throw new ArgumentNullException(nameof(schedulerProvider));
            if (openHandler == null)
                throw new ArgumentNullException(nameof(openHandler));
            if (tempDirectoryPath == null)
                throw new ArgumentNullException(nameof(tempDirectoryPath));
            if (extension == null)
                throw new ArgumentNullException(nameof(extension));

            schedulerProvider_ = schedulerProvider;
            openHandler_ = openHandler;
            // Throws if normalization yields null. The result is later used verbatim as a string
            // prefix for file paths.
            tempDirectoryPath_ = tempDirectoryPath.NormalizeDirectory() ?? throw new ArgumentNullException(nameof(tempDirectoryPath));
            extension_ = extension;

            // Enabled is true only when not generating and the open handler reports enabled. The
            // Immediate scheduler delivers changes on the calling thread, so Execute's Generating
            // toggles take effect at once.
            var enabledRaw = this.WhenAnyValue(x => x.Generating)
                                 .CombineLatest(openHandler_.EnabledObs,
                                                (gen, workEn) => (!gen & workEn))
                                 .ObserveOn(schedulerProvider_.Immediate);
            // DistinctUntilChanged drops repeated values, and Do copies each new value into
            // Enabled before subscribers see it. Publish seeds the stream with the current
            // Enabled, which is false at this point, so early subscribers get false until the
            // first combined value arrives.
            var enabled = enabledRaw.DistinctUntilChanged()
                                    .Do(x => Enabled = x)
                                    .Publish(Enabled);
            EnabledObs = enabled;
            var subject = new System.Reactive.Disposables.CompositeDisposable();

            // Nothing flows through the pipeline, and Enabled stays false, until Connect
            // subscribes to the sources.
            subject.Add(enabled.Connect());

            cleanup_ = subject;
        }

        #endregion

        #region Properties

        bool generating_;
        public bool Generating { get => generating_; private set => this.RaiseAndSetIfChanged(ref generating_, value); }

        #endregion

        #region ICommandHandler<CreateNcFileCommand> implementation

        public bool Enabled { get; private set; }
        public IObservable<bool> EnabledObs { get; private set; }

        /// <summary>
        /// Throws on a null command and does nothing while disabled. Otherwise it writes the
        /// contents to a new file, reports the path through FileCreated, and then asks the open
        /// handler to open that path.
        /// </summary>
        public void Execute(CreateNcFileCommand command)
        {
            if (command == null)
                throw new ArgumentNullException(nameof(command));

            if (!Enabled)
                return;

            // Setting Generating turns Enabled off through the pipeline for the duration of the
            // call.
            Generating = true;   
            // note programIndex_ is required so that files are unique...
            string root = tempDirectoryPath_ + (string.IsNullOrWhiteSpace(command.TitleRoot) ? "wiz" : command.TitleRoot); 
            // The index is post-incremented. With root "/tmp/part", counter 0 and extension
            // ".ngc", the first try is "/tmp/part0.ngc" and the counter becomes 1. The extension
            // is appended with no separator.
            string pathCreated = Path.GetFullPath(GetFilename(root, programIndex_++, extension_));
            // Skips past existing files: if part0 exists, the loop tries part1, part2 and so on.
            // The counter is left at the index actually used, so the next call tries that same
            // index first, finds the file, and moves on.
            while (File.Exists(pathCreated))
            {
                programIndex_++;
                pathCreated = Path.GetFullPath(GetFilename(root, programIndex_, extension_));
            }
            File.WriteAllText(pathCreated, command.ProgramContents);
            // The callback receives the full path before the program is opened.
            command.FileCreated?.Invoke(pathCreated);
            openHandler_.Execute(new NgcOpenFileCommand(string.Empty, true, command.Progress, pathCreated));

            Generating = false;
        }

        #endregion

        #region Static methods

        /// <summary>
        /// Joins root, index and extension with no separators, e.g. ("wiz", 3, ".ngc") gives
        /// "wiz3.ngc".
        /// </summary>
        static string GetFilename(string root, int index, string extension)
            => string.Format("{0}{1}{2}", root, index, extension);

        #endregion

        #region IDisposable implementation

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposed_ flag makes repeated Dispose calls do nothing. Managed cleanup runs only
        /// when disposing is true.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed_)
            {
                if (disposing)
                {
                    cleanup_.Dispose();
                }
                disposed_ = true;
            }
        }

        #endregion
    }
}
