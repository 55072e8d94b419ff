using Solsarel.Cnc.Core.Settings;
using ReactiveUI;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System;
using DynamicData;
using Solsarel.Core;
using Solsarel.Core.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace Solsarel.Mint.Settings
{
    /// <summary>
    /// Logging history settings
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class LoggingHistorySettings<T> : SettingsObject
    {
        /// <summary>
        /// Default length
        /// </summary>
        private const int DEFAULT_LOG_LENGTH = 1000;
        private int logLength_ = DEFAULT_LOG_LENGTH;
        /// <summary>
        /// Default of 1000 entries; the synchronizer overwrites it with the service's maximum.
        /// </summary>
        [DefaultValue(DEFAULT_LOG_LENGTH)]
        public int LogLength
        {
            get => logLength_;
            set => this.RaiseAndSetIfChanged(ref logLength_, value, nameof(LogLength));
        }

        /// <summary>
        /// Log history
        /// </summary>
        private ObservableCollection<T> history_;
        public ObservableCollection<T> History
        {
            get => history_;
            set
            {
                // The previous collection is captured so its handler can be detached after
                // replacement.
                var oldObservableCollection = history_;
                this.RaiseAndSetIfChanged(ref history_, value, nameof(History));

                if (oldObservableCollection is not null)
                {
                    oldObservableCollection.CollectionChanged -= History_CollectionChanged;
                }

                if (history_ is not null)
                {
                    // The synchronizer replaces History on every change set, so this handler moves
                    // to each new collection.
                    history_.CollectionChanged += History_CollectionChanged;
                }
            }
        }

        private void History_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Raise the parent property changed event.
            this.RaisePropertyChanged(nameof(History));
        }

        public LoggingHistorySettings()
        {
            // Through the setter, so derived settings start with a tracked, non-null history.
            History = new ObservableCollection<T>();
        }
    }

    /// <summary>
    /// Ties a logging service to settings objects.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class LoggingServiceSettingsSynchronizer<T> : ReactiveObject, IDisposable
    {
        /// <summary>
        /// Disposed flag
        /// </summary>
        private bool disposed_;

        /// <summary>
        /// Observable cleanup
        /// </summary>
        private readonly IDisposable cleanup_;

        /// <summary>
        /// Scheduler Provider
        /// </summary>
        private readonly ISchedulerProvider schedulerProvider_;

        /// <summary>
        /// Logging Service to use
        /// </summary>
        private readonly ILoggingService<T> loggingService_;

        /// <summary>
        /// Input Settings to synchronize
        /// </summary>
        private readonly LoggingHistorySettings<T> settings_;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="schedulerProvider">Scheduler Provider</param>
        /// <param name="loggingService">Logging Service to use</param>
        /// <param name="settings">Input Settings to synchronize</param>
        public LoggingServiceSettingsSynchronizer(ISchedulerProvider schedulerProvider, ILoggingService<T> loggingService, LoggingHistorySettings<T> settings)
        {
            schedulerProvider_ = schedulerProvider ?? throw new ArgumentNullException(nameof(schedulerProvider));
            loggingService_ = loggingService ?? throw new ArgumentNullException(nameof(loggingService));
            settings_ = settings ?? throw new ArgumentNullException(nameof(settings));

            // Both subscriptions go into one container, so Dispose ends them together.
            var members = new System.Reactive.Disposables.CompositeDisposable();

            // Map the service's current history into the Settings object
            loggingService_.History.Connect()
                                .ObserveOn(schedulerProvider_.Immediate)
                                .Subscribe(changes =>
                                {
                                    // A new collection is assigned each time; holding the old
                                    // History reference misses later entries.
                                    settings_.History = SettingsCollectionSync.ApplyListChanges<T>(settings_.History, changes);
                                }).DisposeWith(members);

            // And map the service's maximum log length into the settings object
            this.WhenAnyValue(x => x.loggingService_.MaximumLogLength)
                .ObserveOn(schedulerProvider_.Immediate)
                .Subscribe(length =>
                {
                    settings_.LogLength = length;
                })
                .DisposeWith(members);

            // Set only after both subscriptions exist; a throw above leaves nothing to clean up.
            cleanup_ = members;
        }

        /// <summary>
        /// Dispose of this object.
        /// </summary>
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
            // No finalizer is shown; this follows the standard dispose pattern.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposable pattern.
        /// </summary>
        /// <param name="disposing">Being disposed from Dispose()?</param>
        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeated Dispose calls do nothing.
            if (!disposed_)
            {
                if (disposing)
                {
                    // Managed subscriptions are released only on an explicit Dispose, not from a
                    // finalizer.
                    cleanup_.Dispose();
                }

                disposed_ = true;
            }
        }
    }
}
