/*
 * Builds FileConsumableGroupAliasRepository instances, either empty through CreateDefault or by
 * reading a file's text and handing it to the injected serializer. The extension descriptor is
 * taken from a shared global setting at construction, so every factory instance reports the same
 * one.
 */
using System;
using System.IO;
using Solsarel.Core;
using Solsarel.Core.Files;

namespace Solsarel.Tech.Plasma {
    public class FileConsumableGroupAliasRepositoryFactory : IFileSerializableObjectFactory<FileConsumableGroupAliasRepository> {
        private readonly IObjectSerializer serializer_;

        public FileExtensionDescriptor FileExtensionDescriptor { get; }

        public FileConsumableGroupAliasRepositoryFactory(IObjectSerializer serializer) {
            serializer_ = serializer ?? throw new ArgumentNullException(nameof(serializer));
            FileExtensionDescriptor = PlasmaTechGlobalProperties.FileConsumableGroupAliasRepositoryFileExtensionDescriptor;
        }

        public FileConsumableGroupAliasRepository CreateDefault() {
            return new FileConsumableGroupAliasRepository();
        }

        public FileConsumableGroupAliasRepository Create(string filename) {
            // The whole file is read into memory before deserializing.
            var str = File.ReadAllText(filename);
            return serializer_.Deserialize<FileConsumableGroupAliasRepository>(str);
        }
    }
}
