/*
 * Gathers one machine's configuration into a single object that the rest of the app reads from.
 * The constructor takes the main config, a flash config, the trajectory section, unit details and
 * two repository roots. It picks the interpreter, system NC file, IO, axes and rotary-axis
 * sections out of the main config's component list. It builds a settings scope name and the local
 * and remote config directories. The NC, parameter and tool paths are not stored: each is
 * recomputed on every read from those directories and the current interpreter or IO values.
 * ResolveMachineConfig is the usual entry point, since it also finds the trajectory section and
 * looks up its units.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Solsarel.Cnc.Configuration;
using Solsarel.Cnc.Machine.Launching;
using Solsarel.Core;
using Solsarel.Core.Units;


namespace Solsarel.Mint.Scopes
{
    public class MachineConfigScope
    {
        /// <summary>
        /// Lower-cased machine name passed through RemoveWhiteSpace, then "_", then the last
        /// dash-separated segment of the flash config's Uuid; for a Uuid of "1234-abcd" the suffix
        /// is "abcd".
        /// </summary>
        public string SettingsScopeName { get; }

        public FlashMachineConfig FlashConfig { get; }
        public MachineMainConfig RawConfig { get; }
        public MachineInterpConfig Interp { get; }
        public MachineSystemNcFilesConfig NcFiles { get; }
        public MachineIoModConfig Io { get; }
        public MachineTrajectoryConfig Trajectory { get; }
        public IEnumerable<MachineAxisConfig> Axes { get; }

        /// <summary>
        /// First axis whose RenderRole is RotaryChuck, or null when no axis has that role.
        /// </summary>
        public MachineAxisConfig RotaryAxis { get; }


        /// <summary>
        /// Materialized once in the constructor, so later changes to the source sequence are not
        /// seen here.
        /// </summary>
        public IReadOnlyList<MachineAttachmentConfig> DeclaredAttachments { get; }

        public UnitDetail MachineLinearUnits { get; }
        public UnitDetail MachineAngularUnits { get; }

        public string LocalConfigDirectory { get; }
        public string RemoteConfigDirectory { get; }
        /// <summary>
        /// Combines the local config directory with the interpreter's subroutine path, so it
        /// follows any later change to that value.
        /// </summary>
        public string LocalNcDirectory { get => (LocalConfigDirectory + Interp.SubroutinePath.Value).NormalizeDirectory(); }
        public string RemoteNcDirectory { get => (RemoteConfigDirectory + Interp.SubroutinePath.Value).NormalizeDirectory(); }
        public string ParameterFilePath { get => (LocalConfigDirectory + Interp.ParameterFile.Value).NormalizeFileSlashes(); }
        public string ToolFilePath { get => (LocalConfigDirectory + Io.ToolTable.Value).NormalizeFileSlashes(); }

        public MachineConfigScope(FlashMachineConfig flashConfig, MachineMainConfig config, MachineTrajectoryConfig traj, UnitDetail linearUnits, UnitDetail angularUnits, string localRepoRoot, string remoteRepoRoot, IEnumerable<MachineAttachmentConfig> declaredAttachments = null)
        {
            FlashConfig = flashConfig ?? throw new ArgumentNullException(nameof(flashConfig));
            RawConfig = config ?? throw new ArgumentNullException(nameof(config));
            // The fallback applies only when the argument is null; an empty sequence passed in is
            // kept as an empty list.
            DeclaredAttachments = (declaredAttachments ?? config.Components.OfType<MachineAttachmentConfig>()).ToList();
            Trajectory = traj ?? throw new ArgumentNullException(nameof(traj));
            MachineLinearUnits = linearUnits ?? throw new ArgumentNullException(nameof(linearUnits));
            MachineAngularUnits = angularUnits ?? throw new ArgumentNullException(nameof(angularUnits));

            // Each lookup takes the first component of the requested type and leaves the property
            // null when the config has no such component.
            Interp = config.Components.FirstOrDefault(x => x is MachineInterpConfig) as MachineInterpConfig;
            NcFiles = config.Components.FirstOrDefault(x => x is MachineSystemNcFilesConfig) as MachineSystemNcFilesConfig;
            Io = config.Components.FirstOrDefault(x => x is MachineIoModConfig) as MachineIoModConfig;
            Axes = (config.Components.FirstOrDefault(x => x is MachineAxesConfig) as MachineAxesConfig).Axes;
            RotaryAxis = Axes.FirstOrDefault(x => x.RenderRole.Value == AxisRenderRole.RotaryChuck);

            SettingsScopeName = RawConfig.MachineName.Value.ToLower().RemoveWhiteSpace() + "_" + FlashConfig.Uuid.Split('-').Last();
            // For a root of "C:/repo" the string passed to NormalizeDirectory is
            // "C:/repo/machine/".
            LocalConfigDirectory = (localRepoRoot + CONFIG_DIR_SUFFIX).NormalizeDirectory();
            RemoteConfigDirectory = (remoteRepoRoot + CONFIG_DIR_SUFFIX).NormalizeDirectory();
        }

        const string CONFIG_DIR_SUFFIX = @"/machine/";
        /// <summary>
        /// Copies the protected file entries into a new list, so callers can change the result
        /// without touching the config; returns an empty list when the config has no system NC
        /// files section.
        /// </summary>
        public IEnumerable<string> GetProtectedNcFilePaths()
        {
            List<string> protectedFilePaths = new List<string>();

            if (NcFiles != null)
            {
                foreach (var protectedFile in NcFiles.ProtectedFiles)
                {
                    protectedFilePaths.Add(protectedFile);
                }
            }

            return protectedFilePaths;
        }

        /// <summary>
        /// Takes the first trajectory component and resolves its linear and angular unit
        /// abbreviations through the provider before calling the constructor.
        /// </summary>
        static public MachineConfigScope ResolveMachineConfig(FlashMachineConfig flashConfig, MachineMainConfig config, IUnitDetailProvider units, string localRepoRoot, string remoteRepoRoot, IEnumerable<MachineAttachmentConfig> declaredAttachments = null)
        {
            var traj = (config.Components.FirstOrDefault(x => x is MachineTrajectoryConfig) as MachineTrajectoryConfig);
            return new MachineConfigScope(flashConfig, config, traj, units.GetUnitByAbbreviation(traj.LinearUnits.Value), units.GetUnitByAbbreviation(traj.AngularUnits.Value), localRepoRoot, remoteRepoRoot, declaredAttachments);
        }

        /// <summary>
        /// Returns the first HAL GUI component whose name matches according to
        /// CompareLowerNoWhitespace, or null when none matches.
        /// </summary>
        public MachineHalGuiCompConfig GetHalGuiCompByName(string name)
        {
            MachineHalGuiCompsConfig halGuiCompsConfig = RawConfig?.Components.FirstOrDefault(x => x is MachineHalGuiCompsConfig) as MachineHalGuiCompsConfig;
            foreach (var c in halGuiCompsConfig.Components)
            {
                if (c.Name.Value.CompareLowerNoWhitespace(name))
                    return c;
            }

            return null;
        }
    }
}
