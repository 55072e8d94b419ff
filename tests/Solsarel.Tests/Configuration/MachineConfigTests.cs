/*
 * Tests the machine configuration pipeline against the shipped "simulated.jdmconf": file round
 * trips, overlay chains, option variants, validation, controller file generation, GPIO conflict
 * detection, legacy option migration and the editor view model. Parse builds small configs from
 * JSON fragments, and T writes the "Type" member the serializer uses to choose each component's
 * class. CreateGenerateHandler wires generation to a dialog stub that answers with the test's
 * temporary directory, so written files and shown message titles can both be checked. Dispose
 * deletes that directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Concurrency;
using Solsarel.Cnc.Configuration;
using Solsarel.Cnc.Configuration.Commands;
using Solsarel.Cnc.Configuration.Gui;
using Solsarel.Core;
using Solsarel.Core.Dialog;
using Solsarel.Core.Files;
using Solsarel.Core.Files.MultiDocument;
using Solsarel.Core.Gui;
using Solsarel.Core.Reactive;
using Solsarel.Core.Translation;
using Solsarel.Core.Units;
using Xunit;

namespace Solsarel.Tests.Configuration
{
    public class MachineConfigTests : IDisposable
    {
        /// <summary>
        /// The config is read from the test output folder; most tests start from it, and its
        /// component count is asserted in several places.
        /// </summary>
        private static readonly string ShippedConfig = Path.Combine(AppContext.BaseDirectory, "cncconfigs", "simulated.jdmconf");

        private readonly string dir_ = Directory.CreateTempSubdirectory("p015-").FullName;
        private readonly JsonObjectSerializer serializer_ = new JsonObjectSerializer();
        private readonly MachineMainConfigFactory factory_;

        public MachineConfigTests()
        {
            factory_ = new MachineMainConfigFactory(serializer_);
        }

        public void Dispose() => Directory.Delete(dir_, true);

        /// <summary>
        /// For example, T("MachineAxesConfig") gives
        /// "Type":"Solsarel.Cnc.Configuration.MachineAxesConfig", the member that picks the
        /// concrete component class.
        /// </summary>
        private static string T(string type) => $"\"Type\":\"Solsarel.Cnc.Configuration.{type}\"";

        /// <summary>
        /// The doubled braces are literal braces, so Parse(c) reads
        /// {"MachineName":"T","Components":[c]}; extra goes straight after MachineName and must
        /// begin with a comma.
        /// </summary>
        private MachineMainConfig Parse(string components, string extra = "") =>
            serializer_.Deserialize<MachineMainConfig>($"{{\"MachineName\":\"T\"{extra},\"Components\":[{components}]}}");

        private string Write(string name, string json)
        {
            var path = Path.Combine(dir_, name);
            File.WriteAllText(path, json);
            return path;
        }

        [Fact]
        public void ConfigRoundTripsThroughItsFile()
        {
            var loaded = factory_.Create(ShippedConfig);
            var path = Path.Combine(dir_, "copy.jdmconf");
            // Writing the config to a new file and loading it again makes the comparison cover
            // both saving and reading.
            new MachineMainConfigFileSerializer(serializer_).Serialize(loaded, path);
            var again = factory_.Create(path);

            Assert.Equal(14, again.Immutable.Components.Count);
            Assert.DoesNotContain(null, again.Immutable.Components);
            // Comparing the two serialized strings checks that every component and value survived,
            // not just the count.
            Assert.Equal(serializer_.Serialize(loaded.Immutable), serializer_.Serialize(again.Immutable));
            Assert.Equal(3, again.Immutable.Components.OfType<MachineAxesConfig>().Single().Axes.Count);
        }

        [Fact]
        public void OverlayChainLayersEachFileOverItsBase()
        {
            // The overlay files name their bases by bare file names such as "base.jdmconf", so the
            // base is copied into the same folder.
            File.Copy(ShippedConfig, Path.Combine(dir_, "base.jdmconf"));
            // The middle layer overrides only the X axis's MaxVelocity; every other value has to
            // come from the base.
            Write("mid.jdmconf", $"{{\"MachineName\":\"Mid\",\"BaseConfigPath\":\"base.jdmconf\",\"Components\":[{{{T("MachineAxesConfig")},\"Axes\":[{{{T("MachineAxisConfig")},\"Index\":0,\"Coordinate\":\"X\",\"MaxVelocity\":9.0}}]}}]}}");
            var top = Write("top.jdmconf", "{\"MachineName\":\"Top\",\"BaseConfigPath\":\"mid.jdmconf\",\"Components\":[]}");

            var chain = new OverlayedMachineMainConfig(factory_);
            // Starting from the top file, the chain follows each BaseConfigPath down to the base
            // and layers every file over the one below it.
            chain.BuildFromTop(top);

            var config = chain.OverlayedConfig;
            Assert.Equal("Top", config.MachineName.Value);
            // The count stays the same as the base's, so the middle layer's axes component is
            // expected to merge into the base's axes rather than add a component.
            Assert.Equal(14, config.Components.Count);
            var x = config.Components.OfType<MachineAxesConfig>().Single().Axes.First(a => a.Coordinate.Value == "X");
            Assert.Equal(9.0, x.MaxVelocity.Value);
            // 9.0 comes from the middle overlay, while MaxLimit keeps the base file's value.
            Assert.Equal(48.0, x.MaxLimit.Value);
        }

        [Fact]
        public void VariantResolvesTheSelectedTaggedComponent()
        {
            // Two aux-output components are tagged to the option group "outputs": one for "two"
            // with one output and one for "four" with two outputs. The group's default is "two".
            var config = Parse(
                $"{{{T("MachineOptionGroupsConfig")},\"Groups\":[{{\"Name\":\"outputs\",\"Default\":\"two\",\"Choices\":[{{\"Value\":\"two\"}},{{\"Value\":\"four\"}}]}}]}}," +
                $"{{{T("MachineAuxOutputsConfig")},\"OptionGroupProp\":\"outputs\",\"OptionValueProp\":\"two\",\"Outputs\":[{{\"UserOutputNumber\":1}}]}}," +
                $"{{{T("MachineAuxOutputsConfig")},\"OptionGroupProp\":\"outputs\",\"OptionValueProp\":\"four\",\"Outputs\":[{{\"UserOutputNumber\":1}},{{\"UserOutputNumber\":2}}]}}");
            // A serializer round trip makes resolution run on a config shaped as it would be read
            // from a file.
            config = serializer_.Deserialize<MachineMainConfig>(serializer_.Serialize(config));

            // With no selections, the group's default picks the "two" variant; Single also proves
            // the "four" component is dropped.
            var byDefault = VariantResolver.Resolve(config, null).Components.OfType<MachineAuxOutputsConfig>().Single();
            var selected = VariantResolver.Resolve(config, new[] { new ConfigKvp("outputs", "four") }).Components.OfType<MachineAuxOutputsConfig>().Single();

            Assert.Equal("two", byDefault.OptionValue);
            Assert.Equal(2, selected.Outputs.Count);
            // A value that is not among the group's choices is expected to throw
            // InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => VariantResolver.Resolve(config, new[] { new ConfigKvp("outputs", "six") }));
        }

        [Fact]
        public void ValidationPassesTheShippedConfigAndReportsAMissingBaseSection()
        {
            var good = factory_.Create(ShippedConfig).Immutable;
            // The same components without the MachineBaseComponentsConfig section.
            var bad = new MachineMainConfig("Bad", null, null, 0, good.Components.Where(c => !(c is MachineBaseComponentsConfig)));

            Assert.Empty(ConfigValidator.Validate(good, new GenerateOptions()));
            // Exactly one issue is expected: an error whose message names BaseComponents.
            var issue = Assert.Single(ConfigValidator.Validate(bad, new GenerateOptions()));
            Assert.Equal(ValidationSeverity.Error, issue.Severity);
            Assert.Contains("BaseComponents", issue.Message);
        }

        [Fact]
        public void GenerationWritesTheControllerFilesForTheShippedConfig()
        {
            var (handler, dialogs, _) = CreateGenerateHandler(factory_.Create(ShippedConfig));

            handler.Execute(new GenerateMachineConfigFilesCommand());

            // No message titles were recorded, so generation went through without any dialog
            // beyond the folder choice.
            Assert.Empty(dialogs.Messages);
            Assert.True(File.Exists(Path.Combine(dir_, "launcher.ini")));
            Assert.True(File.Exists(Path.Combine(dir_, "run.py")));
            Assert.True(File.Exists(Path.Combine(dir_, "machine", "nc", "tool.tbl")));
            var ini = File.ReadAllText(Path.Combine(dir_, "machine", "machine.ini"));
            // The expected text uses "\n", so the generated files must have LF line endings.
            Assert.Contains("[AXIS_2]\nTYPE=LINEAR\n", ini);
            Assert.Contains("COORDINATES=X Y Z\n", ini);
            var hal = File.ReadAllText(Path.Combine(dir_, "machine", "machine.hal"));
            Assert.Contains("net x-en simio.gpio.001.out <= axis.0.amp-enable-out\n", hal);
            Assert.Contains("addf motion-controller servo-thread\n", hal);
            Assert.Contains("net x-pos-cmd => axis.0.motor-pos-fb\n", hal);
        }

        [Fact]
        public void GenerationWritesProbeSubroutinesFromTheShippedTemplates()
        {
            var shipped = factory_.Create(ShippedConfig).Immutable;
            // The probe uses GPIO pins 20 and 21 and M-codes 150 and 151 to enable and disable it.
            // Its hal name "work probe" contains a space, which shows as "work-probe" in the
            // generated subroutine name.
            var probe = new MachineGpioProbeConfig(new MachineGpioConfig(20, false, false), new MachineGpioConfig(21, true, false),
                halName: "work probe", probeIndex: 1, enableMCode: 150, disableMCode: 151, digitalOutputIndex: 0, role: ProbeRole.WorkProbe);
            var config = new MachineMainConfig("Probe", null, null, 0, shipped.Components.Concat(new IMachineComponentConfig[]
                { new MachineProbeConfig(new MachineGpioConfig(22, false, false), new[] { probe }), MachineSystemNcFilesConfig.GetDefaultConfig() }));
            // The same template registry goes to validation and to generation, so the validator
            // checks the config against the templates that will be used.
            var templates = new SystemNcTemplateRegistry(Path.Combine(AppContext.BaseDirectory, "systemnc-templates"));
            var systemNc = Directory.CreateDirectory(Path.Combine(dir_, "systemnc")).FullName;

            Assert.Empty(ConfigValidator.Validate(config, new GenerateOptions(), templates));
            // When the generator is called directly rather than through the handler, machine.ini
            // and the nc folder are expected directly in dir_, not in a "machine" subfolder.
            new MachinekitMachineMainConfigGenerator(null, templates).GenerateConfigs(config, dir_, systemNc, null);

            // M150, the enable code, is remapped to the "_probe_on" subroutine built from the hal
            // name.
            Assert.Contains("REMAP=M150 MODALGROUP=10 NGC=work-probe_probe_on\n", File.ReadAllText(Path.Combine(dir_, "machine.ini")));
            Assert.Contains("o<work-probe_probe_on> sub\n    M64 P0 (Activate and arm probe)\n", File.ReadAllText(Path.Combine(dir_, "nc", "work-probe_probe_on.ngc")));
            Assert.Contains("M150\n", File.ReadAllText(Path.Combine(dir_, "nc", "work_probe_offset.ngc")));
            // The probe index 1 appears as the "#<pi>" assignment in the subroutine generated from
            // the template.
            Assert.Contains("#<pi>=1\n", File.ReadAllText(Path.Combine(dir_, "nc", "workprobe_probe_rect_tube.ngc")));
        }

        [Fact]
        public void GpioConflictIsFoundAndStopsGeneration()
        {
            var shipped = factory_.Create(ShippedConfig);
            // Two outputs both claim GPIO 20 as an output.
            var outputs = Parse($"{{{T("MachineAuxOutputsConfig")},\"Outputs\":[" +
                "{\"UserOutputNumber\":1,\"Output\":{\"GpioNum\":20,\"IsOutput\":true}},{\"UserOutputNumber\":2,\"Output\":{\"GpioNum\":20,\"IsOutput\":true}}]}").Components.Single();
            // Replacing Immutable on the loaded document means the handler later works on the
            // conflicting config.
            shipped.Immutable = new MachineMainConfig("Conflict", null, null, 0, shipped.Immutable.Components.Append(outputs));

            // One conflict is expected for pin 20, listing both claimants.
            var conflict = Assert.Single(GpioClaimConflictDetector.Detect(shipped.Immutable.Components));
            Assert.Equal(20, conflict.Pin);
            Assert.Equal(2, conflict.Claimants.Count);

            var (handler, dialogs, _) = CreateGenerateHandler(shipped);
            handler.Execute(new GenerateMachineConfigFilesCommand());
            // The handler shows only the "GPIO Pin Conflicts" message and writes nothing, so dir_
            // stays empty.
            Assert.Equal("GPIO Pin Conflicts", Assert.Single(dialogs.Messages));
            Assert.Empty(Directory.GetFileSystemEntries(dir_));
        }

        [Fact]
        public void FlashMigrationDropsLegacyKeysAndPicksTheVariantOfTheEnabledAxes()
        {
            // Rotary axes A and B are keyed "rot-a" and "rot-b"; the optional component "rotary"
            // offers variant "a" with rot-a only and variant "ab" with both.
            var config = Parse(
                $"{{{T("MachineAxisConfig")},\"Index\":3,\"Coordinate\":\"A\",\"Key\":\"rot-a\"}}," +
                $"{{{T("MachineAxisConfig")},\"Index\":4,\"Coordinate\":\"B\",\"Key\":\"rot-b\"}}," +
                $"{{{T("MachineOptionalComponentConfig")},\"Key\":\"rotary\",\"Variants\":[" +
                "{\"Key\":\"a\",\"Members\":[{\"Key\":\"rot-a\"}]},{\"Key\":\"ab\",\"Members\":[{\"Key\":\"rot-a\"},{\"Key\":\"rot-b\"}]}]}");

            // With "axdis_B" set to "true", the test expects only axis A to count as enabled, so
            // variant "a" is chosen. "axdis_B" and "ROT" are dropped as legacy keys, giving two
            // change notes, while "sim" is kept.
            var result = FlashOptionMigrator.Migrate(config, new[] { new ConfigKvp("axdis_B", "true"), new ConfigKvp("ROT", "1"), new ConfigKvp("sim", "true") });

            Assert.Contains(result.Options, o => o.Key == "rotary" && o.Value == "a");
            Assert.Contains(result.Options, o => o.Key == "sim" && o.Value == "true");
            Assert.DoesNotContain(result.Options, o => o.Key == "ROT" || o.Key.StartsWith("axdis_"));
            Assert.Equal(2, result.Changes.Count(c => c.StartsWith("dropped legacy")));
        }

        [Fact]
        public void EditorBuildsComponentEditorsAndRebuildsTheModel()
        {
            var services = new EditingVmCommonServices(new TestSchedulers(), new NoTranslationTranslator(), null, new DefaultUnitDetailProvider());
            var factory = new MachineConfigVmFactory();
            // The factory is used through its generic IModelVmFactory interface to create the main
            // config view model.
            var vm = ((IModelVmFactory<MachineMainConfigVm>)factory).Create(typeof(MachineMainConfigVm), services);
            vm.AssignModel(factory_.Create(ShippedConfig).Immutable);

            // The first ComponentGroupVm holds one child editor for each component of the model.
            var components = vm.Children.OfType<ComponentGroupVm>().First();
            var display = components.Children.Single(c => c.ModelObject is MachineDisplayConfig);
            Assert.Contains(components.Children, c => c.HierarchicalName?.StartsWith("Axes") == true);

            vm.SelectedChild = display;
            // ReactiveCommand.Execute returns a cold observable, so the delete only runs once it
            // is subscribed.
            vm.DeleteComponent.Execute().Subscribe();
            Assert.Equal(13, vm.Model.Components.Count);

            vm.SelectedComponentDescriptor = vm.AvailableComponentTypes.Single(d => d.ComponentType == typeof(MachineDisplayConfig));
            vm.AddComponent.Execute().Subscribe();
            Assert.Equal(14, vm.Model.Components.Count);
            // The newly added component is appended at the end of the model's component list.
            Assert.IsType<MachineDisplayConfig>(vm.Model.Components.Last());
        }

        /// <summary>
        /// Puts the document into a one-document workspace and builds the generate handler with the
        /// folder-answering dialog stub and an options source that supplies no options. The
        /// workspace is returned as well, although the callers discard it.
        /// </summary>
        private (GenerateMachineConfigFilesCommandHandler, TestDialogService, MultiDocumentWorkspace<FileSerializableImmutable<MachineMainConfig>>) CreateGenerateHandler(FileSerializableImmutable<MachineMainConfig> document)
        {
            var schedulers = new TestSchedulers();
            var workspace = new MultiDocumentWorkspace<FileSerializableImmutable<MachineMainConfig>>(schedulers);
            workspace.Add(document);
            var dialogs = new TestDialogService(dir_);
            var handler = new GenerateMachineConfigFilesCommandHandler(schedulers, workspace, dialogs,
                new MachinekitMachineMainConfigGenerator(), factory_, new EmptyGenerateOptionsSource());
            return (handler, dialogs, workspace);
        }

        private sealed class TestSchedulers : ISchedulerProvider
        {
            public IScheduler Dispatcher => ImmediateScheduler.Instance;
            public IScheduler Immediate => ImmediateScheduler.Instance;
            public IScheduler Default => ImmediateScheduler.Instance;
        }

        /// <summary>Answers the folder dialog with the test's folder and records message titles.</summary>
        private sealed class TestDialogService : IDialogService
        {
            private readonly string folder_;
            public List<string> Messages { get; } = new List<string>();

            public TestDialogService(string folder) => folder_ = folder;

            public DialogResultStandard ShowMessageDialog(DialogDescriptor descriptor)
            {
                // Only the title is recorded, because the tests compare titles.
                Messages.Add(descriptor.Title);
                return new DialogResultStandard(DialogResult.Ok);
            }

            /// <summary>
            /// Every file dialog returns the test folder as its single choice, so generation writes
            /// into dir_.
            /// </summary>
            public FileDialogResult ShowFileDialog(DialogDescriptorFiles descriptor) =>
                new FileDialogResult(DialogResult.Ok, new[] { folder_ });
        }
    }
}
