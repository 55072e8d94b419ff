/*
 * Builds and checks the protobuf Container envelopes of the tp-shadow-v1 sideband topic: subscribe
 * and unsubscribe requests keyed by a receiver ID, MT_BLOB messages carrying one opaque transport
 * frame, and the replies to attachment requests. Each incoming check pairs the parsed Container
 * with a scan of the raw serialized bytes. That way, duplicate, extra or unknown top-level fields
 * that parsing would merge or skip still cause a rejection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bellefen.ProtocolBuffers;
using ValueType = Bellefen.ProtocolBuffers.ValueType;

namespace Bellefen.Service.Shadow
{
    /// <summary>
    /// Strictly encodes and validates the shadow-specific cleartext envelope
    /// around opaque tp-shadow-v1 frames.
    /// </summary>
    internal static class ShadowEnvelopeCodec
    {
        public const string Topic = "tp-shadow-v1";
        /// <summary>
        /// Inclusive upper bound on a transport frame; Blob and ValidateBlob pair it with a lower
        /// bound of 88 bytes.
        /// </summary>
        public const int MaximumTransportFrameLength = 65624;

        /// <summary>
        /// Serializes MT_SUBSCRIBE, or MT_SUBSCRIBE_DECREMENT when unsubscribe is true, with a copy
        /// of the receiver ID as Uuid; an invalid ID throws ArgumentException before anything is
        /// built.
        /// </summary>
        public static byte[] Subscribe(byte[] receiverId, bool unsubscribe = false)
        {
            ValidateReceiverId(receiverId);
            return ProtoSerializer.ProtoSerialize(new Container
            {
                Type = unsubscribe ? ContainerType.MT_SUBSCRIBE_DECREMENT
                                   : ContainerType.MT_SUBSCRIBE,
                Topic = Topic,
                Uuid = (byte[])receiverId.Clone(),
            });
        }

        /// <summary>
        /// Null frames and lengths outside 88 to MaximumTransportFrameLength throw, so an
        /// out-of-range frame is never wrapped for sending.
        /// </summary>
        public static byte[] Blob(byte[] frame)
        {
            if (frame == null || frame.Length < 88 ||
                frame.Length > MaximumTransportFrameLength)
                throw new ShadowProtocolException(
                    "transport frame size is invalid for MT_BLOB");
            return ProtoSerializer.ProtoSerialize(new Container
            {
                Type = ContainerType.MT_BLOB,
                Topic = Topic,
                Values = { new Value
                {
                    Type = ValueType.VT_BYTE,
                    VBytes = (byte[])frame.Clone(),
                }},
            });
        }

        /// <summary>
        /// Checks an MT_BLOB at both levels and returns a private copy of its frame. The raw bytes
        /// must hold fields 1, 23 and 85 once each and nothing else. The parsed message must carry
        /// the topic and exactly one VT_BYTE value within the frame size bounds.
        /// </summary>
        public static byte[] ValidateBlob(byte[] serialized, Container message)
        {
            RequireExactFields(serialized, 1, 23, 85);
            if (message.Type != ContainerType.MT_BLOB ||
                !message.ShouldSerializeTopic() || message.Topic != Topic ||
                message.Values.Count != 1)
                throw new ShadowProtocolException(
                    "MT_BLOB top-level envelope is invalid");
            Value value = message.Values[0];
            if (value.Type != ValueType.VT_BYTE ||
                !value.ShouldSerializeVBytes() ||
                value.VBytes == null || value.VBytes.Length < 88 ||
                value.VBytes.Length > MaximumTransportFrameLength)
                throw new ShadowProtocolException(
                    "MT_BLOB value envelope is invalid");
            // The first check guarantees exactly one field 85, so Single cannot throw; its
            // payload, the nested value, must itself hold exactly fields 10 and 120 once each.
            WireField valueField = ReadFields(serialized)
                .Single(field => field.Number == 85);
            RequireExactFields(valueField.Bytes, 10, 120);
            return (byte[])value.VBytes.Clone();
        }

        /// <summary>
        /// Returns false with rejection null for a reply meant for something else: another topic,
        /// an InReplyTo other than the request for the current mode, or another Uuid. An
        /// MT_METHOD_REPLY with exactly fields 1, 23, 33 and 72 is acceptance and returns true.
        /// </summary>
        public static bool ValidateAttachmentResponse(
            byte[] serialized, Container message, byte[] receiverId,
            bool unsubscribe, out string rejection)
        {
            rejection = null;
            ValidateReceiverId(receiverId);
            ContainerType expectedType = unsubscribe
                ? ContainerType.MT_SUBSCRIBE_DECREMENT
                : ContainerType.MT_SUBSCRIBE;
            if (!message.ShouldSerializeTopic() ||
                message.Topic != Topic ||
                !message.ShouldSerializeInReplyTo() ||
                message.InReplyTo != expectedType ||
                !message.ShouldSerializeUuid() ||
                !ShadowTransportFrame.EqualBytes(message.Uuid, receiverId))
                return false;
            if (message.Type == ContainerType.MT_METHOD_REPLY)
            {
                RequireExactFields(serialized, 1, 23, 33, 72);
                return true;
            }
            // MT_RAW_REPLY is a refusal: field 68 may repeat but 1, 23, 33 and 72 must appear once
            // each, and the first note becomes the rejection text that callers match on.
            if (message.Type == ContainerType.MT_RAW_REPLY)
            {
                RequireOnlyFieldsAndCounts(serialized,
                    new[] { 1, 23, 33, 68, 72 },
                    new[] { 1, 23, 33, 72 });
                if (message.Notes.Count == 0)
                    throw new ShadowProtocolException(
                        "shadow rejection has no diagnostic note");
                rejection = message.Notes.Count == 0
                    ? "shadow receiver attachment was rejected"
                    : message.Notes[0];
            }
            // Reached by refusals and by any other reply type; callers tell the two apart by
            // whether rejection is set.
            return false;
        }

        /// <summary>
        /// Rejects null, lengths other than 16 and the all-zero ID; an ID with only some zero bytes
        /// passes.
        /// </summary>
        private static void ValidateReceiverId(byte[] receiverId)
        {
            if (receiverId == null || receiverId.Length != 16 ||
                receiverId.All(value => value == 0))
                throw new ArgumentException(
                    "receiver ID must be exactly 16 nonzero bytes",
                    nameof(receiverId));
        }

        /// <summary>
        /// Example: required (1, 23, 85) with fields 1, 23, 85, 85 fails both on the count of four
        /// and on 85 appearing twice.
        /// </summary>
        private static void RequireExactFields(byte[] bytes, params int[] required)
        {
            List<WireField> fields = ReadFields(bytes);
            if (fields.Count != required.Length ||
                required.Any(number => fields.Count(
                    field => field.Number == number) != 1) ||
                fields.Any(field => !required.Contains(field.Number)))
                throw new ShadowProtocolException(
                    "shadow protobuf envelope field presence is invalid");
        }

        /// <summary>
        /// Numbers in allowed but not in exactlyOne may appear any number of times, including none.
        /// </summary>
        private static void RequireOnlyFieldsAndCounts(byte[] bytes,
                                                       int[] allowed,
                                                       int[] exactlyOne)
        {
            List<WireField> fields = ReadFields(bytes);
            if (fields.Any(field => !allowed.Contains(field.Number)) ||
                exactlyOne.Any(number => fields.Count(
                    field => field.Number == number) != 1))
                throw new ShadowProtocolException(
                    "shadow protobuf response field presence is invalid");
        }

        /// <summary>
        /// Lists top-level fields in order, copying the payload only for length-delimited fields
        /// and leaving Bytes null otherwise; empty input gives an empty list, which fails every
        /// presence check.
        /// </summary>
        private static List<WireField> ReadFields(byte[] bytes)
        {
            if (bytes == null)
                throw new ShadowProtocolException(
                    "shadow protobuf envelope is missing");
            var result = new List<WireField>();
            int offset = 0;
            while (offset < bytes.Length)
            {
                ulong key = ReadVarint(bytes, ref offset);
                // A field number above int.MaxValue makes the checked cast throw OverflowException
                // rather than ShadowProtocolException. Example: key 0xAA (170) is field 21, wire
                // type 2.
                int number = checked((int)(key >> 3));
                int wireType = (int)(key & 0x7uL);
                if (number <= 0)
                    throw new ShadowProtocolException(
                        "shadow protobuf field number is invalid");
                byte[] value = null;
                // Group wire types 3 and 4 and any unknown type are rejected.
                switch (wireType)
                {
                    case 0:
                        ReadVarint(bytes, ref offset);
                        break;
                    case 1:
                        Advance(bytes, ref offset, 8);
                        break;
                    case 2:
                        int length = checked((int)ReadVarint(bytes, ref offset));
                        // Overflow-safe bound check: with 10 bytes, offset 8 and length 3, 8 > 7
                        // and the field is rejected as running past the end.
                        if (length < 0 || offset > bytes.Length - length)
                            throw new ShadowProtocolException(
                                "shadow protobuf length is invalid");
                        value = new byte[length];
                        Buffer.BlockCopy(bytes, offset, value, 0, length);
                        offset += length;
                        break;
                    case 5:
                        Advance(bytes, ref offset, 4);
                        break;
                    default:
                        throw new ShadowProtocolException(
                            "shadow protobuf wire type is unsupported");
                }
                result.Add(new WireField { Number = number, Bytes = value });
            }
            return result;
        }

        /// <summary>
        /// Little-endian base-128: bytes 0xAC 0x02 give 0x2C | (0x02 &lt;&lt; 7) = 300. At most ten
        /// bytes are read; a further continuation byte throws, and bits shifted past 64 are
        /// dropped.
        /// </summary>
        private static ulong ReadVarint(byte[] bytes, ref int offset)
        {
            ulong result = 0;
            for (int shift = 0; shift < 64; shift += 7)
            {
                if (offset >= bytes.Length)
                    throw new ShadowProtocolException(
                        "shadow protobuf varint is truncated");
                byte value = bytes[offset++];
                result |= ((ulong)(value & 0x7f)) << shift;
                if ((value & 0x80) == 0)
                    return result;
            }
            throw new ShadowProtocolException(
                "shadow protobuf varint is too long");
        }

        private static void Advance(byte[] bytes, ref int offset, int count)
        {
            if (offset > bytes.Length - count)
                throw new ShadowProtocolException(
                    "shadow protobuf field is truncated");
            offset += count;
        }

        private sealed class WireField
        {
            public int Number;
            public byte[] Bytes;
        }
    }
}
