/*
 * Drives each probing and cutting wizard view model through the shared CamRig. Generate activates
 * the view model, sets its inputs and runs its command, so that the file creation handler records
 * one new program path. OpenAndCommit then runs that program in the interpreter and writes the
 * given cycle outputs, plus the run's #4700-#4799 changes, into the shared parameters. Each test
 * then reads the text the wizard shows. Because the rig is a class fixture, parameters and the
 * created-file list carry over between tests. The last tests cover the regenerate guard, the work
 * probe output override and the wizard selection menu.
 */
using System;
using System.Linq;
using System.Windows.Input;
using Solsarel.Cnc.Cam.Wizards;
using Solsarel.Cnc.Cam.Wizards.Cutting;
using Solsarel.Cnc.Configuration;
using Solsarel.Cnc.Interp;
using Solsarel.Cnc.Machine.Io;
using Solsarel.Cnc.Workspaces;
using Solsarel.Core.Menus;
using Solsarel.Tech.Plasma.Gui.Selection;
using Xunit;

namespace Solsarel.Tests.Cam
{
    /// <summary>
    /// Each wizard generates its program through the file creation handler; the interpreter opens
    /// it with the system NC files, and what the run leaves in the parameters is read back.
    /// </summary>
    public class WizardTests : IClassFixture<CamRig>
    {
        /// <summary>
        /// One CamRig is shared by every test in this class, so parameters written by one test's
        /// OpenAndCommit stay in place for the next.
        /// </summary>
        private readonly CamRig rig_;

        public WizardTests(CamRig rig) => rig_ = rig;

        /// <summary>
        /// Shorthand for a numbered parameter used as a probe cycle output passed to OpenAndCommit.
        /// </summary>
        private static NcParameter P(int address, double value) => new NcParameter(address, value);

        [Fact]
        public void SingleProbe_ShowsTheProbedWorkOffsetAxis()
        {
            var vm = new SingleProbeWizardVm(rig_.Schedulers, rig_.Translator, rig_.Units, rig_.FileHandler, rig_.KeyLocker,
                rig_.Probes, rig_.WorkOffsets, rig_.Workspace, rig_.Auto, rig_.Parameters, false);
            string path = rig_.Generate(vm, () => vm.RunProbe);
            // #5223 is given as the cycle's output; OpenAndCommit writes it into the shared
            // parameters, and the wizard's text follows that parameter as G54 Z with three
            // decimals in mm.
            rig_.OpenAndCommit(path, P(5223, 12.5));
            Assert.Equal("G54 Z 12.500 mm", vm.ProbeResultText);
        }

        [Fact]
        public void CornerProbe_ShowsBothProbedAxes()
        {
            var vm = new ProbeCornerWizardVm(rig_.Schedulers, rig_.Translator, rig_.Units, rig_.FileHandler, rig_.KeyLocker,
                rig_.Probes, rig_.WorkOffsets, rig_.Workspace, rig_.Auto, rig_.Parameters);
            string path = rig_.Generate(vm, () => vm.RunProbe);
            // #5221 becomes the X result and #5223 the Z result; the first text shows Z and the
            // second shows X.
            rig_.OpenAndCommit(path, P(5221, 3), P(5223, 1.5));
            Assert.Equal(("G54 Z 1.500 mm", "G54 X 3.000 mm"), (vm.FirstProbeResultText, vm.SecondProbeResultText));
        }

        [Fact]
        public void AxisAlignment_AngleFromTheProbedPoints()
        {
            var vm = new ProbeAxisAlignmentWizardVm(rig_.Schedulers, rig_.Translator, rig_.Units, rig_.FileHandler, rig_.KeyLocker,
                rig_.Probes, rig_.Parameters, rig_.WorkOffsets, rig_.Workspace, rig_.Auto, null, null);
            string path = rig_.Generate(vm, () => vm.GenerateProgram);
            // Two points along X searched in Y: 0.1745 over 100 is 0.1 degree.
            rig_.OpenAndCommit(path, P(4705, 2), P(4706, 2), P(4707, 1), P(4708, 1), P(4709, 0), P(4710, 0), P(4711, 100), P(4712, 0.17453));
            // The angle is shown signed, with four decimals, in degrees.
            Assert.Equal("+0.1000 deg", vm.AngleText);
        }

