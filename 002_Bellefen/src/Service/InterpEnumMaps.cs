/*
 * Converts interpreter states and interpreter exit codes between the core enums and their
 * protocol-buffer counterparts in both directions. Each switch names the members that match, and a
 * single default arm supplies the fallback: Idle for states and Error for exit codes. Any
 * unmatched value, in either direction, becomes that fallback rather than raising an exception.
 */
namespace Bellefen.Service
{
    internal static class InterpEnumMaps
    {
        /// <summary>
        /// Reading, Paused and Waiting match by name, while Idle and any other value take the
        /// default arm. For example, InterpState.Paused gives EmcInterpPaused, which MapFromPbEnum
        /// below turns back into Paused.
        /// </summary>
        internal static ProtocolBuffers.EmcInterpStateType MapToPbEnum(this Bellefen.Core.InterpState state)
        {
            switch (state)
            {
                case Core.InterpState.Reading:
                    return ProtocolBuffers.EmcInterpStateType.EmcInterpReading;
                case Core.InterpState.Paused:
                    return ProtocolBuffers.EmcInterpStateType.EmcInterpPaused;
                case Core.InterpState.Waiting:
                    return ProtocolBuffers.EmcInterpStateType.EmcInterpWaiting;
                default:
                    return ProtocolBuffers.EmcInterpStateType.EmcInterpIdle;
            }
        }

        /// <summary>
        /// In the reverse direction, a wire state outside the three named cases is treated as Idle.
        /// </summary>
        internal static Core.InterpState MapFromPbEnum(this ProtocolBuffers.EmcInterpStateType state)
        {
            switch (state)
            {
                case ProtocolBuffers.EmcInterpStateType.EmcInterpReading:
                    return Core.InterpState.Reading;
                case ProtocolBuffers.EmcInterpStateType.EmcInterpPaused:
                    return Core.InterpState.Paused;
                case ProtocolBuffers.EmcInterpStateType.EmcInterpWaiting:
                    return Core.InterpState.Waiting;
                default:
                    return Core.InterpState.Idle;
            }
        }

        /// <summary>
        /// Five codes map explicitly. Error and every unlisted value become EmcInterpDefaultError.
        /// </summary>
        internal static ProtocolBuffers.EmcInterpExitCodeType MapToPbEnum(this Bellefen.Core.InterpExitCode code)
        {
            switch (code)
            {
                case Core.InterpExitCode.Ok:
                    return ProtocolBuffers.EmcInterpExitCodeType.EmcInterpDefaultOk;
                case Core.InterpExitCode.Exit:
                    return ProtocolBuffers.EmcInterpExitCodeType.EmcInterpDefaultExit;
                case Core.InterpExitCode.ExecuteFinish:
                    return ProtocolBuffers.EmcInterpExitCodeType.EmcInterpDefaultExecuteFinish;
                case Core.InterpExitCode.EndFile:
                    return ProtocolBuffers.EmcInterpExitCodeType.EmcInterpDefaultEndFile;
                case Core.InterpExitCode.FileNotOpen:
                    return ProtocolBuffers.EmcInterpExitCodeType.EmcInterpDefaultFileNotOpen;
                default:
                    return ProtocolBuffers.EmcInterpExitCodeType.EmcInterpDefaultError;
            }
        }

        /// <summary>
        /// In the reverse direction, an unrecognised wire exit code is reported as Error. This
        /// method therefore only returns one of the six named core members.
        /// </summary>
        internal static Core.InterpExitCode MapFromPbEnum(this ProtocolBuffers.EmcInterpExitCodeType code)
        {
            switch (code)
            {
                case ProtocolBuffers.EmcInterpExitCodeType.EmcInterpDefaultOk:
                    return Core.InterpExitCode.Ok;
                case ProtocolBuffers.EmcInterpExitCodeType.EmcInterpDefaultExit:
                    return Core.InterpExitCode.Exit;
                case ProtocolBuffers.EmcInterpExitCodeType.EmcInterpDefaultExecuteFinish:
                    return Core.InterpExitCode.ExecuteFinish;
                case ProtocolBuffers.EmcInterpExitCodeType.EmcInterpDefaultEndFile:
                    return Core.InterpExitCode.EndFile;
                case ProtocolBuffers.EmcInterpExitCodeType.EmcInterpDefaultFileNotOpen:
                    return Core.InterpExitCode.FileNotOpen;
                default:
                    return Core.InterpExitCode.Error;
            }
        }
    }
}
