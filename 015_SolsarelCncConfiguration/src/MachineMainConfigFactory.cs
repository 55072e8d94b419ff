/*
 * Loads a machine main configuration from a JSON file and wraps it with the path it came from, or
 * supplies the built-in default wrapped without a path. The injected serializer turns the file
 * text into a MachineMainConfig.
 */
using System;
using System.IO;
using Solsarel.Core;
using Solsarel.Core.Files;

namespace Solsarel.Cnc.Configuration
{
    public class MachineMainConfigFactory : IFileSerializableObjectFactory<FileSerializableImmutable<MachineMainConfig>>
    {
        private readonly IObjectSerializer serializer_;

        public FileExtensionDescriptor FileExtensionDescriptor { get; }

        public MachineMainConfigFactory(IObjectSerializer serializer)
        {
            // A null serializer is rejected here, so Create can use the field without checking it.
            serializer_ = serializer ?? throw new ArgumentNullException(nameof(serializer));
            FileExtensionDescriptor = MachineConfigGlobalProperties.MachineMainConfigFileExtensionDescriptor;
        }

        public FileSerializableImmutable<MachineMainConfig> Create(string filename)
        {
            var json = File.ReadAllText(filename);
            var mmc = serializer_.Deserialize<MachineMainConfig>(json);
            // Path is set to the name the caller passed, so a later save can write back to the
            // same file.
            return new FileSerializableImmutable<MachineMainConfig>(mmc) {Path = filename};
        }

        public FileSerializableImmutable<MachineMainConfig> CreateDefault()
        {
            return new FileSerializableImmutable<MachineMainConfig>(MachineMainConfig.GetDefaultConfig());
        }
    }
}
