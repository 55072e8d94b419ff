/*
 * Holds I/O-side machine status as a protobuf-net contract: on/off flags, two integers, a tool
 * offset and a list of tool entries. Each scalar keeps a nullable backing field, so an unset field
 * stays distinct from one set to false or zero. protobuf-net calls the ShouldSerialize methods to
 * skip unset fields, and the Reset methods return a field to unset.
 */
using System.Collections.Generic;
using ProtoBuf;

namespace Bellefen.ProtocolBuffers
{
    [ProtoContract()]
    public class EmcStatusIo : IExtensible
    {
        /// <summary>
        /// Keeps fields decoded from the wire whose numbers this class does not declare, so that
        /// serializing the object again writes them back out.
        /// </summary>
        private IExtension __pbn__extensionData;
        IExtension IExtensible.GetExtensionObject(bool createIfMissing) => Extensible.GetExtensionObject(ref this.__pbn__extensionData, createIfMissing);

        /// <summary>
        /// Example: a new object reads Estop as false and ShouldSerializeEstop returns false, so
        /// field 1 is skipped. After Estop = false it still reads false, but field 1 is now written
        /// with that value.
        /// </summary>
        private bool? __pbn__Estop;
        [global::ProtoBuf.ProtoMember(1, Name = "estop")]
        public bool Estop
        {
            get => __pbn__Estop ?? default(bool);
            set => __pbn__Estop = value;
        }
        public bool ShouldSerializeEstop() => __pbn__Estop != null;
        public void ResetEstop() => __pbn__Estop = null;

        private bool? __pbn__Flood;
        [global::ProtoBuf.ProtoMember(2, Name = "flood")]
        public bool Flood
        {
            get => __pbn__Flood ?? default(bool);
            set => __pbn__Flood = value;
        }
        public bool ShouldSerializeFlood() => __pbn__Flood != null;
        public void ResetFlood() => __pbn__Flood = null;

        private bool? __pbn__Lube;
        [global::ProtoBuf.ProtoMember(3, Name = "lube")]
        public bool Lube
        {
            get => __pbn__Lube ?? default(bool);
            set => __pbn__Lube = value;
        }
        public bool ShouldSerializeLube() => __pbn__Lube != null;
        public void ResetLube() => __pbn__Lube = null;

        private bool? __pbn__LubeLevel;
        [global::ProtoBuf.ProtoMember(4, Name = "lube_level")]
        public bool LubeLevel
        {
            get => __pbn__LubeLevel ?? default(bool);
            set => __pbn__LubeLevel = value;
        }
        public bool ShouldSerializeLubeLevel() => __pbn__LubeLevel != null;
        public void ResetLubeLevel() => __pbn__LubeLevel = null;

        private bool? __pbn__Mist;
        [global::ProtoBuf.ProtoMember(5, Name = "mist")]
        public bool Mist
        {
            get => __pbn__Mist ?? default(bool);
            set => __pbn__Mist = value;
        }
        public bool ShouldSerializeMist() => __pbn__Mist != null;
        public void ResetMist() => __pbn__Mist = null;


        /// <summary>
        /// This property has no presence method. Field 8 is written only while ToolOffset is
        /// non-null, and it stays null on a decoded object that never received the field.
        /// </summary>
        [global::ProtoBuf.ProtoMember(8, Name = "tool_offset")]
        public Position ToolOffset { get; set; }

        private int? __pbn__PocketPrepped;
        [global::ProtoBuf.ProtoMember(10, Name = "pocket_prepped")]
        public int PocketPrepped
        {
            get => __pbn__PocketPrepped ?? default(int);
            set => __pbn__PocketPrepped = value;
        }
        public bool ShouldSerializePocketPrepped() => __pbn__PocketPrepped != null;
        public void ResetPocketPrepped() => __pbn__PocketPrepped = null;

        private int? __pbn__ToolInSpindle;
        [global::ProtoBuf.ProtoMember(11, Name = "tool_in_spindle")]
        public int ToolInSpindle
        {
            get => __pbn__ToolInSpindle ?? default(int);
            set => __pbn__ToolInSpindle = value;
        }
        public bool ShouldSerializeToolInSpindle() => __pbn__ToolInSpindle != null;
        public void ResetToolInSpindle() => __pbn__ToolInSpindle = null;

        /// <summary>
        /// Created with the object and never null. Decoding appends each field-9 entry to it, and
        /// an empty list writes nothing. The number, not its declaration after fields 10 and 11,
        /// identifies it on the wire.
        /// </summary>
        [global::ProtoBuf.ProtoMember(9, Name = "tool_table")]
        public global::System.Collections.Generic.List<EmcToolData> ToolTables { get; } = new global::System.Collections.Generic.List<EmcToolData>();

    }

}
