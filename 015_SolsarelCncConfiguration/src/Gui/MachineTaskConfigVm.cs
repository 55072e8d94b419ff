/*
 * Lets the user edit a task configuration through one cycle-time box and one titled task field.
 * The view model starts from the default config and never changes a config in place. When the user
 * edits the cycle time, it builds a new MachineTaskConfig and assigns it to Model. A WhenAnyValue
 * subscription then pushes every new Model back into the box on the dispatcher. AssignModel
 * refreshes the box itself, because that subscription exists only while the view model is
 * activated.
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
    public class MachineTaskConfigVm : MachineEditableVmBase<MachineTaskConfig>, IHierarchicalVm
    {
        #region Properties

        /// <summary>
        /// Null until a Model is present; otherwise the config's own title.
        /// </summary>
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

        public TitledValueVm<string> TaskVm { get; private set; }
        public TitledDoubleTextBoxVm CycleTimeVm { get; private set; }

        #endregion

        #region Construction

        public MachineTaskConfigVm(EditingVmCommonServices services) : base(services)
        {
            Model = MachineTaskConfig.GetDefaultConfig();

            TaskVm = new TitledValueVm<string>()
            {
                Title = Translator.Translate(Model.Task.Title),
                Value = Model.Task.Value
            };

            CycleTimeVm = new TitledDoubleTextBoxVm(Translator.Translate(Model.CycleTime.Title), 
                SchedulerProvider, Translator, 0, double.MaxValue);
            // As a .NET custom numeric format this shows at least one decimal and up to twelve: 2
            // displays as 2.0 and 0.125 as 0.125.
            CycleTimeVm.SetValueFormat("0.0###########");

            this.WhenActivated(disposables =>
            {
                // Brings the box in line with whatever Model holds at the moment of activation.
                UpdateVmsWithConfig(Model);
                
                this.WatchVmValue(SchedulerProvider, x => x.CycleTimeVm.UserInput.Value, cycletime =>
                {
                    // Ignore to avoid wasted object creation
                    if (cycletime.IsEqual(Model.CycleTime.Value, CycleTimeVm.ScaledVariance)) { return; }
                    // Only reached when the input differs from the stored cycle time by more than
                    // CycleTimeVm.ScaledVariance. Assigning Model here fires the subscription
                    // below, which writes the value back into the box.
                    Model = new MachineTaskConfig(cycletime);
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
        #region Base class overrides - EditableVmBase<MachineTaskConfig>

        public override void AssignModel(MachineTaskConfig model)
        {
            // A null model is rejected here, so UpdateVmsWithConfig only meets null before any
            // model exists.
            if (model == null) { throw new ArgumentNullException(nameof(model)); }

            base.AssignModel(model);
            // Reads Model after the base call rather than the argument, so the boxes show whatever
            // the base class stored.
            UpdateVmsWithConfig(Model);
        }

        #endregion

        #region Private functions

        private void UpdateVmsWithConfig(MachineTaskConfig config)
        {
            if (config == null) { return; }
            CycleTimeVm.SetValue(config.CycleTime.Value);
        }

        #endregion

        #region Member data

        IHierarchicalVm selectedChild_;

        #endregion

    }
}
