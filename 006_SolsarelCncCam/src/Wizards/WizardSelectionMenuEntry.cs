/*
 * Toolbar menu entry that lists a workspace manager's tabs as selectable wizards and shows the
 * active tab's title as its own caption. Its commands are built once in the constructor from the
 * tabs present at that moment. The entry and each command subscribe to the manager's ActiveTabVm,
 * marshalled to the dispatcher scheduler: the entry refreshes its caption, and each command
 * disables itself while its tab is active. Dispose ends the entry's subscription and then disposes
 * every command, which ends theirs.
 */
#nullable enable

namespace Solsarel.Cnc.Cam.Wizards
{
    using System;
    using System.Collections.Generic;
    using System.Reactive.Disposables;
    using System.Reactive.Linq;
    using Solsarel.Core.Gui.Tabs;
    using Solsarel.Core.Menus;
    using Solsarel.Core.Reactive;
    using Solsarel.Cnc.Workspaces;
    using ReactiveUI;

    public class WizardSelectionMenuEntry : Menu, IDisposable
    {
        /// <summary>
        /// Makes Dispose idempotent: a second call returns at once.
        /// </summary>
        private bool disposed_;

        private readonly CompositeDisposable cleanup_ = new();
        /// <summary>
        /// Holds the per-tab commands so their ActiveTabVm subscriptions end with this entry.
        /// </summary>
        private readonly List<IDisposable> entryDisposables_ = new();
        private readonly MultipleWorkspaceManagerVm wizardManager_;

        public WizardSelectionMenuEntry(
            ISchedulerProvider schedulerProvider,
            MultipleWorkspaceManagerVm wizardManager)
        {
            if (schedulerProvider == null) {
                throw new ArgumentNullException(nameof(schedulerProvider));
            }

            wizardManager_ = wizardManager ?? throw new ArgumentNullException(nameof(wizardManager));
            // Set synchronously because the subscription below delivers through the dispatcher, so
            // its first update can arrive later.
            Title = GetActiveTitle();
            IconKey = "AutoFix";
            Tooltip = "Select wizard";
            TitleMinWidth = 180;
            FrameTitle = true;
            Enabled = true;

            // nameof on the namespace segment yields the string "Wizards" as the group name.
            var group = new MenuGroup(nameof(Wizards)) {
                Title = "Wizard"
            };
            foreach (TabVm tab in wizardManager_.TabVms.Items) {
                var command = new WizardSelectionCommand(schedulerProvider, wizardManager_, tab);
                entryDisposables_.Add(command);
                group.AddMenuItem(command);
            }

            AddMenuGroup(group);

            wizardManager_
                .WhenAnyValue(x => x.ActiveTabVm)
                .ObserveOn(schedulerProvider.Dispatcher)
                .Subscribe(_ => Title = GetActiveTitle())
                .DisposeWith(cleanup_);
        }

        /// <summary>
        /// Falls back to "Wizard" when no tab is active or the active tab's title is blank.
        /// </summary>
        private string GetActiveTitle()
        {
            string? title = wizardManager_.ActiveTabVm?.Title;
            return string.IsNullOrWhiteSpace(title) ? "Wizard" : title!;
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (this.disposed_) {
                return;
            }

            if (disposing) {
                // Subscriptions are released before the commands, and the list is cleared so
                // repeated disposal has nothing left to touch.
                cleanup_.Dispose();
                foreach (IDisposable entryDisposable in entryDisposables_) {
                    entryDisposable.Dispose();
                }

                entryDisposables_.Clear();
            }

            this.disposed_ = true;
        }

        private class WizardSelectionCommand : ReactiveObject, IMenuCommand, IDisposable
        {
            private readonly MultipleWorkspaceManagerVm wizardManager_;
            private readonly TabVm tab_;
            private readonly CompositeDisposable cleanup_ = new();
            private bool disposed_;
            private bool enabled_;

            public WizardSelectionCommand(
                ISchedulerProvider schedulerProvider,
                MultipleWorkspaceManagerVm wizardManager,
                TabVm tab)
            {
                if (schedulerProvider == null) {
                    throw new ArgumentNullException(nameof(schedulerProvider));
                }

                wizardManager_ = wizardManager ?? throw new ArgumentNullException(nameof(wizardManager));
                tab_ = tab ?? throw new ArgumentNullException(nameof(tab));
                // Title, tooltip and icon are copied once; the tooltip falls back to the title
                // when the tab has none.
                Title = tab_.Title;
                Tooltip = string.IsNullOrWhiteSpace(tab_.Tooltip) ? tab_.Title : tab_.Tooltip;
                IconKey = tab_.IconKey;

                // Prevent selecting the currently-active wizard.
                wizardManager_
                    .WhenAnyValue(x => x.ActiveTabVm)
                    .Select(active => !ReferenceEquals(active, tab_))
                    .ObserveOn(schedulerProvider.Dispatcher)
                    .Subscribe(en => Enabled = en)
                    .DisposeWith(cleanup_);
            }

            public string Title { get; }

            public string Tooltip { get; }

            public string? TooltipDetails { get; } = string.Empty;

            public string? IconKey { get; }

            public bool Enabled {
                get => enabled_;
                private set => this.RaiseAndSetIfChanged(ref enabled_, value);
            }

            public IObservable<bool> EnabledObs => this.WhenAnyValue(x => x.Enabled);

            public double TitleMinWidth => 0;

            public void Execute()
            {
                // Re-checks Enabled so that invoking the active tab's command leaves ActiveTabVm
                // unchanged.
                if (!Enabled) {
                    return;
                }

                wizardManager_.ActiveTabVm = tab_;
            }

            public void Dispose()
            {
                this.Dispose(true);
                GC.SuppressFinalize(this);
            }

            protected virtual void Dispose(bool disposing)
            {
                if (this.disposed_) {
                    return;
                }

                if (disposing) {
                    cleanup_.Dispose();
                }

                this.disposed_ = true;
            }
        }
    }
}
