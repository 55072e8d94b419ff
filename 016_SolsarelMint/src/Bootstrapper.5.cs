/*
 * Converts legacy machine settings into their current form during startup. Legacy attachment
 * entries become AttachmentParameters once a verified backup exists. Probe configurations are
 * built from the hardware GPIO probes, with legacy probe values laid over them, and three defaults
 * are used when neither source gives any. The legacy probe settings file is backed up and then
 * removed. Configured attachments that lack parameters are filled in from their defaults. If
 * seeding runs after the attachment migration, migrated entries are kept, because seeding skips
 * any index that already has parameters.
 */
using Solsarel.Cnc.Configuration;
using Solsarel.Cnc.Core.Settings;
using Solsarel.Cnc.Machine.Attachments;
using Solsarel.Core.Dialog;
using Solsarel.Core.Numeric;
using Solsarel.Core.Units;
using Solsarel.Mint.Settings;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Solsarel.Mint
{
    public partial class Bootstrapper
    {
        /// <summary>
        /// Writes and verifies a backup first, then moves every legacy attachment into
        /// AttachmentParameters and empties the legacy list. Backup failures throw, so a failed
        /// backup leaves the settings unmigrated.
        /// </summary>
        void MigrateLegacyAttachments(AttachmentSettings asettings,
            IReadOnlyList<MachineAttachmentConfig> configAttachments,
            ISettingsManager settingsManager, string scopeName)
        {
            // An empty legacy list means there is nothing to migrate. Because the list is cleared
            // at the end, a second call returns here and makes no further backup.
            if (asettings.Attachments.Count == 0)
                return;

            string backupDir = Path.Combine(settingsManager.PerMachineRootPath, scopeName, asettings.Category, "backup");
            Directory.CreateDirectory(backupDir);
            // The timestamp goes down to milliseconds, so repeated migrations get separate backup
            // files. The full path is resolved so the dialog can show the user an absolute
            // location.
            string backupPath = Path.GetFullPath(Path.Combine(backupDir, asettings.Name + "_" + DateTime.Now.ToString("yyyyMMdd-HHmmss-fff", CultureInfo.InvariantCulture) + ".jdso"));
            log_.Information("Saving legacy attachment backup for {MachineScope} to {BackupPath}", scopeName, backupPath);
            bool backupSucceeded = settingsManager.SaveSettingAs(asettings, backupPath);
            if (!backupSucceeded) throw new IOException("Attachment migration could not save its backup: " + backupPath);
            var backup = new FileInfo(backupPath);
            // A save that reports success but leaves a missing or empty file still counts as a
            // failed backup. This happens before any data is changed.
            if (!backup.Exists || backup.Length <= 0)
                throw new IOException("Attachment migration could not verify its backup: " + backupPath);
            log_.Information("Verified legacy attachment backup at {BackupPath} ({BackupBytes} bytes)", backupPath, backup.Length);
            // Offsets are handed to the tool table settings before the loop reads the same entries
            // and the list is cleared.
            LegacyAttachmentOffsetMigration.Import(asettings.Attachments,
                (ToolTableSettings)(object)settingsManager.GetSettingsObject(typeof(ToolTableSettings), null),
                rootScope_.UnitProvider);
            var renamed = new List<string> {};

            foreach (var old in asettings.Attachments) {
                // cfg is null when no configured attachment has this index.
                // HasUnexpectedNameChange receives it either way and decides whether a rename is
                // reported.
                var cfg = configAttachments.FirstOrDefault(c => c.Index.Value == old.Index.Value);
                if (LegacyAttachmentOffsetMigration.HasUnexpectedNameChange(old, cfg))
                    renamed.Add(cfg.DisplayName.Value + " (#" + cfg.Index.Value + ")");
                // Each legacy entry becomes a parameter record under its own index, with an empty
                // name and all of its offset and tuning values carried over.
                asettings.AttachmentParameters.Add(new AttachmentParams(
                    old.Index.Value, string.Empty,
                    old.Offset.Value,
                    old.OnDwell.Value, old.OffDwell.Value,
                    old.RapidHeight.Value, old.OperationalHeight.Value,
                    old.FeedRate.Value, old.PlungeFeedRate.Value, old.TimeoutSeconds.Value));
            }

            // Clearing the legacy list is what makes later calls return early at the top.
            asettings.Attachments.Clear();
            // The dialog appears only when at least one name changed. It lists each renamed
            // attachment as "name (#index)" and gives the backup path.
            if (renamed.Count > 0) {
                rootScope_.DialogService.ShowMessageDialog(new DialogDescriptorOkMessageBox(
                    "Attachments Updated",
                    "Attachment names were updated to match the machine configuration. Saved offsets and tuning values were retained. Previous settings were backed up on this PC at:" + Environment.NewLine + backupPath,
                    string.Join(Environment.NewLine, renamed),
                    "Alert", false));
            }
        }

        /// <summary>
        /// Probes are keyed by index, so a later source replaces an earlier one at the same index.
        /// The result is returned sorted by index.
        /// </summary>
        private IReadOnlyList<Solsarel.Cnc.Machine.Probing.ProbeConfig> BuildProbeSeeds(
            UnitDetail machineLinearUnits,
            UnitDetail machineAngularUnits,
            IEnumerable<MachineGpioProbeConfig> gpioProbes,
            ProbeSettings legacyProbeSettings)
        {
            var probes = new Dictionary<int, Solsarel.Cnc.Machine.Probing.ProbeConfig>();

            // Null probes and probes with a zero or negative index are skipped. If two GPIO probes
            // share an index, the last one wins.
            foreach (var physical in gpioProbes.Where(p => p != null && p.ProbeIndex > 0))
            {
                probes[physical.ProbeIndex] = CreateDefaultProbeConfig(
                    physical.ProbeIndex,
                    GetProbeDisplayName(physical),
                    machineLinearUnits,
                    machineAngularUnits,
                    physical.Role.Value);
            }

            if (legacyProbeSettings?.Probes != null)
            {
                foreach (var legacy in legacyProbeSettings.Probes.Where(p => p != null && p.Index.Value > 0))
                {
                    Solsarel.Cnc.Machine.Probing.ProbeConfig converted;
                    try
                    {
                        // Legacy values are converted into the machine's linear and angular units
                        // so they can be compared with the seeds and merged. A probe whose
                        // conversion throws is dropped without a log entry.
                        converted = legacy
                            .ResolveConfigUnits(rootScope_.UnitProvider)
                            .GetInNewUnits(machineLinearUnits, machineAngularUnits);
                    }
                    catch
                    {
                        continue;
                    }

                    if (probes.TryGetValue(converted.Index.Value, out var seed))
                    {
                        // Preserve the physical identity from the machine hardware
                        // configuration, but bring forward any non-zero offset or
                        // positive tuning value from the legacy settings.
                        probes[converted.Index.Value] = OverlayLegacyProbeConfig(seed, converted);
                    }
                    else
                    {
                        // A legacy probe with no matching hardware probe is kept as converted,
                        // with its own description.
                        probes[converted.Index.Value] = converted;
                    }
                }
            }

            // The three defaults are used only when neither the hardware configuration nor the
            // legacy settings produced a usable probe.
            if (probes.Count == 0)
            {
                probes[1] = CreateDefaultProbeConfig(1, "Electrical Probe", machineLinearUnits, machineAngularUnits, ProbeRole.Ohmic);
                probes[2] = CreateDefaultProbeConfig(2, "Floating Probe", machineLinearUnits, machineAngularUnits, ProbeRole.FloatingHead);
                probes[3] = CreateDefaultProbeConfig(3, "Work Probe", machineLinearUnits, machineAngularUnits, ProbeRole.WorkProbe);
            }

            return probes
                .OrderBy(pair => pair.Key)
                .Select(pair => pair.Value)
                .ToList();
        }

        /// <summary>
        /// By constructor order, matching OverlayLegacyProbeConfig, the defaults are high feed 100,
        /// low feed 15, retry dwell 0.25 s, diameter 0 and a zero overtravel. Only a floating head
        /// gets a Z offset, of 0.075 in machine linear units.
        /// </summary>
        private static Solsarel.Cnc.Machine.Probing.ProbeConfig CreateDefaultProbeConfig(
            int index,
            string description,
            UnitDetail machineLinearUnits,
            UnitDetail machineAngularUnits,
            ProbeRole role)
        {
            var offset = new Position();
            if (role == ProbeRole.FloatingHead)
                offset.Z = 0.075;

            return new Solsarel.Cnc.Machine.Probing.ProbeConfig(
                index,
                description,
                new UnitizedPosition(machineLinearUnits, machineAngularUnits, offset),
                100,
                15,
                0.25,
                0,
                new UnitizedPosition(machineLinearUnits, machineAngularUnits, new Position()));
        }

        /// <summary>
        /// Each name source is tried in turn, skipping blank ones. With no display name, no HAL
        /// name and role None, probe index 4 is named "Probe 4".
        /// </summary>
        private static string GetProbeDisplayName(MachineGpioProbeConfig probe)
        {
            if (!string.IsNullOrWhiteSpace(probe.DisplayName))
                return probe.DisplayName;
            if (!string.IsNullOrWhiteSpace(probe.HalName))
                return probe.HalName;
            if (probe.Role.Value != ProbeRole.None)
                return probe.Role.Value.ToString();
            return "Probe " + probe.ProbeIndex.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Identity, meaning index and description, and the units come from the seed. Offset and
        /// overtravel take each non-zero legacy axis, and each tuning value takes the legacy value
        /// when it is positive. Both inputs are already in machine units.
        /// </summary>
        private static Solsarel.Cnc.Machine.Probing.ProbeConfig OverlayLegacyProbeConfig(
            Solsarel.Cnc.Machine.Probing.ProbeConfig seed,
            Solsarel.Cnc.Machine.Probing.ProbeConfig legacy)
        {
            var offset = OverlayNonZeroPosition(seed.Offset.Value.Position,
                                                legacy.Offset.Value.Position);
            var overtravel = OverlayNonZeroPosition(seed.Overtravel.Value.Position,
                                                    legacy.Overtravel.Value.Position);

            return new Solsarel.Cnc.Machine.Probing.ProbeConfig(
                seed.Index.Value,
                seed.Description.Value,
                new UnitizedPosition(seed.Offset.Value.LinearUnits,
                                     seed.Offset.Value.AngularUnits,
                                     offset),
                PositiveOrDefault(legacy.HighFeed.Value, seed.HighFeed.Value),
                PositiveOrDefault(legacy.LowFeed.Value, seed.LowFeed.Value),
                PositiveOrDefault(legacy.RetryDwellTimeSeconds.Value, seed.RetryDwellTimeSeconds.Value),
                PositiveOrDefault(legacy.Diameter.Value, seed.Diameter.Value),
                new UnitizedPosition(seed.Overtravel.Value.LinearUnits,
                                     seed.Overtravel.Value.AngularUnits,
                                     overtravel));
        }

        /// <summary>
        /// Each axis is merged on its own. With a seed Z of 0.075, a legacy Z of 0 keeps 0.075, and
        /// a legacy Z of 0.1 gives 0.1.
        /// </summary>
        private static Position OverlayNonZeroPosition(Position seed, Position legacy)
        {
            var result = new Position(seed);
            if (!IsZero(legacy.X)) result.X = legacy.X;
            if (!IsZero(legacy.Y)) result.Y = legacy.Y;
            if (!IsZero(legacy.Z)) result.Z = legacy.Z;
            if (!IsZero(legacy.A)) result.A = legacy.A;
            if (!IsZero(legacy.B)) result.B = legacy.B;
            if (!IsZero(legacy.C)) result.C = legacy.C;
            if (!IsZero(legacy.U)) result.U = legacy.U;
            if (!IsZero(legacy.V)) result.V = legacy.V;
            if (!IsZero(legacy.W)) result.W = legacy.W;
            return result;
        }

        /// <summary>
        /// Zero or negative means "not set". A legacy high feed of 0 keeps the seed's 100, while 40
        /// replaces it.
        /// </summary>
        private static double PositiveOrDefault(double value, double defaultValue)
        {
            return value > 0 ? value : defaultValue;
        }

        /// <summary>
        /// Values within 1e-7 of zero count as zero, so tiny leftovers from unit conversion do not
        /// overwrite seed axes.
        /// </summary>
        private static bool IsZero(double value)
        {
            return Math.Abs(value) <= 0.0000001;
        }

        /// <summary>
        /// Backs up the legacy probe settings, unregisters them and deletes their file. Unlike the
        /// attachment migration, any failure is only logged, and a failed backup leaves everything
        /// in place.
        /// </summary>
        private void RetireLegacyProbeSettings(ProbeSettings legacyProbeSettings,
                                               ISettingsManager settingsManager, string scopeName)
        {
            if (legacyProbeSettings == null)
                return;

            try
            {
                string settingsPath = GetSettingsFilePath(settingsManager, legacyProbeSettings, scopeName);
                string backupDir = Path.Combine(Path.GetDirectoryName(settingsPath), "backup");
                Directory.CreateDirectory(backupDir);
                // This backup name stops at seconds, so two retirements within the same second use
                // the same path.
                string backupPath = Path.Combine(backupDir,
                    legacyProbeSettings.Name + "_" +
                    DateTime.Now.ToString("yyyyMMdd-HHmmss", CultureInfo.InvariantCulture) +
                    ".jdso");

                // If the backup cannot be saved, the method returns without unregistering or
                // deleting anything.
                if (!settingsManager.SaveSettingAs(legacyProbeSettings, backupPath))
                    return;

                settingsManager.RemoveSettingsObject(legacyProbeSettings, scopeName);
                // The file is deleted only after the backup succeeded and the settings object was
                // removed.
                if (File.Exists(settingsPath))
                    File.Delete(settingsPath);
            }
            catch (Exception ex)
            {
                log_.Warning(ex, "Could not retire legacy probe settings file");
            }
        }

        /// <summary>
        /// The path is the root chosen by settings type (per-machine for PerComponent, per-user
        /// otherwise), then the scope and category when present, then the name with ".jdso". For
        /// example, a PerComponent object in scope "M1" with category "Probe" and name "P" resolves
        /// to root/M1/Probe/P.jdso.
        /// </summary>
        private static string GetSettingsFilePath(ISettingsManager settingsManager, SettingsObject settings, string scopeName)
        {
            string rootPath = settings.Type == SettingsType.PerComponent
                ? settingsManager.PerMachineRootPath
                : settingsManager.PerUserRootPath;
            string branch = string.IsNullOrWhiteSpace(scopeName) ? rootPath : Path.Combine(rootPath, scopeName);
            if (!string.IsNullOrWhiteSpace(settings.Category))
                branch = Path.Combine(branch, settings.Category);
            return Path.Combine(branch, settings.Name + ".jdso");
        }

        /// <summary>
        /// Adds one parameter record for each configured attachment that does not have one yet.
        /// Existing records, including migrated ones, are never changed.
        /// </summary>
        private void SeedMissingAttachmentParameters(Solsarel.Mint.Settings.AttachmentSettings asettings,
            IReadOnlyList<MachineAttachmentConfig> configAttachments,
            Solsarel.Core.Units.UnitDetail linearUnits,
            Solsarel.Core.Units.UnitDetail angularUnits)
        {
            foreach (var cfg in configAttachments)
            {
                if (asettings.AttachmentParameters.Any(p => p.Index.Value == cfg.Index.Value))
                    continue;

                // An attachment without its own defaults uses the shared default configuration.
                // Its offset becomes a zero position in the given units when the defaults have
                // none.
                var d = cfg.Defaults ?? AttachmentDefaultsConfig.GetDefaultConfig();
                var offset = d.Offset.Value
                          ?? new UnitizedPosition(linearUnits, angularUnits, new Position());

                asettings.AttachmentParameters.Add(new AttachmentParams(
                    cfg.Index.Value, string.Empty,
                    offset,
                    d.OnDwell.Value, d.OffDwell.Value,
                    d.RapidHeight.Value, d.OperationalHeight.Value,
                    d.FeedRate.Value, d.PlungeFeedRate.Value, d.TimeoutSeconds.Value));
            }
        }
    }
}
