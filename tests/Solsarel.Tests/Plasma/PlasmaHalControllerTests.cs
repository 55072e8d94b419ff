/*
 * Builds the plasma consumable controller over real HAL components, a real tool changer and an NC
 * parameter manager, with a position provider faked to report millimetres, then drives it through
 * pins and tech selections. xUnit creates a fresh instance per test, so each test starts with no
 * repository registered and untouched pins. The tests check that a selected cut setting reaches
 * the HAL pins in machine units and the named parameters in table units, that the THC screen
 * scales the edge bound, that only tool 41 is confirmed, and that manual firing obeys homing,
 * breakaway and dry-run.
 */
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Bellefen.Core;
using Solsarel.Cnc.Interp;
using Solsarel.Cnc.Machine.Homing;
using Solsarel.Cnc.Machine.Io;
using Solsarel.Cnc.Machine.Pose;
using Solsarel.Cnc.Machine.Power;
using Solsarel.Cnc.Machine.Tooling;
using Solsarel.Cnc.Plasma;
using Solsarel.Cnc.Plasma.Gui;
using Solsarel.Core.Dialog;
using Solsarel.Core.Factory;
using Solsarel.Core.Gui;
using Solsarel.Core.Translation;
using Solsarel.Core.Units;
using Solsarel.Tech.Plasma;
using Solsarel.Tests.TechPlasma;
using Xunit;

namespace Solsarel.Tests.Plasma
{
    /// <summary>
    /// The plasma HAL components and controllers joined as Mint joins them (Bootstrapper.7), the
    /// tool changer real, the machine in millimetres.
    /// </summary>
    public class PlasmaHalControllerTests
    {
        /// <summary>
        /// Tool number the controller treats as the plasma head; the tool-change test depends on
        /// it.
        /// </summary>
        private const int PlasmaTool = 41;
        private readonly TestSchedulers schedulers_ = new TestSchedulers();
        private readonly PlasmaConsumableHalComponent hal_ = new PlasmaConsumableHalComponent();
        private readonly ToolChangerHalComponent toolHal_ = new ToolChangerHalComponent();
        private readonly NcParameterManager parameters_ = new NcParameterManager();
        private readonly MultiplePlasmaTechRepositoryManager techManager_;
        private readonly MachinekitPlasmaConsumableHalController controller_;

        public PlasmaHalControllerTests()
        {
            techManager_ = new MultiplePlasmaTechRepositoryManager(schedulers_);
            var mm = DefaultUnitDetailProvider.Millimeter;
            var position = Fake<IPositionProvider>.Of(("InterpLinearUnit", mm), ("MachineLinearUnit", mm),
                ("InterpLinearUnitObs", Observable.Return(mm)));
            var toolChanger = new ToolChangerController(schedulers_, toolHal_, new IoStatusTopic(), parameters_,
                parameters_.NumberedParameters, mm, DefaultUnitDetailProvider.Degree);
            controller_ = new MachinekitPlasmaConsumableHalController(schedulers_, hal_, techManager_, position, toolChanger,
                parameters_, PlasmaTool);
        }

        /// <summary>
        /// Single throws when no pin, or more than one pin, has the name, so a renamed pin fails
        /// the test at lookup.
        /// </summary>
        private static HalPin Pin(HalComponent component, string name) => component.Pins.Items.Single(p => p.Name == name);

        private double Parameter(string name) => parameters_.NamedParameters.Lookup(name).Value.Value;

