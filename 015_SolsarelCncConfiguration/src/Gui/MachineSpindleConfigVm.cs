/*
 * Edits a spindle configuration made of three optional parts: two GPIO configs and a serial VFD
 * config, each handled by its own nested option editor. On activation the current Model's parts
 * are pushed into those editors, and each editor's Model is then watched. A change becomes a new
 * MachineSpindleConfig that takes the key and the other two parts from the current Model; it is
 * throttled by 500 ms and assigned to Model on the dispatcher. AssignModel loads a whole config
 * from outside, and the class also presents itself as a leaf node of a hierarchical view.
 */
using System;
using System.Collections.ObjectModel;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Solsarel.Core.Gui;
using ReactiveUI;
using Splat;

namespace Solsarel.Cnc.Configuration.Gui
{
    public class MachineSpindleConfigVm : MachineEditableVmBase<MachineSpindleConfig>, IHierarchicalVm
    {
        #region Subobjects

        public OptionalEditableVm<MachineGpioConfig> SpindleOnGpioVm { get; private set; }
        public OptionalEditableVm<MachineGpioConfig> SpindleRunningGpioVm { get; private set; }

        public OptionalEditableVm<MachineSerialVfdConfig> SerialVfdVm { get; private set; }
        #endregion

        public MachineSpindleConfigVm(EditingVmCommonServices services) : base(services)
        {
            // Starts from the default, so the activation code has a Model to push into the nested
            // editors.
            Model = MachineSpindleConfig.GetDefaultConfig();
            SpindleOnGpioVm = new OptionalEditableVm<MachineGpioConfig>(SchedulerProvider, Translator,
                                                                        new MachineGpioConfigVm(services),
                                                                        "Use Spindle On Direct GPIO");
            SpindleRunningGpioVm = new OptionalEditableVm<MachineGpioConfig>(SchedulerProvider, Translator,
                                                                             new MachineGpioConfigVm(services),
                                                                             "Use Spindle At Speed Direct GPIO");

            SerialVfdVm = new OptionalEditableVm<MachineSerialVfdConfig>(SchedulerProvider, Translator,
                                                                         new MachineSerialVfdConfigVm(services),
                                                                         "Use Serial VFD");


            this.WhenActivated(disposables =>
            {
                // Seeds the nested editors from the Model before the watches below are attached.
                if (Model != null)
                {
                    SpindleOnGpioVm.AssignModel(Model.SpindleOnGpio);
                    SpindleRunningGpioVm.AssignModel(Model.SpindleRunningGpio);
                    SerialVfdVm.AssignModel(Model.SerialVfdConfig);
                }

                // WhenAnyValue emits the editor's current value as soon as it is subscribed, so
                // every activation rebuilds Model once per pipeline after the throttle. The key
                // and the other parts are read from Model when the selector runs, before the 500
                // ms wait.
                this.WhenAnyValue(x => x.SpindleOnGpioVm.Model,
                        spindleon =>
                            new MachineSpindleConfig(Model?.Key.Value, spindleon, Model?.SpindleRunningGpio,
                                                     Model?.SerialVfdConfig))
                    .Throttle(TimeSpan.FromMilliseconds(500))
                    .ObserveOn(SchedulerProvider.Dispatcher)
                    .Subscribe(
                        config =>
                        {
                            if (config != null)
                            {
                                Model = config;
                            }
                        }).DisposeWith(disposables);


                this.WhenAnyValue(x => x.SpindleRunningGpioVm.Model,
                        running =>
                            new MachineSpindleConfig(Model?.Key.Value, Model?.SpindleOnGpio, running,
                                                     Model?.SerialVfdConfig))
                    .Throttle(TimeSpan.FromMilliseconds(500))
                    .ObserveOn(SchedulerProvider.Dispatcher)
                    .Subscribe(
                        config =>
                        {
                            if (config != null)
                            {
                                Model = config;
                            }
                        }).DisposeWith(disposables);

                this.WhenAnyValue(x => x.SerialVfdVm.Model,
                        vfd =>
                            new MachineSpindleConfig(Model?.Key.Value, Model?.SpindleOnGpio, Model?.SpindleRunningGpio,
                                                     vfd))
                    .Throttle(TimeSpan.FromMilliseconds(500))
                    .ObserveOn(SchedulerProvider.Dispatcher)
                    .Subscribe(
                        config =>
                        {
                            if (config != null)
                            {
                                Model = config;
                            }
                        }).DisposeWith(disposables);
            });
        }

        /// <summary>
        /// Unlike the serial VFD editor, this one rejects a null model with ArgumentNullException.
        /// The three nested editors are loaded before the base call.
        /// </summary>
        public override void AssignModel(MachineSpindleConfig model)
        {
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }

            SpindleOnGpioVm.AssignModel(model.SpindleOnGpio);
            SpindleRunningGpioVm.AssignModel(model.SpindleRunningGpio);
            SerialVfdVm.AssignModel(model.SerialVfdConfig);

            base.AssignModel(model);
        }

        #region IHierarchicalVm

        public string HierarchicalName
        {
            // Null while no Model is set.
            get { return Model?.ComponentConfigTitle; }
        }

        public ReadOnlyObservableCollection<IHierarchicalVm> Children
        {
            // Returns null, so this node reports no children in the hierarchy.
            get { return null; }
        }

        private IHierarchicalVm selectedChild_ = null;

        public IHierarchicalVm SelectedChild
        {
            get { return selectedChild_; }
            // Raises a change notification only when a different value is set.
            set { this.RaiseAndSetIfChanged(ref selectedChild_, value); }
        }

        #endregion
    }
}
