/*
 * Defines the shadow protocol's numeric vocabulary: frame and acknowledgement types with fixed
 * values, flags for work still pending when a capture is opened, and capture outcomes.
 */
using System;

namespace Bellefen.Service.Shadow
{
    public enum ShadowFrameType : ushort
    {
        Open = 1,
        Data = 2,
        Ack = 3,
        Finish = 4,
        Manifest = 5,
    }
    /// <summary>
    /// The values are single bits meant to be combined, e.g. PendingData | PendingFinish = 3, with
    /// None (0) meaning nothing is pending.
    /// </summary>
    [Flags]
    public enum ShadowOpenFlags : uint
    {
        None = 0,
        PendingData = 1U << 0,
        PendingFinish = 1U << 1,
        PendingManifest = 1U << 2,
    }
    public enum ShadowAckType : uint
    {
        Ready = 0x00000001,
        Data = 0x00000002,
        Complete = 0x00000003,
        Manifest = 0x00000004,
    }
    public enum ShadowCaptureDisposition
    {
        Complete = 0,
        ValidPartial = 1,
        SourceUnusable = 2,
        FailedDiagnostic = 3,

        // Other spellings callers use.
        Completed = Complete,
        Truncated = ValidPartial,
        Failed = FailedDiagnostic,
    }
}
