/*
 * Binds the FileSerializer base to the alias repository's file extension descriptor and the
 * injected object serializer.
 */
using Solsarel.Core;
using Solsarel.Core.Files;

namespace Solsarel.Tech.Plasma {
    public class FileConsumableGroupAliasRepositorySerializer : FileSerializer {
        public FileConsumableGroupAliasRepositorySerializer(IObjectSerializer serializer) : base(PlasmaTechGlobalProperties.FileConsumableGroupAliasRepositoryFileExtensionDescriptor, serializer) {
        }
    }
}
