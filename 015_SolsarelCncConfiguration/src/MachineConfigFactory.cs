/*
 * Loads a machine main configuration from a file, or supplies the default one, and wraps the
 * result in a FileSerializableImmutable. The file extension descriptor comes from
 * MachineConfigGlobalProperties.
 */
using System;
using System.IO;
using Solsarel.Core;
using Solsarel.Core.Files;

namespace Solsarel.Cnc.Configuration
{
    public class MachineConfigFactory : IFileSerializableObjectFactory<FileSerializableImmutable<MachineMainConfig>>
    {
        private readonly IObjectSerializer serializer_;

        public FileExtensionDescriptor FileExtensionDescriptor
        {
            get;
        }

        public MachineConfigFactory(IObjectSerializer serializer)
        {
            // The serializer is required, and a null one fails right here with
            // ArgumentNullException rather than on the first Create.
            this.serializer_ = serializer ?? throw new ArgumentNullException(nameof(serializer));
            this.FileExtensionDescriptor = MachineConfigGlobalProperties.MachineMainConfigFileExtensionDescriptor;
        }

        public FileSerializableImmutable<MachineMainConfig> Create(string filename)
        {
            // The whole file is read as text and handed to the serializer to build the
            // configuration. A missing file throws the File.ReadAllText exception.
            var jsonString = File.ReadAllText(filename);
            return new FileSerializableImmutable<MachineMainConfig>(this.serializer_.Deserialize<MachineMainConfig>(jsonString));
        }

        public FileSerializableImmutable<MachineMainConfig> CreateDefault()
        {
            return new FileSerializableImmutable<MachineMainConfig>(MachineMainConfig.GetDefaultConfig());
        }
    }
}
