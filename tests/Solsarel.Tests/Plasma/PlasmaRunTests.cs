/*
 * Exercises plasma run-time pieces on their own. These are the duty-cycle monitor's sliding
 * window, the pre-run check and handler that stop programs needing a cut-setting selection or
 * starting with the torch broken away, and the THC debug logger that samples pins and saves a log
 * through a file dialog. Tests that wait on real time share WaitUntil, which polls rather than
 * sleeping a fixed span. The class runs in a collection with parallelization off because the
 * monitor's timer needs free pool threads.
 */
using System;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using Bellefen.Core;
using Newtonsoft.Json;
using Solsarel.Cnc.Interp;
using Solsarel.Cnc.Machine.Io;
using Solsarel.Cnc.Plasma;
using Solsarel.Cnc.Plasma.Gui;
using Solsarel.Core;
using Solsarel.Core.Dialog;
using Solsarel.Core.Files;
using Solsarel.Core.Translation;
using Solsarel.Core.Units;
using Solsarel.Tech.Plasma;
using Solsarel.Tests.TechPlasma;
using Xunit;

namespace Solsarel.Tests.Plasma
{
    // The duty cycle is measured by a timer on the thread pool: run alone, away from the tests that
    // keep pool threads waiting.
    [CollectionDefinition(nameof(PlasmaRunTests), DisableParallelization = true)]
    public class PlasmaRunTestsCollection { }

    [Collection(nameof(PlasmaRunTests))]
    public class PlasmaRunTests
    {
        private readonly TestSchedulers schedulers_ = new TestSchedulers();

        /// <summary>
        /// Polls every 10 ms for up to 10 s, then asserts the condition once more so that a timeout
        /// fails on the final state instead of passing.
        /// </summary>
        private static void WaitUntil(Func<bool> condition)
        {
            var deadline = DateTime.UtcNow.AddSeconds(10);
            while (!condition() && DateTime.UtcNow < deadline)
                Thread.Sleep(10);
            Assert.True(condition());
        }

        [Fact]
        public void DutyCycle_IsTheOnShareOfTheWindow_AtMostAll()
        {
            var monitor = new PlasmaDutyCycleMonitor(schedulers_) { PeriodMs = 1000, UpdateMs = 20 };

            var on = System.Diagnostics.Stopwatch.StartNew();
            monitor.SetSignalValue(true);
            Thread.Sleep(200);
            monitor.SetSignalValue(false);
            // Duty cycle is a percentage of the 1000 ms window: about 200 ms on gives 200 / 10 =
            // 20, and the wait accepts 10 points either side.
            double expected = on.ElapsedMilliseconds / 10.0;
            WaitUntil(() => Math.Abs(monitor.DutyCycle - expected) <= 10);

            // On for longer than the window: the whole window, no more.
            monitor.SetSignalValue(true);
            // 1300 ms on exceeds the 1000 ms window, so the value must settle between 90 and 100,
            // never above.
            Thread.Sleep(1300);
            WaitUntil(() => monitor.DutyCycle >= 90);
            Assert.InRange(monitor.DutyCycle, 90, 100);
        }