        [Fact]
        public void AxisCenter_ShowsTheMeasuredCentre()
        {
            var vm = new ProbeAxisCenterWizardVm(rig_.Schedulers, rig_.Translator, rig_.Units, rig_.FileHandler, rig_.KeyLocker,
                rig_.Probes, rig_.Parameters, rig_.WorkOffsets, rig_.Workspace, rig_.Auto, null, null);
            string path = rig_.Generate(vm, () => vm.GenerateProgram);
            // As the expected strings show, the centre text reports #4705 and the error text
            // reports #4710 with a sign, each to four decimals.
            rig_.OpenAndCommit(path, P(4705, 1.25), P(4706, 40), P(4707, -18.75), P(4708, 21.25), P(4709, 1), P(4710, 0.05));
            Assert.Equal(("1.2500 mm", "+0.0500 mm   updated"), (vm.CenterText, vm.CenterErrorText));
        }

        [Fact]
        public void LevelSurface_ShowsTheCorrectionAngleTheCycleGave()
        {
            var vm = new ProbeLevelSurfaceWizardVm(rig_.Schedulers, rig_.Translator, rig_.Units, rig_.FileHandler, rig_.RotaryAxis,
                rig_.KeyLocker, null, null, rig_.Probes, rig_.Parameters, rig_.WorkOffsets, rig_.Workspace, rig_.Auto);
            // The width is set through the callback so it lands after activation and before the
            // generate command is checked with CanExecute.
            string path = rig_.Generate(vm, () => vm.GenerateProgram, () => vm.ProbeWidthVm.SetValue(50));
            // The level cycle's stand-in in the interpreter reports 0 as its value.
            rig_.OpenAndCommit(path);
            Assert.Equal("0.0000 deg", vm.CorrectionAngleText);
        }

        [Fact]
        public void RoundTube_CopiesTheCycleResultIntoTheStationPayload_AndShowsIt()
        {
            // rig_.Parameters is passed twice, filling two parameter arguments with the same
            // manager.
            var vm = new ProbeRoundTubeWizardVm(rig_.Schedulers, rig_.Translator, rig_.Units, rig_.FileHandler, rig_.RotaryAxis,
                rig_.KeyLocker, null, null, rig_.Probes, rig_.Parameters, rig_.Parameters, rig_.WorkOffsets, rig_.Workspace, rig_.Auto);
            string path = rig_.Generate(vm, () => vm.GenerateProgram, () => vm.TubeDiameterVm.SetValue(50));
            // Cycle outputs go to #4705-#4707 and #4720-#4721; the centre text shows #4705 as H
            // and #4706 as Z, and the size text shows the OD of 50 that was entered.
            rig_.OpenAndCommit(path, P(4705, 0.2), P(4706, -0.1), P(4707, 50), P(4720, 48), P(4721, 1));
            Assert.Equal(("Assigned H 0.2000   Z -0.1000 mm", "Entered OD 50.0000 mm"), (vm.CenterText, vm.SizeText));
        }

        [Fact]
        public void RectangularTube_CopiesTheCycleResultIntoTheStationPayload_AndShowsIt()
        {
            var vm = new ProbeRectangularTubeWizardVm(rig_.Schedulers, rig_.Translator, rig_.Units, rig_.FileHandler, rig_.RotaryAxis,
                rig_.KeyLocker, null, null, rig_.Probes, rig_.Parameters, rig_.Parameters, rig_.WorkOffsets, rig_.Workspace, rig_.Auto);
            string path = rig_.Generate(vm, () => vm.GenerateProgram, () =>
            {
                vm.TubeWidthVm.SetValue(60);
                vm.TubeHeightVm.SetValue(40);
                vm.ProbeStationCountVm.SetValue(2);
                vm.ProbeToStabilizerDistanceVm.SetValue(-300);
            });
            // Checks that the generated program's G16.1 line carries the 60 by 40 inputs to three
            // decimals, before anything is run.
            Assert.Contains("G16.1 X60.000 Y40.000 R0.000 E0.000 P1 D4.000 Z12.700 L1 Q54 H1", System.IO.File.ReadAllText(path));
            rig_.OpenAndCommit(path, P(4705, -0.3), P(4706, 0.1), P(4707, 60.1), P(4720, 40.2), P(4721, 0));
            // Here the size text reports the measured #4707 and #4720 values, 60.1 by 40.2, rather
            // than the entered 60 by 40.
            Assert.Equal(("Existing H used; measured H -0.3000   Z 0.1000 mm", "Measured 60.1000 x 40.2000 mm"), (vm.CenterText, vm.SizeText));
            // Two location results, one for each probe station asked for above.
            Assert.Equal(2, vm.WizardInsight.LocationResults.Count);
        }

