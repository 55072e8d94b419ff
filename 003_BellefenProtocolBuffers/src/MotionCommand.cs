/*
 * Describes one motion command as a protobuf-net message. It has a required command code and
 * command number, plus dozens of optional numeric parameters and several nested pose or Cartesian
 * values. Each optional scalar is backed by a nullable field. When unset, its getter returns the
 * type default or a declared default, ShouldSerializeX tells protobuf-net whether to write it, and
 * ResetX returns it to unset. Nested values are reference properties and are omitted when null.
 * Tag numbers step by ten, and the command code takes the lowest tag, 10, though it is declared
 * last.
 */
using System;
using System.ComponentModel;
using ProtoBuf;

namespace Bellefen.ProtocolBuffers {
	[ProtoContract()]
		public class MotionCommand : IExtensible
		{

		/// <summary>
		/// Keeps fields received with unrecognized tags so they are carried through when the
		/// message is serialized again.
		/// </summary>
		private IExtension __pbn__extensionData;
		/// <summary>
		/// Every nullable field below stays null until its property is assigned; null, not zero, is
		/// what marks a field as absent on the wire.
		/// </summary>
		private double? __pbn__MotorOffset;
		private double? __pbn__maxLimit;
		private double? __pbn__minLimit;
		private uint? __pbn__Turn;
		private double? __pbn__Vel;
		private double? __pbn__IniMaxvel;
		private MotionType? __pbn__MotionType;
		private double? __pbn__Spindlesync;
		private double? __pbn__Acc;
		private double? __pbn__Backlash;
		private uint? __pbn__Id;
		private uint? __pbn__termCond;
		private double? __pbn__Tolerance;
		private uint? __pbn__Axis;
		private double? __pbn__Scale;
		private double? __pbn__Offset;
		private double? __pbn__Home;
		private double? __pbn__HomeFinalVel;
		private double? __pbn__SearchVel;
		private double? __pbn__LatchVel;
		private uint? __pbn__Flags;
		private uint? __pbn__HomeSequence;
		private uint? __pbn__VolatileHome;
		private double? __pbn__minFerror;
		private double? __pbn__maxFerror;
		private uint? __pbn__wdWait;
		private uint? __pbn__Debug;
		private int? __pbn__Now;
		private int? __pbn__Out;
		private int? __pbn__Start;
		private int? __pbn__End;
		private int? __pbn__Mode;
		private double? __pbn__CompNominal;
		private double? __pbn__CompForward;
		private double? __pbn__CompReverse;
		private int? __pbn__ProbeType;
		/// <summary>
		/// protobuf-net calls this to fetch, or lazily create, the extension store kept in
		/// __pbn__extensionData.
		/// </summary>
		IExtension IExtensible.GetExtensionObject(bool createIfMissing)
			=> Extensible.GetExtensionObject(ref this.__pbn__extensionData, createIfMissing);
		/// <summary>
		/// Required, so it is written on every serialization even when zero. TwosComplement on a
		/// uint means a plain varint: 5 takes one byte, 300 takes two.
		/// </summary>
		[ProtoMember(20, DataFormat=DataFormat.TwosComplement, IsRequired = true)]
		public uint commandNum{ get; set; }

		/// <summary>
		/// A fresh command reads MotorOffset as 0 and omits it. After MotorOffset = 0 it still
		/// reads 0, but ShouldSerializeMotorOffset returns true and the 0 is written.
		/// </summary>
		[ProtoMember(30, Name="motor_offset")]
		public double MotorOffset{
			get => this.__pbn__MotorOffset ?? default;
			set => this.__pbn__MotorOffset = value;
		}
		public bool ShouldSerializeMotorOffset() => this.__pbn__MotorOffset != null;
		public void ResetMotorOffset() => this.__pbn__MotorOffset = null;


		/// <summary>
		/// With no Name given, schema output uses the member name; the binary encoding depends only
		/// on tag 40.
		/// </summary>
		[ProtoMember(40)]
		public double maxLimit{
			get => this.__pbn__maxLimit ?? default;
			set => this.__pbn__maxLimit = value;
		}
		/// <summary>
		/// The lowercase name must match the lowercase property exactly, or protobuf-net's
		/// ShouldSerialize lookup will not find it.
		/// </summary>
		public bool ShouldSerializemaxLimit() => this.__pbn__maxLimit != null;
		public void ResetmaxLimit() => this.__pbn__maxLimit = null;


