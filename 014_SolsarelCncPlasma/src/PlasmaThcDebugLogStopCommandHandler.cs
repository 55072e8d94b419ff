/*
 * Handles the command that stops the debug log: it stops the logger, asks the user for a save
 * path, and hands the collected log to the serializer. It also republishes the logger's LogEnabled
 * flag as EnabledObs and raises PropertyChanged for Enabled whenever that flag changes. The
 * published stream is connected once in the constructor and stays connected until Dispose, so all
 * subscribers share one upstream subscription.
 */
using Solsarel.Core.Command;
using Solsarel.Core.Dialog;
using Solsarel.Core.Files;
using Solsarel.Core.Reactive;
using Solsarel.Core;
using ReactiveUI;
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;

namespace Solsarel.Cnc.Plasma
{
    public class PlasmaThcDebugLogStopCommandHandler : ReactiveObject, ICommandHandler<PlasmaThcDebugStopLogCommand>, IDisposable
    {
        #region Construction

        public PlasmaThcDebugLogStopCommandHandler
        (
            ISchedulerProvider schedulerProvider,
            PlasmaThcDebugLogger logger,
            FileSerializer serializer,
            IDialogService dialogService
        )
        {
            schedulerProvider_ = schedulerProvider ?? throw new ArgumentNullException(nameof(schedulerProvider));
            logger_ = logger ?? throw new ArgumentNullException(nameof(logger));
            dialogService_ = dialogService ?? throw new ArgumentNullException(nameof(dialogService));
            serializer_ = serializer ?? throw new ArgumentNullException(nameof(serializer));

            // Enabled reads logger_, so this must follow the assignments above. StartWith seeds
            // the current flag and DistinctUntilChanged drops repeats, so PropertyChanged fires
            // only when the value flips. Publish with an initial value gives late subscribers the
            // latest value at once.
            var enabledPublish = this.WhenAnyValue(x => x.logger_.LogEnabled)
                .ObserveOn(schedulerProvider_.Immediate)
                .StartWith(Enabled)
                .DistinctUntilChanged()
                .Do
                (
                    _ => this.RaisePropertyChanged(nameof(Enabled))
                )
                .Publish(Enabled);
            
            EnabledObs = enabledPublish;

            var cleanup = new CompositeDisposable();
            // Connect starts the shared subscription now. Without it, EnabledObs would emit only
            // its initial value and no PropertyChanged would be raised.
            cleanup.Add(enabledPublish.Connect());
            cleanup_ = cleanup;
        }

        #endregion

        #region ICommandHandler<PlasmaThcDebugStopLogCommand>

        public void Execute(PlasmaThcDebugStopLogCommand command)
        {
            // Logging stops before the dialog opens, so a cancel still leaves logging stopped with
            // nothing saved.
            logger_.StopLog();

            var fdr = dialogService_.ShowFileDialog
            (
                new DialogDescriptorFiles("Save " + SupportedExtensions.FileTypeDescription, SupportedExtensions, FileDialogType.SaveFileDialog)
            );

            // A null dialog result is treated like Cancel, and nothing is written.
            if((fdr == null) || (fdr.Result == DialogResult.Cancel))
            {
                return;
            }
                                                                                
            // Only the first selected path is used, and it is stored on the log object before the
            // log goes to the serializer.
            logger_.Log.Path = fdr.Paths.First();
            serializer_.Serialize<PlasmaThcDebugLog>(logger_.Log);
        }
        #endregion

        #region Public Properties

        public IObservable<bool> EnabledObs { get; }
        public bool Enabled => logger_.LogEnabled;
        public FileExtensionDescriptor SupportedExtensions => serializer_.FileExtensionDescriptor;
        #endregion

        #region IDisposable

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposed_ flag makes repeated calls harmless; the shared subscription is released
        /// only on the disposing path.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if(!disposed_)
            {
                if(disposing)
                {
                    cleanup_.Dispose();
                }
                
                disposed_ = true;
            }
        }


        #endregion
        #region Private Members

        private readonly ISchedulerProvider schedulerProvider_;
        private readonly PlasmaThcDebugLogger logger_;
        private readonly IDisposable cleanup_;
        private readonly IDialogService dialogService_;
        private readonly FileSerializer serializer_;
        private bool disposed_;
        #endregion


    }
}