        [Fact]
        public void StructuralAngle_ProgramOpens()
        {
            var vm = new ProbeStructuralAngleWizardVm(rig_.Schedulers, rig_.Translator, rig_.Units, rig_.FileHandler, rig_.RotaryAxis, rig_.KeyLocker);
            // No assertion of its own: OpenAndCommit already asserts that the interpreter opened
            // the program without error.
            rig_.OpenAndCommit(rig_.Generate(vm, () => vm.GenerateProgram, () =>
            {
                vm.AngleWidthVm.SetValue(50);
                vm.AngleHeightVm.SetValue(50);
            }));
        }

        [Fact]
        public void TubeCut_ProgramPiercesTwicePerPart()
        {
            var services = new PlasmaTechSelectionVmCommonServices(rig_.Schedulers, rig_.Translator, rig_.Units, new PlasmaTechSelectionVmFactory());
            var tech = new MultiplePlasmaTechRepositorySelectionVm(services, new Solsarel.Tech.Plasma.MultiplePlasmaTechRepositoryManager(rig_.Schedulers), null);
            var vm = new TubeCutWizardVm(rig_.Schedulers, rig_.Translator, rig_.Units, rig_.FileHandler, null, tech, rig_.KeyLocker);
            string path = rig_.Generate(vm, () => vm.GenerateProgram, () =>
            {
                vm.TubeDiameterVm.SetValue(50);
                // The default part list already holds one part, whose length is set here.
                vm.Parts[0].PartLengthVm.SetValue(500);
            });
            // Counts the blocks whose normalized text contains M103; with this single part of 500,
            // the program must have exactly two.
            Assert.Equal(2, rig_.OpenAndCommit(path).Blocks.Count(b => b.NormalizedContents?.Contains("M103") == true));
        }

        [Fact]
        public void WorkProbeCalibration_RunsTheGaugeRoutine_AndShowsItsReturnCode()
        {
            var vm = new WorkProbeCalibrationWizardVm(rig_.Schedulers, rig_.Translator, rig_.Units, new CalibrationGaugeSettings(), rig_.FileHandler,
                rig_.Position, rig_.WorkOffsets, rig_.Probes, rig_.KeyLocker,
                new Solsarel.Core.Gui.EditingVmCommonServices(rig_.Schedulers, rig_.Translator, null, rig_.Units), rig_.Parameters, rig_.Workspace, rig_.Auto);
            // The wizard is activated here so that SetReference runs on an active view model;
            // Generate then activates it again.
            vm.Activator.Activate();
            vm.SetReference.Execute().Subscribe();
            string path = rig_.Generate(vm, () => vm.GenerateProgram);
            // The [2] matches the index of the probe the rig defines with ProbeRole.WorkProbe.
            Assert.Contains("O<work_cal_probe> call [2] [2.000]", System.IO.File.ReadAllText(path));
            // In the interpreter every probe move runs to its end, so the Z radius is off.
            rig_.OpenAndCommit(path);
            Assert.Equal(("Failed - probe radius out of range", true), (vm.ResultStatus, vm.ResultIsError));
        }

        [Fact]
        public void WorkProbeStress_StopsOnAGeometryFailure_AndShowsTheCyclesDone()
        {
            var vm = new WorkProbeStressWizardVm(rig_.Schedulers, rig_.Translator, rig_.Units, new CalibrationGaugeSettings(), rig_.FileHandler,
                rig_.KeyLocker, rig_.Probes, rig_.Parameters, rig_.Workspace, rig_.Auto);
            string path = rig_.Generate(vm, () => vm.GenerateProgram);
            // In the interpreter every contact is a search's end, so the first cycle measures a bore
            // too wide and the routine returns 1 before counting it.
            rig_.OpenAndCommit(path);
            Assert.Equal("0 / 100 cycles   (0 contacts)", vm.ProgressText);
        }

