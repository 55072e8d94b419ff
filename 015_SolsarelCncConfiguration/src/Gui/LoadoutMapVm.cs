/*
 * Shows a machine load-out on top of a LoadoutSelectionEngine built from the configuration passed
 * to Refresh. Rebuild resolves the engine's current configuration to list the installed
 * attachments, the emitted axes and GPIO claim conflicts. It then turns each engine option into an
 * OptionVm in either the Installed or the Available list. Each row's command changes the engine
 * and calls Rebuild again, so every list and row is recreated after any Add or Remove. The
 * conflict count is also shown in HierarchicalName.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Solsarel.Core.Gui;
using ReactiveUI;

namespace Solsarel.Cnc.Configuration.Gui
{
    // Left pane of the Load-out page: the real config (installed components) as the truth,
    // with Installed / Available lists driven by LoadoutSelectionEngine.
    public class LoadoutMapVm : MachineEditableVmBase<ConfigPossibilityState>, IHierarchicalVm
    {
        private IHierarchicalVm selectedChild_;
        private LoadoutSelectionEngine engine_;
        private string emittedAxes_ = string.Empty;
        private string summary_ = "No configuration.";

        public LoadoutMapVm(EditingVmCommonServices services)
            : base(services)
        {
            Model = ConfigPossibilityState.Instance;
        }

        public string HierarchicalName { get; private set; } = "Load-out";

        public ObservableCollection<OptionVm> Installed { get; } = new ObservableCollection<OptionVm>();

        public ObservableCollection<OptionVm> Available { get; } = new ObservableCollection<OptionVm>();

        public ObservableCollection<string> InstalledAttachments { get; } = new ObservableCollection<string>();

        public ObservableCollection<string> Conflicts { get; } = new ObservableCollection<string>();

        public ReadOnlyObservableCollection<IHierarchicalVm> Children => null;

        public IHierarchicalVm SelectedChild
        {
            get => selectedChild_;
            set => this.RaiseAndSetIfChanged(ref selectedChild_, value);
        }

        public string EmittedAxes
        {
            get => emittedAxes_;
            private set => this.RaiseAndSetIfChanged(ref emittedAxes_, value);
        }

        public string Summary
        {
            get => summary_;
            private set => this.RaiseAndSetIfChanged(ref summary_, value);
        }

        public void Refresh(MachineMainConfig config)
        {
            // A null config drops the engine, so Rebuild shows the empty state.
            engine_ = config == null ? null : new LoadoutSelectionEngine(config);
            Rebuild();
        }

        private void Rebuild()
        {
            // Everything is cleared first because rows are rebuilt from scratch on every call
            // rather than updated.
            Installed.Clear();
            Available.Clear();
            InstalledAttachments.Clear();
            Conflicts.Clear();
            EmittedAxes = string.Empty;

            if (engine_ == null)
            {
                Summary = "No configuration.";
                SetName(0);
                return;
            }

            try
            {
                MachineMainConfig resolved = engine_.ResolveCurrent();

                // Attachments are listed by Index and labelled by DisplayName, or by Key when it
                // is empty; a display name Spindle with index 2 shows as "Spindle  (#2)".
                foreach (MachineAttachmentConfig a in resolved.Components.OfType<MachineAttachmentConfig>().OrderBy(a => a.Index.Value))
                {
                    string name = string.IsNullOrEmpty(a.DisplayName.Value) ? a.Key.Value : a.DisplayName.Value;
                    InstalledAttachments.Add($"{name}  (#{a.Index.Value})");
                }

                MachineAxesConfig axes = resolved.Components.OfType<MachineAxesConfig>().FirstOrDefault();
                if (axes != null)
                {
                    // Only the first axes component is used; its coordinates are upper-cased and
                    // joined by spaces.
                    EmittedAxes = string.Join(" ", axes.GetEmittedAxes().Select(a => a.Coordinate.Value.ToUpperInvariant()));
                }

                foreach (GpioClaimConflict c in GpioClaimConflictDetector.Detect(resolved.Components))
                {
                    Conflicts.Add(c.ToString());
                }

                // Example: 3 attachments, axes X Y Z and no conflicts give "3 attachments · axes X
                // Y Z · no conflicts".
                Summary = Conflicts.Count == 0
                    ? $"{InstalledAttachments.Count} attachments · axes {EmittedAxes} · no conflicts"
                    : $"{InstalledAttachments.Count} attachments · axes {EmittedAxes} · {Conflicts.Count} CONFLICT(S)";
            }
            catch (System.Exception ex)
            {
                // A failure while resolving or detecting replaces the summary and keeps whatever
                // lists were already filled; the option rows below are still built.
                Summary = "Resolve error: " + ex.Message;
            }

            foreach (LoadoutOption opt in engine_.Options)
            {
                // Installed options get a Remove command; the rest are offered only when the
                // engine reports at least one feasible variant.
                if (engine_.IsInstalled(opt.Key))
                {
                    var row = new OptionVm(opt.Key, opt.DisplayName) { CurrentDisplay = engine_.SelectedDisplay(opt.Key), ActionLabel = "Remove" };
                    // The command reads engine_ when it runs and rebuilds the whole view
                    // afterwards, which discards this row.
                    row.Action = ReactiveCommand.Create(() =>
                    {
                        engine_.Remove(row.Key);
                        Rebuild();
                    });
                    Installed.Add(row);
                }
                else
                {
                    IReadOnlyList<OptionVariant> variants = engine_.FeasibleVariants(opt.Key);
                    if (variants.Count == 0)
                    {
                        continue;
                    }

                    var row = new OptionVm(opt.Key, opt.DisplayName) { ActionLabel = "Add" };
                    foreach (OptionVariant v in variants)
                    {
                        row.Variants.Add(v);
                    }
                    // The first feasible variant is preselected so Add works without the user
                    // picking one.
                    row.SelectedVariant = row.Variants[0];
                    row.Action = ReactiveCommand.Create(() =>
                    {
                        // Nothing happens if the selection was cleared.
                        if (row.SelectedVariant != null)
                        {
                            engine_.Select(row.Key, row.SelectedVariant.Value);
                            Rebuild();
                        }
                    });
                    Available.Add(row);
                }
            }

            // Uses the conflicts gathered in this pass; after a resolve error, only those added
            // before the failure are counted.
            SetName(Conflicts.Count);
        }

        private void SetName(int conflicts)
        {
            // HierarchicalName has a private auto setter with no notification, so the change is
            // raised by hand; 2 conflicts give "Load-out (2 conflict)".
            HierarchicalName = conflicts == 0 ? "Load-out" : $"Load-out ({conflicts} conflict)";
            this.RaisePropertyChanged(nameof(HierarchicalName));
        }
    }

    // One row: an optional choice combo, the applied line, and the Add/Remove command.
    public sealed class OptionVm : ReactiveObject
    {
        private OptionVariant selectedVariant_;

        /// <summary>
        /// Rebuild sets CurrentDisplay, ActionLabel and Action before adding the row to a list;
        /// these plain properties raise no change notification.
        /// </summary>
        public OptionVm(string key, string displayName)
        {
            Key = key;
            DisplayName = displayName;
        }

        public string Key { get; }

        public string DisplayName { get; }

        public string CurrentDisplay { get; set; }

        public ObservableCollection<OptionVariant> Variants { get; } = new ObservableCollection<OptionVariant>();

        public OptionVariant SelectedVariant
        {
            get => selectedVariant_;
            set => this.RaiseAndSetIfChanged(ref selectedVariant_, value);
        }

        /// <summary>
        /// True only with two or more variants, so a row with a single variant has no choice to
        /// show.
        /// </summary>
        public bool HasChoice => Variants.Count > 1;

        public string ActionLabel { get; set; }

        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> Action { get; set; }
    }
}
