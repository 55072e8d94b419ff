using System.Threading;
using System.Threading.Tasks;
using Solsarel.Cnc.Interp;

namespace Solsarel.Cnc.Machine.Automatic
{
    /// <summary>
    /// Creates receiver sessions that require explicit controller attachment.
    /// </summary>
    public interface ITpShadowReceiverFactory
    {
        /// <summary>
        /// A new session does not listen until AttachAsync is called.
        /// </summary>
        ITpShadowReceiverSession Create(string bundleDirectory);
    }

    /// <summary>
    /// Owns one receiver endpoint and its attach/close completion lifetime.
    /// </summary>
    public interface ITpShadowReceiverSession : System.IDisposable
    {
        Task AttachAsync();

        /// <summary>
        /// Completes when the capture has been received; the token lets a caller give up the wait.
        /// </summary>
        Task<TpShadowReceivedCapture> WaitForCompletionAsync(CancellationToken cancellationToken);
    }
}
