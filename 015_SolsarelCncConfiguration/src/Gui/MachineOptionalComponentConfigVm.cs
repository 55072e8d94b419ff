/*
 * Edits a MachineOptionalComponentConfig's key, display name and member list, with the member keys
 * held in a LinkSelectionVm. Key and display name edits are trimmed and watched while the view is
 * active. Those edits, and AssignedChanged events from Members, call RebuildModel. It builds a new
 * config from the current assigned keys and copies the default variant, variants and legacy
 * default variant from the current Model. UpdateVmsWithConfig sends model changes back with
 * suppressRebuild_ set, so refilling Members does not trigger a rebuild.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Solsarel.Core;
using Solsarel.Core.Gui;
using Solsarel.Core.Reactive;
using ReactiveUI;

namespace Solsarel.Cnc.Configuration.Gui
{
    public class MachineOptionalComponentConfigVm : MachineEditableVmBase<MachineOptionalComponentConfig>, IHierarchicalVm, IDisposable
    {
        private bool disposed_;
        private bool suppressRebuild_;
        private string hierarchicalName_;
        private IHierarchicalVm selectedChild_;
        private readonly CompositeDisposable cleanup_ = new CompositeDisposable();

        public string HierarchicalName
        {
            get => hierarchicalName_;
            private set => this.RaiseAndSetIfChanged(ref hierarchicalName_, value);
        }

        public ReadOnlyObservableCollection<IHierarchicalVm> Children => null;

        public IHierarchicalVm SelectedChild
        {
            get => selectedChild_;
            set => this.RaiseAndSetIfChanged(ref selectedChild_, value);
        }

        public LinkSelectionVm Members { get; } = new LinkSelectionVm();

        public TitledValueVm<string> KeyVm { get; }
        public TitledValueVm<string> DisplayNameVm { get; }

        public MachineOptionalComponentConfigVm(EditingVmCommonServices services)
            : base(services)
        {
            Model = MachineOptionalComponentConfig.GetDefaultConfig();

            KeyVm = new TitledValueVm<string>
            {
                Title = Translator.Translate(Model.Key.Title),
            };

            DisplayNameVm = new TitledValueVm<string>
            {
                Title = Translator.Translate(Model.DisplayName.Title),
            };

            // Handled by the parameterless RebuildModel. It is hooked before the first
            // UpdateVmsWithConfig, and the SetAssigned call made there is suppressed.
            Members.AssignedChanged += RebuildModel;

            UpdateVmsWithConfig(Model);

            this.WhenActivated(disposables =>
            {
                UpdateVmsWithConfig(Model);

                this.WatchVmValue(SchedulerProvider, x => x.KeyVm.Value, key =>
                {
                    // Trimmed before comparing, so surrounding spaces alone never create a new
                    // model.
                    var normalized = key?.Trim();
                    if (normalized == Model.Key.Value)
                    {
                        return;
                    }

                    RebuildModel(key: normalized);
                }, disposables, 250.0);

                this.WatchVmValue(SchedulerProvider, x => x.DisplayNameVm.Value, displayName =>
                {
                    var normalized = displayName?.Trim();
                    if (normalized == Model.DisplayName.Value)
                    {
                        return;
                    }

                    RebuildModel(displayName: normalized);
                }, disposables, 250.0);

                this.WhenAnyValue(x => x.Model)
                    .ObserveOn(SchedulerProvider.Dispatcher)
                    .Subscribe(UpdateVmsWithConfig)
                    .DisposeWith(disposables);
            });
        }

        /// <summary>
        /// Rebuilds the model from the current members, keeping the other
        /// model values. Called when the member set changes.
        /// </summary>
        private void RebuildModel()
        {
            // Two explicit null arguments select the two-parameter overload and keep the current
            // key and display name.
            RebuildModel(null, null);
        }

        /// <summary>
        /// A null argument keeps the current value; an empty string replaces it. While
        /// suppressRebuild_ is set, nothing changes.
        /// </summary>
        private void RebuildModel(string key = null, string displayName = null)
        {
            if (suppressRebuild_)
            {
                return;
            }

            // Members are rebuilt from Members.Assigned each time, while the variant-related
            // fields are passed through from the current Model unchanged.
            Model = new MachineOptionalComponentConfig(
                key: key ?? Model.Key.Value,
                displayName: displayName ?? Model.DisplayName.Value,
                members: Members.Assigned.Select(k => new MachineConfigRef(k)),
                defaultVariant: Model.DefaultVariant.Value,
                variants: Model.Variants,
                legacyDefaultVariant: Model.LegacyDefaultVariant.Value);
        }

        public override void AssignModel(MachineOptionalComponentConfig model)
        {
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }

            // Refreshes the editors directly, because the Model subscription exists only while the
            // view is active.
            base.AssignModel(model);

            UpdateVmsWithConfig(model);
        }

        private void UpdateVmsWithConfig(MachineOptionalComponentConfig config)
        {
            if (config == null)
            {
                return;
            }

            // Suppresses rebuilds while editors and Members are written; finally clears the flag
            // even if a write throws.
            suppressRebuild_ = true;
            try
            {
                // A null or empty key is shown in the hierarchy as "New Optional Component".
                HierarchicalName = string.IsNullOrEmpty(config.Key.Value) ? "New Optional Component" : config.Key.Value;
                KeyVm.Value = config.Key.Value;
                DisplayNameVm.Value = config.DisplayName.Value;
                // Members are refilled from each reference's key value.
                Members.SetAssigned(config.Members.Select(r => r.Key.Value));
            }
            finally
            {
                suppressRebuild_ = false;
            }
        }

        /// <summary>
        /// Unhooks the Members event so the selection no longer calls back into this object.
        /// </summary>
        public void Dispose()
        {
            if (!disposed_)
            {
                Members.AssignedChanged -= RebuildModel;
                cleanup_.Dispose();
                disposed_ = true;
            }

            GC.SuppressFinalize(this);
        }
    }
}
