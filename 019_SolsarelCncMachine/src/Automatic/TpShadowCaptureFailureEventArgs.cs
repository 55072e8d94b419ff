using System;

namespace Solsarel.Cnc.Machine.Automatic
{
    /// <summary>
    /// A trajectory capture that failed: the step it failed at, the error, and the controller path
    /// of the program that ran.
    /// </summary>
    public sealed class TpShadowCaptureFailureEventArgs : EventArgs
    {
        public TpShadowCaptureFailureEventArgs(TpShadowCaptureFailureStage stage, Exception exception, string remotePath = null)
        {
            Stage = stage;
            Exception = exception;
            RemotePath = remotePath;
        }

        public TpShadowCaptureFailureStage Stage { get; }

        public Exception Exception { get; }

        public string RemotePath { get; }

        public string Reason => Exception?.Message;
    }
}