		/// <summary>
		/// minLimit and maxLimit are stored independently; nothing here orders or compares them.
		/// </summary>
		[ProtoMember(50)]
		public double minLimit{
			get => this.__pbn__minLimit ?? default;
			set => this.__pbn__minLimit = value;
		}
		public bool ShouldSerializeminLimit() => this.__pbn__minLimit != null;
		public void ResetminLimit() => this.__pbn__minLimit = null;


		/// <summary>
		/// Null unless assigned. protobuf-net writes nothing for a null sub-message, so a reader of
		/// this class sees null rather than an empty pose.
		/// </summary>
		[ProtoMember(60, Name="pos")]
		public EmcPose Pos{ get; set; }

		[ProtoMember(70, Name="center")]
		public PmCartesian Center{ get; set; }

		[ProtoMember(80, Name="normal")]
		public PmCartesian Normal{ get; set; }

		[ProtoMember(90, Name="turn", DataFormat=DataFormat.TwosComplement)]
		public uint Turn{
			get => this.__pbn__Turn ?? default;
			set => this.__pbn__Turn = value;
		}
		public bool ShouldSerializeTurn() => this.__pbn__Turn != null;
		public void ResetTurn() => this.__pbn__Turn = null;


		/// <summary>
		/// Doubles use protobuf's fixed 64-bit encoding. Each set double costs eight payload bytes
		/// plus a two-byte key, because every tag here is 16 or above.
		/// </summary>
		[ProtoMember(100, Name="vel")]
		public double Vel{
			get => this.__pbn__Vel ?? default;
			set => this.__pbn__Vel = value;
		}
		/// <summary>
		/// The Vel getter returns 0 for both unset and explicit zero; only this method tells them
		/// apart.
		/// </summary>
		public bool ShouldSerializeVel() => this.__pbn__Vel != null;
		public void ResetVel() => this.__pbn__Vel = null;


		[ProtoMember(110, Name="ini_maxvel")]
		public double IniMaxvel{
			get => this.__pbn__IniMaxvel ?? default;
			set => this.__pbn__IniMaxvel = value;
		}
		public bool ShouldSerializeIniMaxvel() => this.__pbn__IniMaxvel != null;
		public void ResetIniMaxvel() => this.__pbn__IniMaxvel = null;


		/// <summary>
		/// An unset value reads as EmcMotionTypeNone. DefaultValue gives protobuf-net that same
		/// value, so the getter fallback and the attribute must be changed together.
		/// </summary>
		[ProtoMember(120, Name="motion_type")]
		[DefaultValue(MotionType.EmcMotionTypeNone)]
		public MotionType MotionType{
			get => this.__pbn__MotionType ?? MotionType.EmcMotionTypeNone;
			set => this.__pbn__MotionType = value;
		}
		public bool ShouldSerializeMotionType() => this.__pbn__MotionType != null;
		public void ResetMotionType() => this.__pbn__MotionType = null;


		[ProtoMember(130, Name="spindlesync")]
		public double Spindlesync{
			get => this.__pbn__Spindlesync ?? default;
			set => this.__pbn__Spindlesync = value;
		}
		public bool ShouldSerializeSpindlesync() => this.__pbn__Spindlesync != null;
		public void ResetSpindlesync() => this.__pbn__Spindlesync = null;


		[ProtoMember(140, Name="acc")]
		public double Acc{
			get => this.__pbn__Acc ?? default;
			set => this.__pbn__Acc = value;
		}
		public bool ShouldSerializeAcc() => this.__pbn__Acc != null;
		public void ResetAcc() => this.__pbn__Acc = null;


		[ProtoMember(150, Name="backlash")]
		public double Backlash{
			get => this.__pbn__Backlash ?? default;
			set => this.__pbn__Backlash = value;
		}
		public bool ShouldSerializeBacklash() => this.__pbn__Backlash != null;
		public void ResetBacklash() => this.__pbn__Backlash = null;


		/// <summary>
		/// A uint, unlike the signed Id on Instance and Originator.
		/// </summary>
		[ProtoMember(160, Name="id", DataFormat=DataFormat.TwosComplement)]
		public uint Id{
			get => this.__pbn__Id ?? default;
			set => this.__pbn__Id = value;
		}
		public bool ShouldSerializeId() => this.__pbn__Id != null;
		public void ResetId() => this.__pbn__Id = null;


		/// <summary>
		/// The lowercase name must be kept, because ShouldSerializetermCond and ResettermCond are
		/// matched to it by name.
		/// </summary>
		[ProtoMember(170, DataFormat=DataFormat.TwosComplement)]
		public uint termCond{
			get => this.__pbn__termCond ?? default;
			set => this.__pbn__termCond = value;
		}
		public bool ShouldSerializetermCond() => this.__pbn__termCond != null;
		public void ResettermCond() => this.__pbn__termCond = null;


