/*
 * Builds the effective main config by following BaseConfigPath links from a top config file. At
 * each level the current config is overlaid onto its base, the merged result replaces the base's
 * content, and the walk continues from that base until a config names no base. Every file visited
 * is recorded in referenceConfigs_.
 */
using Solsarel.Core;
using Solsarel.Core.Files;
using System;
using System.Collections.Generic;
using System.IO;

namespace Solsarel.Cnc.Configuration
{
    public class OverlayedMachineMainConfig
    {
        private readonly MachineMainConfigFactory factory_;

        public MachineMainConfig? OverlayedConfig { get; private set; }

        private readonly List<FileSerializableImmutable<MachineMainConfig>> referenceConfigs_ = new();

        public OverlayedMachineMainConfig(MachineMainConfigFactory factory)
        {
            factory_ = factory ?? throw new ArgumentNullException(nameof(factory));
        }

        public void BuildFromTop(string topConfigPath)
        {
            var topConfig = factory_.Create(topConfigPath);
            // configDir comes from the top file and is passed unchanged down the recursion, so
            // every base path is resolved relative to the top config's directory.
            OverlayedConfig = CheckAndDoOverlay(topConfig, Path.GetDirectoryName(topConfigPath)!.NormalizeDirectory());
        }

        public void BuildFromTop(FileSerializableImmutable<MachineMainConfig> topConfig)
        => OverlayedConfig = CheckAndDoOverlay(topConfig, Path.GetDirectoryName(topConfig.Path)!.NormalizeDirectory());

        private MachineMainConfig CheckAndDoOverlay(FileSerializableImmutable<MachineMainConfig> config, string configDir)
        {
            // The list is never cleared, so calling BuildFromTop again adds to the configs
            // recorded earlier.
            referenceConfigs_.Add(config);

            if(!string.IsNullOrEmpty(config.Immutable.BaseConfigPath.Value))
            {
                var baseConfig = factory_.Create(configDir + config.Immutable.BaseConfigPath.Value);
                // Replacing the base's content with the merged config lets the next level overlay
                // the accumulated result onto its own base.
                baseConfig.Immutable = (config.Immutable.OverlayOnBase(baseConfig.Immutable) as MachineMainConfig)!;
                return CheckAndDoOverlay(baseConfig, configDir);
            }
            else
                return config.Immutable;
        }
    }
}
