/*
 * Binds the generic FileSerializer base to the plasma tech repository file extension descriptor
 * and the supplied object serializer, and adds no behavior of its own.
 */
using Solsarel.Core;
using Solsarel.Core.Files;

namespace Solsarel.Tech.Plasma
{
    public class PlasmaTechRepositorySerializer : FileSerializer
    {
        public PlasmaTechRepositorySerializer(IObjectSerializer serializer)
            : base(PlasmaTechGlobalProperties.PlasmaTechRepoFileExtensionDescriptor, serializer)
        {
        }
    }
}
