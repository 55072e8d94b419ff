using Solsarel.Cnc.Interp;
using Solsarel.Cnc.Machine.Files;

namespace Solsarel.Cnc.Machine.Automatic
{
    /// <summary>
    /// Capture states in the order a run passes through them; the last five are final results.
    /// </summary>
    public enum TpShadowCaptureState
    {
        Idle,
        ArmedForNextRun,
        Attaching,
        Capturing,
        Finalizing,
        Complete,
        ValidPartial,
        SourceUnusable,
        FailedDiagnostic,
        FailedIncomplete
    }

    /// <summary>
    /// Names the step at which a capture failed, so one failure in disarming after a start failure
    /// can be told from one after a normal run.
    /// </summary>
    public enum TpShadowCaptureFailureStage
    {
        Attach,
        Arm,
        DisarmAfterStartFailure,
        DisarmAfterRun,
        Receive
    }

    /// <summary>
    /// The final result of a capture; this set has no value for an incomplete capture, unlike the
    /// state enum.
    /// </summary>
    public enum TpShadowCaptureDisposition
    {
        Complete,
        ValidPartial,
        SourceUnusable,
        FailedDiagnostic
    }
}
