using System;
using System.Buffers.Binary;
using System.Security.Cryptography;
using System.Text;

namespace Bellefen.Service.Shadow
{
    /// <summary>
    /// One frame of the shadow transfer, carried as the bytes of an MT_BLOB value. An 88-byte
    /// little-endian header, then up to 64 KiB of payload:
    /// magic "TPSHFRM1" (8), frame type (2), reserved zero (2), flags or ack type (4), capture id
    /// (16), sequence (8), offset (8), payload length (4), payload SHA-256 (32), reserved zero (4).
    /// For a data frame the offset is where the payload goes in the trace; for a finish frame it is
    /// the trace length and the hash field holds the trace's SHA-256; an ack carries the number of
    /// trace bytes stored.
    /// </summary>
    public sealed class ShadowTransportFrame
    {
        public const int HeaderLength = 88;
        public const int MaximumPayloadLength = 65536;
        private static readonly byte[] Magic = Encoding.ASCII.GetBytes("TPSHFRM1");

        public ShadowFrameType Type { get; set; }
        public uint Flags { get; set; }
        public byte[] CaptureId { get; set; } = new byte[16];
        public ulong Sequence { get; set; }
        public ulong Offset { get; set; }
        public byte[] Payload { get; set; } = new byte[0];

        /// <summary>
        /// SHA-256 of the payload, or of the whole trace in a finish frame.
        /// </summary>
        public byte[] Hash { get; set; }

        public byte[] Encode()
        {
            if (CaptureId == null || CaptureId.Length != 16)
                throw new ShadowProtocolException("shadow capture id must be 16 bytes");
            if (Payload.Length > MaximumPayloadLength)
                throw new ShadowProtocolException("shadow frame payload is too long");
            var bytes = new byte[HeaderLength + Payload.Length];
            Buffer.BlockCopy(Magic, 0, bytes, 0, 8);
            BinaryPrimitives.WriteUInt16LittleEndian(bytes.AsSpan(8), (ushort)Type);
            BinaryPrimitives.WriteUInt32LittleEndian(bytes.AsSpan(12), Flags);
            Buffer.BlockCopy(CaptureId, 0, bytes, 16, 16);
            BinaryPrimitives.WriteUInt64LittleEndian(bytes.AsSpan(32), Sequence);
            BinaryPrimitives.WriteUInt64LittleEndian(bytes.AsSpan(40), Offset);
            BinaryPrimitives.WriteUInt32LittleEndian(bytes.AsSpan(48), (uint)Payload.Length);
            Buffer.BlockCopy(Hash ?? SHA256.HashData(Payload), 0, bytes, 52, 32);
            Buffer.BlockCopy(Payload, 0, bytes, HeaderLength, Payload.Length);
            return bytes;
        }

        /// <summary>
        /// Throws ShadowProtocolException for a frame of the wrong size, magic, type or reserved
        /// bytes, or whose payload does not match its hash (the finish frame's hash is the trace's,
        /// checked by the receiver).
        /// </summary>
        public static ShadowTransportFrame Parse(byte[] bytes)
        {
            if (bytes == null || bytes.Length < HeaderLength ||
                bytes.Length > HeaderLength + MaximumPayloadLength)
                throw new ShadowProtocolException("shadow frame size is invalid");
            if (!EqualBytes(bytes.AsSpan(0, 8).ToArray(), Magic))
                throw new ShadowProtocolException("shadow frame magic is invalid");
            var type = (ShadowFrameType)BinaryPrimitives.ReadUInt16LittleEndian(bytes.AsSpan(8));
            if (!Enum.IsDefined(typeof(ShadowFrameType), type) ||
                BinaryPrimitives.ReadUInt16LittleEndian(bytes.AsSpan(10)) != 0 ||
                BinaryPrimitives.ReadUInt32LittleEndian(bytes.AsSpan(84)) != 0)
                throw new ShadowProtocolException("shadow frame header is invalid");
            if (BinaryPrimitives.ReadUInt32LittleEndian(bytes.AsSpan(48)) != bytes.Length - HeaderLength)
                throw new ShadowProtocolException("shadow frame payload length is invalid");
            var frame = new ShadowTransportFrame
            {
                Type = type,
                Flags = BinaryPrimitives.ReadUInt32LittleEndian(bytes.AsSpan(12)),
                CaptureId = bytes.AsSpan(16, 16).ToArray(),
                Sequence = BinaryPrimitives.ReadUInt64LittleEndian(bytes.AsSpan(32)),
                Offset = BinaryPrimitives.ReadUInt64LittleEndian(bytes.AsSpan(40)),
                Hash = bytes.AsSpan(52, 32).ToArray(),
                Payload = bytes.AsSpan(HeaderLength).ToArray(),
            };
            if (type != ShadowFrameType.Finish && !EqualBytes(frame.Hash, SHA256.HashData(frame.Payload)))
                throw new ShadowProtocolException("shadow frame payload hash is invalid");
            return frame;
        }

        /// <summary>
        /// Compares in time independent of where the arrays differ; null equals only null.
        /// </summary>
        public static bool EqualBytes(byte[] left, byte[] right)
        {
            if (left == null || right == null)
                return left == right;
            return CryptographicOperations.FixedTimeEquals(left, right);
        }
    }
}
