/*
 * Converts log levels and origins between the core RemoteLog enums and the protocol buffer enums,
 * in both directions, as extension methods. Each direction names the matching values explicitly
 * and sends everything else to a default branch.
 */
using PB = Bellefen.ProtocolBuffers;

namespace Bellefen.Core.Objects.RemoteLog
{
  internal static class RemoteLogEnumMaps
  {
    internal static PB.MsgLevel MapToPbEnum(this RemoteLogLevel lvl)
    {
      switch (lvl)
      {
        case RemoteLogLevel.None: return PB.MsgLevel.MsgrttLevelNone;
        case RemoteLogLevel.Warning: return PB.MsgLevel.MsgrttLevelWarning;
        case RemoteLogLevel.Information: return PB.MsgLevel.MsgrttLevelInfo;
        case RemoteLogLevel.Debug: return PB.MsgLevel.MsgrttLevelDebug;
        case RemoteLogLevel.All: return PB.MsgLevel.MsgrttLevelAll;
        // Error has no case of its own and reaches the protocol's error level here, as does any
        // other unnamed or out-of-range value.
        default: return PB.MsgLevel.MsgrttLevelError;
      }
    }

    internal static RemoteLogLevel MapFromPbEnum(this PB.MsgLevel lvl)
    {
      switch (lvl)
      {
        case PB.MsgLevel.MsgrttLevelNone: return RemoteLogLevel.None;
        case PB.MsgLevel.MsgrttLevelWarning: return RemoteLogLevel.Warning;
        case PB.MsgLevel.MsgrttLevelInfo: return RemoteLogLevel.Information;
        case PB.MsgLevel.MsgrttLevelDebug: return RemoteLogLevel.Debug;
        case PB.MsgLevel.MsgrttLevelAll: return RemoteLogLevel.All;
        // Unrecognised protocol levels also become Error, so Error converted out and back stays
        // Error.
        default: return RemoteLogLevel.Error;
      }
    }

    internal static PB.MsgOrigin MapToPbEnum(this RemoteLogOrigin origin)
    {
      switch (origin)
      {
        case RemoteLogOrigin.Kernel: return PB.MsgOrigin.MsgOriginLinuxcncRtapi;
        case RemoteLogOrigin.ULAPI: return PB.MsgOrigin.MsgOriginLinuxcncUsr;
        // RTUser and any other origin become the user-process origin; MapFromPbEnum sends that
        // back to RTUser, so RTUser survives a round trip.
        default: return PB.MsgOrigin.MsgOriginUserProc;
      }
    }

    internal static RemoteLogOrigin MapFromPbEnum(this PB.MsgOrigin origin)
    {
      switch (origin)
      {
        case PB.MsgOrigin.MsgOriginLinuxcncRtapi: return RemoteLogOrigin.Kernel;
        case PB.MsgOrigin.MsgOriginLinuxcncUsr: return RemoteLogOrigin.ULAPI;
        default: return RemoteLogOrigin.RTUser;
      }
    }
  }
}