        [Fact]
        public void PreRun_ProgramReadingCutSettingsIsStoppedWithoutASelection()
        {
            var manager = new MultiplePlasmaTechRepositoryManager(schedulers_);
            var breakaway = new HalPin("breakaway", HalValueType.Bit);
            var torchBreak = new HalOverridableBitInput(breakaway, new HalPin("breakaway-over", HalValueType.Bit));
            var check = new PlasmaPreRunCheck(manager, torchBreak);
            NcProgram Program(string line) => new NcProgram
            {
                ProgramHasPlasma = true,
                InterpMainFile = new AliasedNcFile { File = new NcFile { RawContents = new[] { "G21", line } } },
            };

            // A program reading the cut-height parameter with nothing selected gets a single
            // non-warning issue, while a program that reads no cut setting gets a single warning.
            Assert.False(Assert.Single(check.Check(Program("G1 Z#<_HAL[cut-height]>"))).IsWarning);
            Assert.True(Assert.Single(check.Check(Program("G1 Z2"))).IsWarning);

            // With the breakaway input raised, the breakaway issue is listed first and the run
            // handler refuses to start.
            breakaway.Bit = true;
            Assert.Equal("Torch breakaway is active", check.Check(Program("G1 Z2")).First().Description);
            var dialogs = Fake<IDialogService>.Of();
            Assert.False(new PlasmaPreRunHandler(schedulers_, new NoTranslationTranslator(), dialogs, manager, torchBreak)
                .CheckBeforeRun(Program("G1 Z2")));

            // Once the breakaway is cleared and a repository supplies a selection, a program
            // reading cut height passes with no issues.
            breakaway.Bit = false;
            manager.RegisterPlasmaTechRepository(TechPlasmaFixture.CreateRepository());
            Assert.Empty(check.Check(Program("G1 Z#<_hal[cut-height]>")));
        }

        [Fact]
        public void ThcDebugLog_IsCapturedAndSavedToTheChosenFile()
        {
            var thcHal = new PlasmaThcDebugHalComponent();
            var torchHal = new PlasmaTorchHalComponent();
            // Pins are fixed before logging starts, so every captured sample must carry case 3 and
            // 121.5 V.
            thcHal.Pins.Items.Single(p => p.Name == "arcv").Float = 121.5;
            thcHal.Pins.Items.Single(p => p.Name == "thc-case").S32 = 3;
            var path = Path.Combine(Directory.CreateTempSubdirectory("p014-thc").FullName, "cut.plasmalog");
            var offered = (DialogDescriptorFiles)null;
            var dialogs = new SavingDialogs(path, d => offered = d);
            using var logger = new PlasmaThcDebugLogger(schedulers_, thcHal, torchHal);
            using var stop = new PlasmaThcDebugLogStopCommandHandler(schedulers_, logger,
                new FileSerializer(PlasmaGlobalProperties.ThcDebugFileExtensionDescriptor, new JsonObjectSerializer()), dialogs);
            var vm = new PlasmaThcDebugVm(schedulers_, new NoTranslationTranslator(), new DefaultUnitDetailProvider(),
                thcHal, torchHal, logger, stop);
            Assert.Equal(121.5, vm.ArcVoltageVm.UserInput.Value);

            // Starting the log enables the stop handler; stopping disables it again, offers a save
            // dialog limited to .plasmalog and writes the samples as JSON to the chosen path.
            vm.StartLogCommand.Execute().Subscribe();
            Assert.True(stop.Enabled);
            WaitUntil(() => logger.Log.Samples.Count >= 3);
            vm.StopLogCommand.Execute().Subscribe();

            Assert.False(stop.Enabled);
            Assert.Equal(new[] { ".plasmalog" }, offered.Extensions.Extensions);
            var saved = JsonConvert.DeserializeObject<PlasmaThcDebugLog>(File.ReadAllText(path));
            Assert.True(saved.Samples.Count >= 3);
            Assert.All(saved.Samples, s => Assert.Equal((3, 121.5), (s.ThcCase, s.ArcVoltage)));
        }

        /// <summary>
        /// Dialog service that answers Ok to every message and returns the given path from every
        /// file dialog, reporting the offered descriptor back to the test.
        /// </summary>
        private sealed class SavingDialogs : IDialogService
        {
            private readonly string path_;
            private readonly Action<DialogDescriptorFiles> offered_;

            public SavingDialogs(string path, Action<DialogDescriptorFiles> offered)
            {
                path_ = path;
                offered_ = offered;
            }

            public DialogResultStandard ShowMessageDialog(DialogDescriptor descriptor) => new DialogResultStandard(DialogResult.Ok);

            public FileDialogResult ShowFileDialog(DialogDescriptorFiles descriptor)
            {
                offered_(descriptor);
                return new FileDialogResult(DialogResult.Ok, new[] { path_ });
            }
        }
    }
}
