/*
 * Lets the user edit a twin-gantry configuration made of two strings: an instance-name override
 * and a coordinate. The view model starts from the default config. While activated, each edited
 * string produces a new MachineTwinGantryConfig that keeps the other string from the current
 * Model. A WhenAnyValue subscription writes every new Model back into both fields on the
 * dispatcher. AssignModel loads an outside config and refreshes the fields at once, even outside
 * activation.
 */
using Solsarel.Core;
using Solsarel.Core.Gui;
using ReactiveUI;
using System;
using System.Collections.ObjectModel;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace Solsarel.Cnc.Configuration.Gui
{
    public class MachineTwinGantryConfigVm : MachineEditableVmBase<MachineTwinGantryConfig>, IHierarchicalVm
    {
        #region Properties

        public string HierarchicalName { get { return Model?.ComponentConfigTitle; } }
        /// <summary>
        /// This node reports no child collection (null), so it is a leaf in the hierarchy.
        /// </summary>
        public ReadOnlyObservableCollection<IHierarchicalVm> Children { get { return null; } }
        public IHierarchicalVm SelectedChild
        {
            get { return selectedChild_; }
            set { this.RaiseAndSetIfChanged(ref selectedChild_, value, nameof(SelectedChild)); }
        }

        public TitledValueVm<string> InstanceNameOverrideVm { get; private set; }
        public TitledValueVm<string> CoordinateVm { get; private set; }

        #endregion

        #region Construction

        public MachineTwinGantryConfigVm(EditingVmCommonServices services) : base(services)
        {
            Model = MachineTwinGantryConfig.GetDefaultConfig();

            // Only titles are set at construction; the values are filled in when the view model is
            // activated or a model is assigned.
            InstanceNameOverrideVm = new TitledValueVm<string>()
            {
                Title = Translator.Translate(Model.InstanceNameOverride.Title)
            };

            CoordinateVm = new TitledValueVm<string>()
            {
                Title = Translator.Translate(Model.Coordinate.Title)
            };

            this.WhenActivated(disposables =>
            {
                // Fills both fields from the Model held at activation, before the watchers begin
                // reacting.
                UpdateVmsWithConfig(Model);

                this.WatchVmValue(SchedulerProvider, x => x.InstanceNameOverrideVm.Value, instancename =>
                {
                    // Ignore to avoid wasted object creation
                    if (instancename == Model.InstanceNameOverride.Value) { return; }
                    // The edited name goes first and the current coordinate second, matching the
                    // constructor's order.
                    Model = new MachineTwinGantryConfig(instancename, Model.Coordinate.Value);
                }, disposables);

                this.WatchVmValue(SchedulerProvider, x => x.CoordinateVm.Value, coordinate =>
                {
                    // Ignore to avoid wasted object creation
                    if (coordinate == Model.Coordinate.Value) { return; }
                    // The current name is kept and the edited coordinate takes the second slot.
                    Model = new MachineTwinGantryConfig(Model.InstanceNameOverride.Value, coordinate);
                }, disposables);
                                
                this.WhenAnyValue(x => x.Model)
                    .ObserveOn(SchedulerProvider.Dispatcher)
                    .Subscribe(model =>
                    {
                        UpdateVmsWithConfig(model);
                    })
                    .DisposeWith(disposables);
            });
        }

        #endregion
        #region Base class overrides - EditableVmBase<MachineTwinGantryConfig>

        public override void AssignModel(MachineTwinGantryConfig model)
        {
            if (model == null) { throw new ArgumentNullException(nameof(model)); }

            base.AssignModel(model);
            // Updates the fields straight away, because the Model subscription exists only while
            // activated.
            UpdateVmsWithConfig(Model);
        }

        #endregion

        #region Private functions

        private void UpdateVmsWithConfig(MachineTwinGantryConfig config)
        {
            // Returns early only when no config exists yet, since AssignModel rejects null.
            if (config == null) { return; }

            InstanceNameOverrideVm.Value = config.InstanceNameOverride.Value;
            CoordinateVm.Value = config.Coordinate.Value;
        }

        #endregion

        #region Member data

        IHierarchicalVm selectedChild_;

        #endregion

    }
}