        [Fact]
        public void Guard_MarksTheProgramStaleWhenAnInputChanges()
        {
            var vm = new ProbeLevelSurfaceWizardVm(rig_.Schedulers, rig_.Translator, rig_.Units, rig_.FileHandler, rig_.RotaryAxis,
                rig_.KeyLocker, null, null, rig_.Probes, rig_.Parameters, rig_.WorkOffsets, rig_.Workspace, rig_.Auto);
            rig_.Generate(vm, () => vm.GenerateProgram, () => vm.ProbeWidthVm.SetValue(50));
            // Right after generating, the program is current and the generate command stays
            // disabled until an input changes.
            Assert.True(vm.GeneratedProgramIsCurrent);
            Assert.False(((ICommand)vm.GenerateProgram).CanExecute(null));

            // Setting the same value again does not count as a change.
            vm.ProbeWidthVm.SetValue(50);
            Assert.True(vm.GeneratedProgramIsCurrent);
            // A different value marks the program stale, sets the status text and enables
            // generating again.
            vm.ProbeWidthVm.SetValue(60);
            Assert.False(vm.GeneratedProgramIsCurrent);
            Assert.Equal("Generate required.", vm.InputStatusText);
            Assert.True(((ICommand)vm.GenerateProgram).CanExecute(null));
        }
            [Fact]
        public void WorkProbeOverride_LowersWhileAllowed_RaisesWhileForced()
        {
            // One output channel named wp-actuate, the same name the rig's work probe definition
            // carries, so the override controller and the probe controller refer to the same
            // output.
            var devices = new DeviceOutputHalComponent(new[] { new MachineDeviceOutputChannelDescriptor("wp-actuate", null, "Work probe", MachineDeviceOutputEmergencyPolicy.Direct, true) });
            using var overrides = new DeviceOutputOverrideController(devices);
            // Finds one of the channel's pins by its suffix after the channel name; Single throws
            // if that pin is missing or repeated.
            global::Bellefen.Core.HalPin Pin(string name) => devices.Pins.Items.Single(p => p.Name == "wp-actuate-" + name);
            var vm = new WorkProbeOverrideVm(rig_.Schedulers, rig_.Translator, rig_.Probes, overrides);
            Assert.True(vm.Available);
            // Lowering is refused until the override-enabled pin is set.
            Assert.False(((ICommand)vm.LowerProbe).CanExecute(null));

            Pin("override-enabled").Bit = true;
            vm.LowerProbe.Execute().Subscribe();
            // Lowering sets both the value and the set pins, after which raising is still refused.
            Assert.True(Pin("override-value").Bit && Pin("override-set").Bit);
            Assert.False(((ICommand)vm.RaiseProbe).CanExecute(null));

            Pin("override-active").Bit = true;
            // Once override-active is set, lowering is refused and raising writes the release pin.
            Assert.False(((ICommand)vm.LowerProbe).CanExecute(null));
            vm.RaiseProbe.Execute().Subscribe();
            Assert.True(Pin("override-release").Bit);
        }

        [Fact]
        public void SelectionMenu_ActivatesTheChosenWizard_AndTakesItsTitle()
        {
            var mainMenu = new MenuGroup("main");
            var manager = new MultipleWorkspaceManagerVm(rig_.Schedulers, rig_.Translator,
                new WorkspaceMenuScope { MainMenu = mainMenu, MenuContributionComposer = new MenuContributionComposer(mainMenu) });
            manager.AddWorkspaceVm(new ProbeStructuralAngleWizardVm(rig_.Schedulers, rig_.Translator, rig_.Units, rig_.FileHandler, rig_.RotaryAxis, rig_.KeyLocker), "Angle");
            manager.AddWorkspaceVm(new ProbeLevelSurfaceWizardVm(rig_.Schedulers, rig_.Translator, rig_.Units, rig_.FileHandler, rig_.RotaryAxis,
                rig_.KeyLocker, null, null, rig_.Probes, rig_.Parameters, rig_.WorkOffsets, rig_.Workspace, rig_.Auto), "Level");
            using var menu = new WizardSelectionMenuEntry(rig_.Schedulers, manager);
            // The menu holds a single group, whose entries are taken as menu commands in the order
            // the workspaces were added.
            var commands = menu.Groups.Items.Single().GroupEntries.Items.Cast<IMenuCommand>().ToList();
            Assert.Equal(new[] { "Probe Structural Angle", "Probe Leveling" }, commands.Select(c => c.Title));
            Assert.Equal("Wizard", menu.Title);

            // Choosing the second entry activates the level wizard, and the menu title changes
            // from Wizard to that wizard's title.
            commands[1].Execute();

            Assert.IsType<ProbeLevelSurfaceWizardVm>(manager.ActiveTabVm.ViewModel);
            Assert.Equal("Probe Leveling", menu.Title);
            // After the choice, the active wizard's own entry is disabled and the other entry
            // stays enabled.
            Assert.Equal(new[] { true, false }, commands.Select(c => c.Enabled));
        }
    }
}