		[ProtoMember(180, Name="tolerance")]
		public double Tolerance{
			get => this.__pbn__Tolerance ?? default;
			set => this.__pbn__Tolerance = value;
		}
		public bool ShouldSerializeTolerance() => this.__pbn__Tolerance != null;
		public void ResetTolerance() => this.__pbn__Tolerance = null;


		[ProtoMember(190, Name="axis", DataFormat=DataFormat.TwosComplement)]
		public uint Axis{
			get => this.__pbn__Axis ?? default;
			set => this.__pbn__Axis = value;
		}
		public bool ShouldSerializeAxis() => this.__pbn__Axis != null;
		public void ResetAxis() => this.__pbn__Axis = null;


		[ProtoMember(200, Name="scale")]
		public double Scale{
			get => this.__pbn__Scale ?? default;
			set => this.__pbn__Scale = value;
		}
		public bool ShouldSerializeScale() => this.__pbn__Scale != null;
		public void ResetScale() => this.__pbn__Scale = null;


		[ProtoMember(210, Name="offset")]
		public double Offset{
			get => this.__pbn__Offset ?? default;
			set => this.__pbn__Offset = value;
		}
		public bool ShouldSerializeOffset() => this.__pbn__Offset != null;
		public void ResetOffset() => this.__pbn__Offset = null;


		[ProtoMember(220, Name="home")]
		public double Home{
			get => this.__pbn__Home ?? default;
			set => this.__pbn__Home = value;
		}
		public bool ShouldSerializeHome() => this.__pbn__Home != null;
		public void ResetHome() => this.__pbn__Home = null;


		[ProtoMember(230, Name="home_final_vel")]
		public double HomeFinalVel{
			get => this.__pbn__HomeFinalVel ?? default;
			set => this.__pbn__HomeFinalVel = value;
		}
		public bool ShouldSerializeHomeFinalVel() => this.__pbn__HomeFinalVel != null;
		public void ResetHomeFinalVel() => this.__pbn__HomeFinalVel = null;


		[ProtoMember(240, Name="search_vel")]
		public double SearchVel{
			get => this.__pbn__SearchVel ?? default;
			set => this.__pbn__SearchVel = value;
		}
		public bool ShouldSerializeSearchVel() => this.__pbn__SearchVel != null;
		public void ResetSearchVel() => this.__pbn__SearchVel = null;


		[ProtoMember(250, Name="latch_vel")]
		public double LatchVel{
			get => this.__pbn__LatchVel ?? default;
			set => this.__pbn__LatchVel = value;
		}
		public bool ShouldSerializeLatchVel() => this.__pbn__LatchVel != null;
		public void ResetLatchVel() => this.__pbn__LatchVel = null;


		/// <summary>
		/// Carried as one unsigned varint; this class gives no meaning to individual bits.
		/// </summary>
		[ProtoMember(260, Name="flags", DataFormat=DataFormat.TwosComplement)]
		public uint Flags{
			get => this.__pbn__Flags ?? default;
			set => this.__pbn__Flags = value;
		}
		public bool ShouldSerializeFlags() => this.__pbn__Flags != null;
		public void ResetFlags() => this.__pbn__Flags = null;


		[ProtoMember(270, Name="home_sequence", DataFormat=DataFormat.TwosComplement)]
		public uint HomeSequence{
			get => this.__pbn__HomeSequence ?? default;
			set => this.__pbn__HomeSequence = value;
		}
		public bool ShouldSerializeHomeSequence() => this.__pbn__HomeSequence != null;
		public void ResetHomeSequence() => this.__pbn__HomeSequence = null;


		[ProtoMember(280, Name="volatile_home", DataFormat=DataFormat.TwosComplement)]
		public uint VolatileHome{
			get => this.__pbn__VolatileHome ?? default;
			set => this.__pbn__VolatileHome = value;
		}
		public bool ShouldSerializeVolatileHome() => this.__pbn__VolatileHome != null;
		public void ResetVolatileHome() => this.__pbn__VolatileHome = null;


		/// <summary>
		/// Like the limits, minFerror and maxFerror are independent optional values with no check
		/// between them.
		/// </summary>
		[ProtoMember(290)]
		public double minFerror{
			get => this.__pbn__minFerror ?? default;
			set => this.__pbn__minFerror = value;
		}
		public bool ShouldSerializeminFerror() => this.__pbn__minFerror != null;
		public void ResetminFerror() => this.__pbn__minFerror = null;


