/*
 * Adapts Bellefen shadow receiver sessions to the ITpShadowReceiverFactory interface. The factory
 * creates one receiver id and passes it to every session it makes, each bound to its own bundle
 * directory. A session is started with AttachAsync. WaitForCompletionAsync then waits for the
 * capture, detaches, and maps the result to a TpShadowReceivedCapture.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Solsarel.Cnc.Machine.Automatic;
using Bellefen.Service;
using Bellefen.Service.Shadow;

namespace Solsarel.Mint {
	internal sealed class TpShadowBellefenReceiverFactory : ITpShadowReceiverFactory {
		private readonly ICommandSidebandTransport transport_;
		private readonly byte[] receiverId_;

		public TpShadowBellefenReceiverFactory(ICommandSidebandTransport transport) {
			transport_ = transport ?? throw new ArgumentNullException(nameof(transport));
			// Created once per factory, so all sessions from this factory share the same id.
			receiverId_ = ShadowReceiverSession.CreateReceiverId();
		}

		public ITpShadowReceiverSession Create(string bundleDirectory) {
			return new Session(transport_, bundleDirectory, receiverId_);
		}

		private sealed class Session : ITpShadowReceiverSession, IDisposable {
			private readonly ShadowReceiverSession session_;

			public Session(ICommandSidebandTransport transport, string directory, byte[] receiverId) {
				session_ = new ShadowReceiverSession(transport, directory, receiverId);
			}

			public async Task AttachAsync() {
				await session_.StartAsync().ConfigureAwait(false);
			}

			public async Task<TpShadowReceivedCapture> WaitForCompletionAsync(CancellationToken cancellationToken) {
				// The token's registration completes this task, so cancellation can win the
				// Task.WhenAny races below. RunContinuationsAsynchronously keeps the awaiting code
				// from running inside the token's callback. The registration is removed when the
				// using block ends.
				var cancelled = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
				using (cancellationToken.Register(() => cancelled.TrySetResult(true))) {
					Task finished = await Task.WhenAny(session_.Completion, cancelled.Task).ConfigureAwait(false);
					// If the token fired first, this throws without detaching, leaving the session
					// to Dispose.
					if (finished != session_.Completion) {
						throw new OperationCanceledException(cancellationToken);
					}

					ShadowCaptureResult result = await session_.Completion.ConfigureAwait(false);

					// Detaching is raced against the same cancellation. A cancel during detach
					// also throws, and the capture result read above is dropped.
					Task detach = session_.DetachAsync();
					Task detachFinished = await Task.WhenAny(detach, cancelled.Task).ConfigureAwait(false);
					if (detachFinished != detach) {
						throw new OperationCanceledException(cancellationToken);
					}

					await detach.ConfigureAwait(false);

					TpShadowCaptureDisposition disposition;
					// Completed maps to Complete, Truncated to ValidPartial and Failed to
					// FailedDiagnostic. Any disposition not listed here becomes SourceUnusable.
					switch (result.Disposition) {
						case ShadowCaptureDisposition.Completed:
							disposition = TpShadowCaptureDisposition.Complete;
							break;
						case ShadowCaptureDisposition.Truncated:
							disposition = TpShadowCaptureDisposition.ValidPartial;
							break;
						case ShadowCaptureDisposition.Failed:
							disposition = TpShadowCaptureDisposition.FailedDiagnostic;
							break;
						default:
							disposition = TpShadowCaptureDisposition.SourceUnusable;
							break;
					}

					return new TpShadowReceivedCapture(
						result.CaptureId,
						result.TracePath,
						result.ManifestPath,
						disposition,
						result.CaptureComplete,
						result.BundleMetadataComplete,
						null,
						false);
				}
			}

			public void Dispose() {
				session_.Dispose();
			}
		}
	}
}
