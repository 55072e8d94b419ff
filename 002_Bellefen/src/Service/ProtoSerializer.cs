using System.IO;

namespace Bellefen.Service
{
    /// <summary>
    /// protobuf-net encoding of the messages exchanged with the controller.
    /// </summary>
    public static class ProtoSerializer
    {
        public static byte[] ProtoSerialize<T>(this T message)
        {
            using (var stream = new MemoryStream())
            {
                ProtoBuf.Serializer.Serialize(stream, message);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Throws when the bytes are not a valid encoding of T.
        /// </summary>
        public static T ProtoDeserialize<T>(byte[] bytes)
        {
            using (var stream = new MemoryStream(bytes))
            {
                return ProtoBuf.Serializer.Deserialize<T>(stream);
            }
        }
    }
}