		[ProtoMember(300)]
		public double maxFerror{
			get => this.__pbn__maxFerror ?? default;
			set => this.__pbn__maxFerror = value;
		}
		public bool ShouldSerializemaxFerror() => this.__pbn__maxFerror != null;
		public void ResetmaxFerror() => this.__pbn__maxFerror = null;


		[ProtoMember(310, DataFormat=DataFormat.TwosComplement)]
		public uint wdWait{
			get => this.__pbn__wdWait ?? default;
			set => this.__pbn__wdWait = value;
		}
		public bool ShouldSerializewdWait() => this.__pbn__wdWait != null;
		public void ResetwdWait() => this.__pbn__wdWait = null;


		[ProtoMember(320, Name="debug", DataFormat=DataFormat.TwosComplement)]
		public uint Debug{
			get => this.__pbn__Debug ?? default;
			set => this.__pbn__Debug = value;
		}
		public bool ShouldSerializeDebug() => this.__pbn__Debug != null;
		public void ResetDebug() => this.__pbn__Debug = null;


		/// <summary>
		/// Now through ProbeType are signed ints without a DataFormat. protobuf-net's default for
		/// int is a two's-complement varint, so a negative value still takes ten bytes.
		/// </summary>
		[ProtoMember(330, Name="now")]
		public int Now{
			get => this.__pbn__Now ?? default;
			set => this.__pbn__Now = value;
		}
		public bool ShouldSerializeNow() => this.__pbn__Now != null;
		public void ResetNow() => this.__pbn__Now = null;


		[ProtoMember(340, Name="out")]
		public int Out{
			get => this.__pbn__Out ?? default;
			set => this.__pbn__Out = value;
		}
		public bool ShouldSerializeOut() => this.__pbn__Out != null;
		public void ResetOut() => this.__pbn__Out = null;


		[ProtoMember(350, Name="start")]
		public int Start{
			get => this.__pbn__Start ?? default;
			set => this.__pbn__Start = value;
		}
		public bool ShouldSerializeStart() => this.__pbn__Start != null;
		public void ResetStart() => this.__pbn__Start = null;


		[ProtoMember(360, Name="end")]
		public int End{
			get => this.__pbn__End ?? default;
			set => this.__pbn__End = value;
		}
		public bool ShouldSerializeEnd() => this.__pbn__End != null;
		public void ResetEnd() => this.__pbn__End = null;


		[ProtoMember(370, Name="mode")]
		public int Mode{
			get => this.__pbn__Mode ?? default;
			set => this.__pbn__Mode = value;
		}
		public bool ShouldSerializeMode() => this.__pbn__Mode != null;
		public void ResetMode() => this.__pbn__Mode = null;


		/// <summary>
		/// The three comp values are separate optional doubles, and any subset of them may be
		/// present.
		/// </summary>
		[ProtoMember(380, Name="comp_nominal")]
		public double CompNominal{
			get => this.__pbn__CompNominal ?? default;
			set => this.__pbn__CompNominal = value;
		}
		public bool ShouldSerializeCompNominal() => this.__pbn__CompNominal != null;
		public void ResetCompNominal() => this.__pbn__CompNominal = null;


		[ProtoMember(390, Name="comp_forward")]
		public double CompForward{
			get => this.__pbn__CompForward ?? default;
			set => this.__pbn__CompForward = value;
		}
		public bool ShouldSerializeCompForward() => this.__pbn__CompForward != null;
		public void ResetCompForward() => this.__pbn__CompForward = null;


		[ProtoMember(400, Name="comp_reverse")]
		public double CompReverse{
			get => this.__pbn__CompReverse ?? default;
			set => this.__pbn__CompReverse = value;
		}
		public bool ShouldSerializeCompReverse() => this.__pbn__CompReverse != null;
		public void ResetCompReverse() => this.__pbn__CompReverse = null;


		[ProtoMember(410, Name="probe_type")]
		public int ProbeType{
			get => this.__pbn__ProbeType ?? default;
			set => this.__pbn__ProbeType = value;
		}
		public bool ShouldSerializeProbeType() => this.__pbn__ProbeType != null;
		public void ResetProbeType() => this.__pbn__ProbeType = null;


		/// <summary>
		/// Like Pos, it is null unless assigned, and it is left off the wire while null.
		/// </summary>
		[ProtoMember(420, Name="tool_offset")]
		public EmcPose ToolOffset{ get; set; }

		/// <summary>
		/// Tag 10 is the lowest tag despite coming last. The initializer gives a new, unassigned
		/// command the value EmcmotAbort, and because the field is required that value is written
		/// too.
		/// </summary>
		[ProtoMember(10, Name="command", IsRequired = true)]
		public CmdCodeT Command{ get; set; } = CmdCodeT.EmcmotAbort;
	}
}
