using System.Globalization;
using System.Reactive.Concurrency;
using Solsarel.Cnc.Configuration;
using Solsarel.Cnc.Configuration.Gui;
using Solsarel.Core.Gui;
using Solsarel.Core.Reactive;
using Solsarel.Core.Translation;
using Solsarel.Core.Units;
using Xunit;

namespace Solsarel.Tests.Core
{
    /// <summary>
    /// The editing view models of the core, through 015's task editor as the configuration
    /// workspace builds it.
    /// </summary>
    public class GuiEditableVmTests
    {
        private sealed class ImmediateSchedulers : ISchedulerProvider
        {
            public IScheduler Dispatcher => ImmediateScheduler.Instance;
            public IScheduler Immediate => ImmediateScheduler.Instance;
            public IScheduler Default => ImmediateScheduler.Instance;
        }

        private static EditingVmCommonServices Services() =>
            new EditingVmCommonServices(new ImmediateSchedulers(), new NoTranslationTranslator(CultureInfo.InvariantCulture),
                                        null, new DefaultUnitDetailProvider());

        [Fact]
        public void CommittedInputReplacesModelAndAssignModelRevertsIt()
        {
            var vm = new MachineTaskConfigVm(Services());
            vm.Activator.Activate();
            var original = vm.Model;
            object changed = null;
            vm.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(vm.ModelObject)) changed = vm.ModelObject; };

            // Typed text is not applied until it is committed.
            vm.CycleTimeVm.UserInput.DisplayValue = "0.25";
            Assert.Same(original, vm.Model);
            Assert.True(vm.CycleTimeVm.UserInput.HasValueChange);

            Assert.True(vm.CycleTimeVm.UserInput.TryCommit());
            Assert.Equal(0.25, vm.Model.CycleTime.Value);
            Assert.Same(vm.Model, changed);

            // Text that is not a number, or out of range, is refused and changes nothing.
            vm.CycleTimeVm.UserInput.DisplayValue = "fast";
            Assert.False(vm.CycleTimeVm.UserInput.TryCommit());
            vm.CycleTimeVm.UserInput.DisplayValue = "-1";
            Assert.False(vm.CycleTimeVm.UserInput.CanCommit);
            Assert.False(vm.CycleTimeVm.UserInput.TryCommit());
            Assert.Equal(0.25, vm.Model.CycleTime.Value);

            // Reverting assigns the old model back and the field follows it.
            vm.AssignModel(original);
            Assert.Same(original, vm.Model);
            Assert.Equal(original.CycleTime.Value, vm.CycleTimeVm.UserInput.Value);
            Assert.False(vm.CycleTimeVm.UserInput.HasValueChange);
        }

        [Fact]
        public void OptionalEditorSwitchesItsModelOnAndOff()
        {
            var services = Services();
            var inner = new MachineTaskConfigVm(services);
            var optional = new OptionalEditableVm<MachineTaskConfig>(services.SchedulerProvider, services.Translator, inner, "Task");

            optional.AssignModel(null);
            Assert.False(optional.HasEditableVm.Value);
            Assert.Null(optional.Model);

            var config = new MachineTaskConfig(0.5);
            optional.AssignModel(config);
            Assert.True(optional.HasEditableVm.Value);
            Assert.Same(config, optional.Model);
            Assert.Same(inner, optional.EditableVmObject);

            // The check box turns the section off and on again; the inner model is kept.
            optional.HasEditableVm.Value = false;
            Assert.Null(optional.Model);
            optional.HasEditableVm.Value = true;
            Assert.Same(config, optional.Model);

            // An edit in the inner editor shows in the optional model while it is on.
            inner.Activator.Activate();
            inner.CycleTimeVm.UserInput.DisplayValue = "0.75";
            inner.CycleTimeVm.UserInput.TryCommit();
            Assert.Equal(0.75, optional.Model.CycleTime.Value);
        }
    }
}
