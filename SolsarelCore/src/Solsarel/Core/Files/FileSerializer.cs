using System;
using System.IO;

namespace Solsarel.Core.Files
{
    /// <summary>
    /// Writes file objects of one kind (one <see cref="FileExtensionDescriptor"/>) to their
    /// Path as text from the object serializer. A wrapper of an immutable object writes the
    /// object it holds.
    /// </summary>
    public class FileSerializer
    {
        private readonly IObjectSerializer serializer_;

        public FileExtensionDescriptor FileExtensionDescriptor { get; }

        public FileSerializer(FileExtensionDescriptor fileExtensionDescriptor, IObjectSerializer serializer)
        {
            FileExtensionDescriptor = fileExtensionDescriptor ?? throw new ArgumentNullException(nameof(fileExtensionDescriptor));
            serializer_ = serializer ?? throw new ArgumentNullException(nameof(serializer));
        }

        /// <summary>Writes the object to its Path.</summary>
        public virtual void Serialize<T>(T value) where T : IFileSerializableObject
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            Serialize(value, value.Path);
        }

        /// <summary>Writes the object to the given path, creating the folder if needed.</summary>
        public virtual void Serialize(IFileSerializableObject value, string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                throw new ArgumentException("No file path to write to.", nameof(path));
            }

            object content = value is IImmutableSerialized immutable ? immutable.ImmutableObject : value;
            var directory = System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(path));
            if (!string.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }

            File.WriteAllText(path, serializer_.SerializeObject(content));
        }
    }
}
