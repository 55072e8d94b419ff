/*
 * Turns a MachineMainConfig into a set of Machinekit configuration files in an output directory.
 * It first checks the EtherCAT domains, then runs two pre-passes that gather remap and system NC
 * file contributions from components. After that it writes the INI, the HAL file, the EtherCAT XML
 * when needed, empty parameter and tool table files, and the system NC files. The INI must be
 * written before the HAL file, because HAL validation reads machine.ini from the same directory.
 * HAL output is built in order: module loads in dependency order, then functions by priority, then
 * each IHalEntry component by descending output priority.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using Solsarel.Core;

namespace Solsarel.Cnc.Configuration
{
    /// <summary>
    /// Implements IMachineMainConfigGenerator for Machinekit. Generate writes the launcher files
    /// plus a "machine" subdirectory, while GenerateConfigs writes only the machine configuration.
    /// </summary>
    public class MachinekitMachineMainConfigGenerator : IMachineMainConfigGenerator
    {
        /// <summary>
        /// Option key that, when paired with the CS1000 value, switches CS1200 slaves to the CS1000
        /// type in the EtherCAT XML. Both key and value are matched with CompareLowerNoWhitespace.
        /// </summary>
        private const string OPT_KEY_GPIOGATEWAY = "gpiog";
        /// <summary>
        /// Used both as the option value to match and as the replacement slave type name written to
        /// the XML.
        /// </summary>
        private const string OPT_VAL_CS1000 = "CS1000";

        private readonly string rootNameOverride_;
        /// <summary>
        /// Passed to every ISystemNcFileContributor during the pre-pass. It is null when the
        /// constructor default is used.
        /// </summary>
        private readonly ISystemNcTemplateRegistry templates_;

        /// <summary>
        /// Throws <see cref="InvalidOperationException"/> when the EtherCAT domain
        /// configuration fails validation, listing every validation message.
        /// </summary>
        private static void ValidateEthercatDomains(MachineMainConfig config)
        {
            IReadOnlyList<ValidationIssue> issues = ConfigValidator.ValidateEthercatDomains(config.Components);
            if (issues.Count > 0)
            {
                // All messages are joined with Environment.NewLine, so a single exception reports
                // every issue at once.
                throw new InvalidOperationException(string.Join(Environment.NewLine,
                    issues.Select(i => i.Message)));
            }
        }

        public MachinekitMachineMainConfigGenerator(string rootNameOverride = null,
            ISystemNcTemplateRegistry templates = null)
        {
            rootNameOverride_ = rootNameOverride;
            templates_ = templates;
        }

        /// <summary>
        /// Validation runs before anything is written, so a failing config leaves even launcher.ini
        /// and run.py untouched. Paths are built by appending "/", so directory must already exist.
        /// </summary>
        public void Generate(MachineMainConfig mainConfig, string directory, string systemNcDirectory, IEnumerable<ConfigKvp> opts)
        {
            ValidateEthercatDomains(mainConfig);
            File.WriteAllText(directory + "/launcher.ini", MachinekitLauncherFile.GetFileContents());
            File.WriteAllText(directory + "/run.py", MachinekitPythonRunCommand.GetFileContents());
            var machineDirectory = directory + "/machine";
            Directory.CreateDirectory(machineDirectory);
            GenerateConfigs(mainConfig, machineDirectory, systemNcDirectory, opts);
        }

        /// <summary>
        /// Generate HAL/INI/XML configs and companion system NC files into <paramref name="directory"/>,
        /// without regenerating the launcher or run scripts.
        /// </summary>
        public void GenerateConfigs(MachineMainConfig mainConfig, string directory, string systemNcDirectory, IEnumerable<ConfigKvp> opts)
        {
            // Validates again because GenerateConfigs is public and can be called without
            // Generate.
            ValidateEthercatDomains(mainConfig);
            // From here on every step sees the augmented option sequence, not the caller's.
            opts = OptionalBusAutoEnabler.AugmentFlash(mainConfig, opts);
            // Both pre-passes run before any output is built. This way the interpreter and system
            // NC configs already hold their contributions when the INI and NC files are produced.
            RunRemapContributionPrepass(mainConfig, opts);
            RunSystemNcFileContributionPrepass(mainConfig, opts, templates_);

            // SingleOrDefault throws if more than one tp-shadow or motion component is present.
            var tpshadow = mainConfig.Components.OfType<MachineTpShadowConfig>().SingleOrDefault();
            var motion = mainConfig.Components.OfType<MachineMotionConfig>().SingleOrDefault();
            // First throws InvalidOperationException when there is no MachineHalFileConfig
            // component.
            var haldata = mainConfig.Components.First(x => x is MachineHalFileConfig);

            // The INI is produced before the tp-shadow is assigned to motion, so only later output
            // sees that assignment. It must also exist before CreateHalFile, which reads it back.
            CreateIniFile(mainConfig, directory + "/machine.ini", opts);

            if (tpshadow != null && motion != null)
            {
                motion.AssignTpShadow(tpshadow);
            }

            if (haldata is MachineHalFileConfig hc)
            {
                // The HAL file name comes from the config's MainFile value.
                CreateHalFile(mainConfig, directory + "/" + hc.MainFile.Value, opts);
            }
            else
            {
                CreateHalFile(mainConfig, directory + "/machine.hal", opts);
            }

            if (mainConfig.Components.FirstOrDefault(x => x is MachineEthercatConfig) is MachineEthercatConfig)
            {
                CreateEthercatConfigFile(mainConfig, directory + "/machine-ec.xml", opts);
            }

            if (mainConfig.Components.FirstOrDefault(x => x is MachineInterpConfig) is MachineInterpConfig interp)
            {
                // Stays empty when no subroutine path is set. Because progdir is used as a plain
                // string prefix for file names below, those names then carry no directory.
                var progdir = string.Empty;
                if (!string.IsNullOrWhiteSpace(interp.SubroutinePath.Value))
                {
                    progdir = directory + "/" + interp.SubroutinePath.Value.NormalizeDirectory();
                    Directory.CreateDirectory(progdir);
                }

                if (!string.IsNullOrEmpty(systemNcDirectory))
                {
                    systemNcDirectory = systemNcDirectory.NormalizeDirectory();
                }

                // Creates or truncates the parameter file, leaving it empty; the stream is
                // disposed right away.
                using (File.Create(directory + "/" + interp.ParameterFile.Value))
                {
                }

                if (mainConfig.Components.FirstOrDefault(x => x is MachineSystemNcFilesConfig) is MachineSystemNcFilesConfig statenc)
                {
                    // Copies each top-level file of the system NC directory, overwriting existing
                    // copies, and marks each one as protected.
                    foreach (var f in Directory.GetFiles(systemNcDirectory))
                    {
                        var fileName = Path.GetFileName(f);
                        var outFile = progdir + fileName;
                        File.Copy(f, outFile, true);
                        statenc.AddProtectedFile(fileName);
                    }

                    // Records names written by overriding base files, so contributed files cannot
                    // replace them. Comparison is ordinal, so case differences count as different
                    // names.
                    var baseOverridden = new HashSet<string>(StringComparer.Ordinal);

                    foreach (var file in statenc.Files)
                    {
                        // Base files without OverrideBase are not written here at all.
                        if (!file.OverrideBase.Value)
                        {
                            continue;
                        }

                        // A null file name becomes "", which makes the target path progdir itself.
                        var path = file.Filename.Value ?? "";
                        // These writes follow the directory copy, so a base file with the same
                        // name as a copied file replaces it.
                        File.WriteAllText(progdir + path, file.FileContents.Value.ConvertNewlinesToUnix().CleanupEndOfFileNewLines('\n'));
                        statenc.AddProtectedFile(path);
                        baseOverridden.Add(path);
                    }

                    // Emit contributed files. A base file marked as overriding
                    // keeps precedence over a contributed file of the same name.
                    foreach (var contributed in statenc.ContributedFiles)
                    {
                        var path = contributed.Filename.Value ?? "";
                        if (baseOverridden.Contains(path))
                        {
                            continue;
                        }

                        // Contributed files are written after the copies, so they also overwrite a
                        // copied file of the same name.
                        File.WriteAllText(progdir + path, contributed.FileContents.Value.ConvertNewlinesToUnix().CleanupEndOfFileNewLines('\n'));
                        statenc.AddProtectedFile(path);
                    }
                }
            }

            if (mainConfig.Components.FirstOrDefault(x => x is MachineIoModConfig) is MachineIoModConfig io)
            {
                // Creates an empty tool table. The using declaration disposes the stream at the
                // end of the block.
                using var ioTools = File.Create(directory + "/" + io.ToolTable.Value);
            }
        }

        /// <summary>
        /// Pre-pass: walk a <see cref="MachineMainConfig"/>'s components,
        /// invoke <see cref="IInterpRemapContributor.GetRemapContributions"/> on
        /// every contributor, and hand the union of non-null results to the
        /// <c>MachineInterpConfig</c>.
        /// </summary>
        private static void RunRemapContributionPrepass(MachineMainConfig mainConfig, IEnumerable<ConfigKvp> opts)
        {
            // Without an interpreter component there is nowhere to put remaps, so contributors are
            // not even queried.
            var interp = mainConfig.Components.OfType<MachineInterpConfig>().FirstOrDefault();
            if (interp == null)
            {
                return;
            }

            var contributed = new List<MachineRemapConfig>();
            foreach (var component in mainConfig.Components)
            {
                if (component is IInterpRemapContributor contributor)
                {
                    // Null result lists and null entries are dropped. For example, results null
                    // and [a, null, b] from two contributors give [a, b].
                    var emissions = contributor.GetRemapContributions(opts);
                    if (emissions != null)
                    {
                        foreach (var emission in emissions)
                        {
                            if (emission != null)
                            {
                                contributed.Add(emission);
                            }
                        }
                    }
                }
            }

            // Called even when the list is empty, so the interpreter always receives this pass's
            // result.
            interp.SetContributedRemaps(contributed);
        }

        /// <summary>
        /// Pre-pass: walk a <see cref="MachineMainConfig"/>'s components,
        /// invoke <see cref="ISystemNcFileContributor.GetSystemNcFileContributions"/>
        /// on every contributor against the supplied <see cref="ISystemNcTemplateRegistry"/>,
        /// and hand the union of non-null results to the
        /// <c>MachineSystemNcFilesConfig</c> so they are written
        /// alongside the operator-supplied base files.
        /// </summary>
        private static void RunSystemNcFileContributionPrepass(MachineMainConfig mainConfig, IEnumerable<ConfigKvp> opts, ISystemNcTemplateRegistry templates)
        {
            // Same shape as the remap pre-pass, but gated on a system NC files component, and
            // contributors also receive the template registry.
            var systemNcFiles = mainConfig.Components.OfType<MachineSystemNcFilesConfig>().FirstOrDefault();
            if (systemNcFiles == null)
            {
                return;
            }

            var contributed = new List<MachineSystemNcFileConfig>();
            foreach (var component in mainConfig.Components)
            {
                if (component is ISystemNcFileContributor contributor)
                {
                    var emissions = contributor.GetSystemNcFileContributions(opts, templates);
                    if (emissions != null)
                    {
                        foreach (var emission in emissions)
                        {
                            if (emission != null)
                            {
                                contributed.Add(emission);
                            }
                        }
                    }
                }
            }

            systemNcFiles.SetContributedFiles(contributed);
        }

        private void CreateIniFile(MachineMainConfig mainConfig, string path, IEnumerable<ConfigKvp> opts)
        {
            var sb = new StringBuilder();
            mainConfig.AppendIniData(sb, opts);
            // The INI text is produced entirely by MainConfig.AppendIniData and then goes through
            // CleanupFileNewLines.
            File.WriteAllText(path, CleanupFileNewLines(sb.ToString()));
        }

        private void CreateHalFile(MachineMainConfig mainConfig, string path, IEnumerable<ConfigKvp> opts)
        {
            StringBuilder sb = new StringBuilder();

            // Each IHalModule component gets its own wrapper, and the wrapper's IsLoaded flag
            // guards against loading a module twice.
            List<HalModuleWrapper> halModules = mainConfig.Components.Where(x => x is IHalModule)
                .Select(x => new HalModuleWrapper { Module = x as IHalModule }).ToList();

            // This call can append an EtherCAT conf wrapper to halModules, so it must run before
            // modules are loaded and functions declared.
            var commonComponents = ResolveCommonComponentReferences(halModules, mainConfig.Components, opts);
            IReadOnlyList<MachineIoStatusChannelDescriptor> statusChannels =
                MachineIoStatusChannelBuilder.Build(mainConfig.Components);
            // Adds the IO status GUI component only when there are channels, a GUI provider
            // exists, and no component is already named gui-io-status (CompareLowerNoWhitespace).
            // This happens before any HAL entries are appended.
            if (statusChannels.Count > 0 && commonComponents.HalGuiCompProvider != null &&
                !commonComponents.HalGuiCompProvider.Components.Any(component =>
                    component.Name.Value.CompareLowerNoWhitespace("gui-io-status")))
            {
                commonComponents.HalGuiCompProvider.AppendRuntimeComponent(
                    MachineIoStatusChannelBuilder.CreateGuiComponent(statusChannels));
            }

            LoadHalModules(sb, halModules, opts);
            sb.AppendUnixNewLine();

            if (halModules.Any(m => m.Module is MachineEthercatConfig))
            {
                // Emits the line "newthread ethercat-config-thread 250000000 posix" after the
                // module loads.
                sb.AppendUnixLine($"newthread {"ethercat-config-thread"} {250000000} posix");
                var guiComps = commonComponents.HalGuiCompProvider;
                // Unlike the gui-io-status check above, this name match is an exact ordinal
                // comparison.
                if (guiComps != null &&
                    !guiComps.Components.Any(c => c.Name.Value == "gui-ethercat"))
                {
                    guiComps.AppendRuntimeComponent(
                        MachineEthercatDiagnostics.CreateGuiComponent(
                            MachineEthercatDiagnostics.Build(mainConfig.Components), guiComps.Components));
                }
            }

            DeclareModuleFunctions(sb, halModules, opts);
            sb.AppendUnixNewLine();

            // OrderByDescending is stable, so components with equal ComponentOutputPriority keep
            // their order in Components.
            foreach (var config in mainConfig.Components.Where(x => x is IHalEntry).OrderByDescending(x => x.ComponentOutputPriority))
            {
                if (config is IHalEntry entry)
                {
                    entry.AppendHalEntry(sb, commonComponents, opts);
                    sb.AppendUnixNewLine();
                }
            }


            string hal = CleanupFileNewLines(sb.ToString());

            // Validation checks the final HAL text against machine.ini in the same directory,
            // before the HAL file is written.
            HalEmissionValidator.Validate(hal, File.ReadAllText(Path.Combine(Path.GetDirectoryName(path), "machine.ini")), path);

            File.WriteAllText(path, hal);
        }

        private void CreateEthercatConfigFile(MachineMainConfig mainConfig, string path, IEnumerable<ConfigKvp> opts)
        {
            StringBuilder stringBuilder = new StringBuilder();
            // The caller only calls this when an EtherCAT component exists, so EcConfig is
            // non-null here.
            MachineEthercatConfig EcConfig = mainConfig.Components.FirstOrDefault(x => x is MachineEthercatConfig) as MachineEthercatConfig;

            stringBuilder.AppendUnixLine("<masters>");
            foreach (MachineEthercatMasterConfig master in EcConfig.Masters)
            {
                AppendEthercatMasterXml(stringBuilder, master, mainConfig, opts);
            }
            stringBuilder.AppendUnixLine("</masters>");

            File.WriteAllText(path, CleanupFileNewLines(stringBuilder.ToString()));
        }

        /// <summary>
        /// Writes one master element containing its used domains and mapped slaves. It expects a
        /// domains component and a motion component, both of which are dereferenced without a
        /// check. appTimePeriod comes from the motion PeriodNs.
        /// </summary>
        private void AppendEthercatMasterXml(StringBuilder sb,
            MachineEthercatMasterConfig master,
            MachineMainConfig config,
            IEnumerable<ConfigKvp> opts)
        {
            MachineEthercatDomainsConfig doms = config.Components.FirstOrDefault(x => x is MachineEthercatDomainsConfig) as MachineEthercatDomainsConfig;
            MachineMotionConfig motion = config.Components.FirstOrDefault(x => x is MachineMotionConfig) as MachineMotionConfig;

            sb.AppendUnixLine(FormattableString.Invariant($"\t<master idx=\"{master.Index.Value}\" appTimePeriod=\"{motion.PeriodNs.Value}\" refClockSyncCycles=\"{master.RefClockSyncCycles.Value}\">"));

            List<MachineEthercatDomainConfig> usedDomains = new List<MachineEthercatDomainConfig>();

            foreach (MachineEthercatDomainConfig domain in doms.Domains)
            {
                // A domain counts as used when any slave map of this master reads or writes it.
                // For example, with domains 0, 1 and 2 and a single map reading 0 and writing 1,
                // only domains 0 and 1 are written, in index order.
                if (master.SlaveMaps.FirstOrDefault(x => x.ReadDomainIndex.Value == domain.Index.Value || x.WriteDomainIndex.Value == domain.Index.Value) != null)
                {
                    usedDomains.Add(domain);
                }
            }

            string pre = "\t\t";

            foreach (MachineEthercatDomainConfig dom in usedDomains.OrderBy(x => x.Index.Value))
            {
                AppendEthercatDomainXml(sb, dom, pre);
            }

            bool switchCs1200ClassesToCs1000 = false;
            if (opts != null)
            {
                // Any option whose key matches gpiog and whose value matches CS1000 turns on the
                // switch.
                ConfigKvp gpiogit = opts.FirstOrDefault(x => x.Key.CompareLowerNoWhitespace(OPT_KEY_GPIOGATEWAY) && x.Value.CompareLowerNoWhitespace(OPT_VAL_CS1000));
                if (gpiogit != null)
                {
                    switchCs1200ClassesToCs1000 = true;
                }
            }

            //This is the slave special mapping code.
            foreach (EthercatMappedSlave entry in MachineEthercatDiagnostics.GetMappedSlaves(config.Components, master))
            {
                MachineEthercatSlaveMappingConfig map = entry.Mapping;
                IEthercatSlaveConfig slave = entry.Slave;
                int position = entry.Position;

                // A mapped slave's read and write domains must exist, because their Index values
                // are dereferenced in the XML below.
                MachineEthercatDomainConfig readDomain = doms.Domains.FirstOrDefault(x => x.Index.Value == map.ReadDomainIndex.Value);
                MachineEthercatDomainConfig writeDomain = doms.Domains.FirstOrDefault(x => x.Index.Value == map.WriteDomainIndex.Value);

                // Entries without a slave config produce no XML.
                if (slave != null)
                {
                    string slaveName = slave.EthercatSlaveType;

                    // Only the exact, case-sensitive type "CS1200" is renamed.
                    if (slaveName == "CS1200" && switchCs1200ClassesToCs1000)
                    {
                        slaveName = OPT_VAL_CS1000;
                    }

                    // Slaves with a DC config get a nested dcConf element; all others get a
                    // self-closing slave element.
                    if (slave is IEthercatDcSlaveConfig dcs && dcs.DcConfig != null)
                    {
                        sb.AppendUnixLine(FormattableString.Invariant($"{pre}<slave idx=\"{position}\" type=\"{slaveName}\" name=\"{slave.EthercatFileName}\" read-idx=\"{readDomain.Index.Value}\" write-idx=\"{writeDomain.Index.Value}\">"));
                        sb.AppendUnixLine(FormattableString.Invariant($"{pre}\t<dcConf assignActivate=\"{dcs.DcConfig.AssignActivateWord.Value}\" sync0Cycle=\"{dcs.DcConfig.Sync0Cycles.Value}\" sync0Shift=\"{dcs.DcConfig.Sync0Shift.Value}\" />"));
                        sb.AppendUnixLine($"{pre}</slave>");
                    }
                    else
                    {
                        sb.AppendUnixLine(FormattableString.Invariant($"{pre}<slave idx=\"{position}\" type=\"{slaveName}\" name=\"{slave.EthercatFileName}\" read-idx=\"{readDomain.Index.Value}\" write-idx=\"{writeDomain.Index.Value}\" />"));
                    }
                }
            }

            sb.AppendUnixLine("\t</master>");
        }

        private void AppendEthercatDomainXml(StringBuilder sb, MachineEthercatDomainConfig domain, string prefix)
        {
            sb.AppendLine(FormattableString.Invariant($"{prefix}<domain idx=\"{domain.Index.Value}\" name=\"{domain.Name.Value}\" updateCycles=\"{domain.UpdateCycles.Value}\" />"));
        }

        /// <summary>
        /// Each provider is the first matching module or component, and a missing one leaves its
        /// property unset. An EtherCAT module also adds a conf module wrapper with InstanceNumber 0
        /// to halModules, so it is loaded and its functions declared. Device output channels are
        /// configured here as a side effect.
        /// </summary>
        private MachineConfigCommonComponents ResolveCommonComponentReferences(List<HalModuleWrapper> halModules, IEnumerable<IMachineComponentConfig> components, IEnumerable<ConfigKvp> opts)
        {
            MachineConfigCommonComponents commonComponents = new MachineConfigCommonComponents();
            var stepgenprovider = halModules.FirstOrDefault(x => x.Module is IMachineStepgenProvider);
            if (stepgenprovider != null)
            {
                commonComponents.StepgenProvider = stepgenprovider;
            }

            var btint = halModules.FirstOrDefault(x => x.Module is MachineBtintConfig);
            if (btint != null)
            {
                commonComponents.OptionalTorchInterface = btint;
            }

            var ecModule = halModules.FirstOrDefault(x => x.Module is MachineEthercatConfig);
            if (ecModule != null)
            {
                commonComponents.EthercatProvider = ecModule;
                commonComponents.EthercatConfProvider = new HalModuleWrapper { InstanceNumber = 0, Module = new MachineEthercatConfigModuleConfig() };
                halModules.Add(commonComponents.EthercatConfProvider);
            }

            commonComponents.Components = components;

            var axes = components.FirstOrDefault(x => x is MachineAxesConfig) as MachineAxesConfig;
            if (axes != null)
            {
                commonComponents.Axes = axes;
                // The Z axis is the first axis whose coordinate matches "z" under
                // CompareLowerNoWhitespace.
                var zaxis = axes.Axes.FirstOrDefault(x => x.Coordinate.Value.CompareLowerNoWhitespace("z"));
                if (zaxis != null)
                {
                    commonComponents.ZAxis = zaxis;
                }
            }

            var guiComps = components.FirstOrDefault(x => x is MachineHalGuiCompsConfig) as MachineHalGuiCompsConfig;
            if (guiComps != null)
            {
                commonComponents.HalGuiCompProvider = guiComps;
            }

            var deviceOutputs = components.FirstOrDefault(x => x is MachineDeviceOutputsConfig) as MachineDeviceOutputsConfig;
            if (deviceOutputs != null)
            {
                commonComponents.DeviceOutputs = deviceOutputs;
                deviceOutputs.ConfigureChannels(components, opts);
            }

            return commonComponents;
        }

        /// <summary>
        /// A single Replace pass shortens runs of three newlines but not longer ones; for example,
        /// "a\n\n\n\nb" becomes "a\n\n\nb". Trailing newlines are then trimmed before the
        /// end-of-file cleanup.
        /// </summary>
        private string CleanupFileNewLines(string content)
        {
            //Generation adds extra return after comment
            return content.Replace("\n\n\n", "\n\n").TrimEnd('\n').CleanupEndOfFileNewLines('\n');
        }

        private void LoadHalModules(StringBuilder sb, IEnumerable<HalModuleWrapper> modules, IEnumerable<ConfigKvp> opts)
        {
            sb.AppendUnixLine("# MODULES");
            sb.AppendUnixNewLine();

            foreach (var module in modules)
            {
                // Modules already loaded as a dependency of an earlier module are skipped inside
                // LoadHalModule.
                LoadHalModule(sb, module, modules, opts);
            }
        }

        /// <summary>
        /// Loads depth-first: each dependency is loaded before the module itself, and IsLoaded is
        /// set after the module is emitted. For example, if A depends on B, B's instantiation
        /// appears before A's, and B is skipped when the loop reaches it.
        /// </summary>
        private void LoadHalModule(StringBuilder sb, HalModuleWrapper helper, IEnumerable<HalModuleWrapper> allHelpers, IEnumerable<ConfigKvp> opts)
        {
            if (helper.IsLoaded)
            {
                return;
            }
            if (helper.Module.Depends != null)
            {
                foreach (var deptype in helper.Module.Depends)
                {
                    // Dependencies are matched by exact runtime type, so a subclass does not
                    // satisfy one. First throws if no module of that type is present.
                    var dep = allHelpers.First(x => x.Module.GetType() == deptype);

                    if (dep != null)
                    {
                        LoadHalModule(sb, dep, allHelpers, opts);
                    }
                }
            }
            helper.Module.AppendHalModuleInstantiate(sb, opts);
            helper.IsLoaded = true;
        }

        /// <summary>
        /// Logic gates and position-dependent outputs contribute one wrapper per gate or output,
        /// and twin gantry functions are added only when IsTwinGantry is true. Other modules
        /// contribute their Functions list when it is non-null.
        /// </summary>
        private void DeclareModuleFunctions(StringBuilder sb, IEnumerable<HalModuleWrapper> modules, IEnumerable<ConfigKvp> opts)
        {
            sb.AppendUnixLine("# FUNCTIONS");
            sb.AppendUnixNewLine();

            var halFuncts = new List<FunctionHelper>();

            foreach (var module in modules)
            {
                if (module.Module is MachineLogicGatesConfig logicGates)
                {
                    foreach (var gate in logicGates.Gates)
                    {
                        foreach (MachineHalFunctConfig func in gate.Functions)
                        {
                            halFuncts.Add(new FunctionHelper { Instance = new HalModuleWrapper { Module = gate }, Function = func });
                        }
                    }
                }
                else if (module.Module is MachinePositionDependentOutputsConfig posdep)
                {
                    foreach (MachinePositionDependentOutputConfig posout in posdep.Outputs)
                    {
                        foreach (MachineHalFunctConfig func in posout.Functions)
                        {
                            halFuncts.Add(new FunctionHelper { Instance = new HalModuleWrapper { Module = posout }, Function = func });
                        }
                    }
                }
                else if (module.Module is MachineTwinGantryConfig twinGantry)
                {
                    if (twinGantry.IsTwinGantry(opts))
                    {
                        foreach (MachineHalFunctConfig func in twinGantry.Functions)
                        {
                            halFuncts.Add(new FunctionHelper { Instance = module, Function = func });
                        }
                    }
                }
                else
                {
                    if (module.Module.Functions != null)
                    {
                        foreach (var func in module.Module.Functions)
                        {
                            halFuncts.Add(new FunctionHelper { Instance = module, Function = func });
                        }
                    }
                }
            }

            // Sorting is by descending Priority, and stable ordering keeps collection order among
            // equal priorities. Each line is built from the owning wrapper's instance name.
            foreach (var func in halFuncts.OrderByDescending(x => x.Function.Priority))
            {
                sb.AppendUnixLine(func.Function.GetHalEntry(func.Instance.GetInstanceName()));
            }
        }

        /// <summary>
        /// Pairs a HAL function with the wrapper whose instance name is used when formatting its
        /// entry.
        /// </summary>
        private class FunctionHelper
        {
            public HalModuleWrapper Instance { get; set; }
            public MachineHalFunctConfig Function { get; set; }
        }
    }
}
