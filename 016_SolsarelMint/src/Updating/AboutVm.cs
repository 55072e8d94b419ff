/*
 * Backs the About page of the settings screens: it shows the installed build, the newest version
 * the update manager has found, when it last checked, and the change log. The constructor builds
 * the titled value holders and reads the change log entries. Each activation copies the manager's
 * current values in, creates the check command and watches two of the manager's properties until
 * deactivation. Changes from the manager are moved onto the dispatcher before they reach the view.
 * The command only awaits the injected callback, so how the check runs and what happens with its
 * result are decided outside this class.
 */
using Solsarel.Core.Gui;
using Solsarel.Core.Reactive;
using Solsarel.Core.Translation;
using Solsarel.Mint.Settings.Gui;
using Solsarel.Mint.Updating.ChangeLogs;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;

namespace Solsarel.Mint.Updating
{
    public class AboutVm : VmBase, ISettingsVm
    {
        private readonly MintUpdateManager updateManager_;
        /// <summary>
        /// Awaited by CheckForUpdatesCommand and nothing else, so any handling of the check result
        /// has to happen inside this callback.
        /// </summary>
        private readonly Func<Task> checkForUpdatesAsync_;

        public TitledValueVm<string> InstalledVersionVm { get; private set; }
        public TitledValueVm<string> AvailableUpdateVersionVm { get; private set; }

        public string AboutTitle
        {
            get
            {
                return "Example Machine Works MINT";
            }
        }
        public string Copyright
        {
            get
            {
                return "Copyright (c) 2016-2026, Example Machine Works. All Rights Reserved.";
            }
        }
        public string CheckForUpdatesTitle { get { return Translator.Translate("Check for Updates"); } }
        /// <summary>
        /// Assigned only inside WhenActivated, so it is null before the first activation and is
        /// replaced by a new command on each later activation.
        /// </summary>
        public ReactiveCommand<Unit, Unit> CheckForUpdatesCommand { get; private set; }

        public string UpdateGroupTitle { get { return Translator.Translate("Update Software"); } }
        public TitledValueVm<string> LastCheckedVm { get; private set; }

        public string ChangeLogTitle { get { return Translator.Translate("Change Log"); } }
        /// <summary>
        /// Display order is the order ChangeLogList declares, newest version first.
        /// </summary>
        public List<IChangeLogEntry> ChangeLogEntries { get; private set; }

        public AboutVm(ISchedulerProvider schedulerProvider, ITranslationProvider translator, MintUpdateManager updateManager, Func<Task> checkForUpdatesAsync)
            : base(schedulerProvider, translator)
        {
            // Both dependencies are required; a null throws at once rather than failing later
            // inside the activation block.
            updateManager_ = updateManager ?? throw new ArgumentNullException(nameof(updateManager));
            checkForUpdatesAsync_ = checkForUpdatesAsync ?? throw new ArgumentNullException(nameof(checkForUpdatesAsync));

            Title = Translator.Translate("About");

            InstalledVersionVm = new TitledValueVm<string>
            {
                Title = Translator.Translate("Build"),
            };

            AvailableUpdateVersionVm = new TitledValueVm<string>
            {
                Title = Translator.Translate("Available Version"),
            };

            LastCheckedVm = new TitledValueVm<string>
            {
                Title = Translator.Translate("Last Checked"),
            };

            ChangeLogList changeLog = new ChangeLogList();
            ChangeLogEntries = changeLog.Entries;

            this.WhenActivated(disposables =>
            {
                // The installed version must be set before the available version, because
                // GetAvailableVersionString compares against InstalledVersionVm.Value.
                InstalledVersionVm.Value = updateManager_.CurrentVersion;
                AvailableUpdateVersionVm.Value = GetAvailableVersionString(updateManager_.AvailableUpdateVersion);
                LastCheckedVm.Value = GetDateString(updateManager_.LastChecked);

                // The command is disposed with the subscriptions when the view model deactivates,
                // and the next activation builds a new one.
                CheckForUpdatesCommand = ReactiveCommand.CreateFromTask(async () => await checkForUpdatesAsync_().ConfigureAwait(false), outputScheduler: null).DisposeWith(disposables);

                // MintUpdateManager sets this property after awaits that use
                // ConfigureAwait(false), so notifications can arrive off the UI thread; ObserveOn
                // moves the update onto the dispatcher.
                this.WhenAnyValue(x => x.updateManager_.AvailableUpdateVersion)
                    .ObserveOn(SchedulerProvider.Dispatcher)
                    .Subscribe(version => AvailableUpdateVersionVm.Value = GetAvailableVersionString(version))
                    .DisposeWith(disposables);

                this.WhenAnyValue(x => x.updateManager_.LastChecked)
                    .ObserveOn(SchedulerProvider.Dispatcher)
                    .Subscribe(lastChecked => LastCheckedVm.Value = GetDateString(lastChecked))
                    .DisposeWith(disposables);
            });
        }

        /// <summary>
        /// Example: if the installed build is 5.4.0, then 5.5.0 is shown as is, while 5.4.0, null
        /// or an empty string are shown as the translated up-to-date text.
        /// </summary>
        private string GetAvailableVersionString(string newversion)
        {
            if ((InstalledVersionVm.Value == newversion) || string.IsNullOrEmpty(newversion))
            {
                return Translator.Translate("Up to date");
            }

            return newversion;
        }

        /// <summary>
        /// default(DateTime) means no check has been recorded yet, and it shows as an empty field;
        /// any other value uses the current culture's format.
        /// </summary>
        private string GetDateString(DateTime time)
        {
            if (time == default)
            {
                return string.Empty;
            }

            return time.ToString();
        }
    }
}
