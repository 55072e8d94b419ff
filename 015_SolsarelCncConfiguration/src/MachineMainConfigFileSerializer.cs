/*
 * Binds the shared file-serialization behaviour to the machine main configuration's file extension
 * descriptor.
 */
using Solsarel.Core;
using Solsarel.Core.Files;

namespace Solsarel.Cnc.Configuration
{
    public class MachineMainConfigFileSerializer : FileSerializer
    {
        public MachineMainConfigFileSerializer(IObjectSerializer serializer) : base(MachineConfigGlobalProperties.MachineMainConfigFileExtensionDescriptor, serializer)
        {
        }
    }
}