        [Fact]
        public void SelectedCutSetting_GoesToThePinsAndToTheParametersProgramsRead()
        {
            // Before any repository is registered, the voltage parameter holds 100 and the Z
            // velocity limit pin holds -1.
            Assert.Equal(100, Parameter("_hal[cut-voltage]"));
            Assert.Equal(-1, hal_.ZVelocityLimit.Value);

            // The fixture's table is in inches: cut height 0.06, feed 100, 120 V, edge bound 0.05.
            techManager_.RegisterPlasmaTechRepository(TechPlasmaFixture.CreateRepository());

            // Pins are in the machine's millimetres: 0.06 in × 25.4 = 1.524 mm and 100 × 25.4 =
            // 2540 mm/min; rounding to six places absorbs floating-point noise.
            Assert.Equal((120.0, 1.524, 2540.0), (hal_.CutVoltage.Value, System.Math.Round(hal_.CutHeight.Value, 6), System.Math.Round(hal_.CutFeed.Value, 6)));
            // The parameters keep the table's own inch values, as programs read them.
            Assert.Equal((120.0, 0.06, 100.0), (Parameter("_hal[cut-voltage]"), Parameter("_hal[cut-height]"), Parameter("_hal[cut-feed]")));
            Assert.Equal(5080, hal_.ZVelocityLimit.Value, 6);

            techManager_.ActiveTechSelectionController.AssignMaterialProfile(MaterialProfileType.LowerLimit);
            // The lower-limit profile sets the limit to 2540 and publishes the profile's numeric
            // value on the topology pin; choosing None restores -1.
            Assert.Equal((2540.0, (uint)MaterialProfileType.LowerLimit), (System.Math.Round(hal_.ZVelocityLimit.Value, 6), hal_.MaterialTopology.Value));
            techManager_.ActiveTechSelectionController.AssignMaterialProfile(MaterialProfileType.None);
            Assert.Equal(-1, hal_.ZVelocityLimit.Value);
        }

        [Fact]
        public void EdgeSensitivityOnTheThcScreen_ScalesTheEdgeBound()
        {
            techManager_.RegisterPlasmaTechRepository(TechPlasmaFixture.CreateRepository());
            var vm = new PlasmaThcControlVm(schedulers_, new NoTranslationTranslator(), new DefaultUnitDetailProvider(),
                DefaultUnitDetailProvider.Millimeter, new PlasmaThcHalComponent(), controller_,
                Fake<IFactory<MenuEntryVmBase, MenuVmFactoryArgs>>.Of());
            vm.Activator.Activate();
            Assert.Equal("Default", vm.EdgeModifierSensitivityRange);

            // A sensitivity of 3 triples the fixture's 0.05 bound to 0.15 and moves the range
            // label from Default to Low.
            vm.EdgeSensitivityModifierVm.UserInput.SetValue(3);
            Assert.Equal(0.15, hal_.EdgeBound.Value, 6);
            Assert.Equal("Low", vm.EdgeModifierSensitivityRange);
        }

        [Fact]
        public void ToolChangeToThePlasmaHead_IsConfirmedAtOnce_OthersAreLeft()
        {
            // A change request for tool 5 is left unconfirmed.
            Pin(toolHal_, "tool-prep-no").S32 = 5;
            Pin(toolHal_, "change-tool").Bit = true;
            Assert.False(toolHal_.ToolChanged.Value);

            // The request is dropped and raised again with the plasma tool number; this time
            // ToolChanged goes true without any other input.
            Pin(toolHal_, "change-tool").Bit = false;
            Pin(toolHal_, "tool-prep-no").S32 = PlasmaTool;
            Pin(toolHal_, "change-tool").Bit = true;
            Assert.True(toolHal_.ToolChanged.Value);
        }

        [Fact]
        public void ManualFire_IsRefusedUntilHomed_DroppedOnBreakaway_AndRefusedInDryRun()
        {
            var torchHal = new PlasmaTorchHalComponent();
            var homed = new BehaviorSubject<bool>(false);
            var breakaway = new HalPin("breakaway", HalValueType.Bit);
            var torch = new PlasmaTorchController(schedulers_, torchHal,
                Fake<IMachinePowerStatus>.Of(("MachinePoweredOn", true)), Fake<IHomingStatusProvider>.Of(("AllAxesHomedObs", homed)),
                new HalBitInput(breakaway), new PlasmaDutyCycleMonitor(schedulers_) { PeriodMs = 1000, UpdateMs = 100 },
                null, Fake<IDialogService>.Of());

            // With homing still false, the forced-on request is refused and reads back false.
            torch.ForceTorchOn.SetValue(true);
            Assert.False(torch.ForceTorchOn.Value);

            homed.OnNext(true);
            torch.ForceTorchOn.SetValue(true);
            Assert.True(torch.ForceTorchOn.Value);

            // Raising the breakaway input drops a torch already forced on, and dry-run mode
            // refuses a new request even when homed.
            breakaway.Bit = true;
            Assert.False(torch.ForceTorchOn.Value);

            torch.DryRun.SetValue(true);
            torch.ForceTorchOn.SetValue(true);
            Assert.False(torch.ForceTorchOn.Value);
        }
    }
}
