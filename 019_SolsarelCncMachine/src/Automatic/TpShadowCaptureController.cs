/*
 * Coordinates one trajectory capture around automatic runs as a locked state machine.
 * ArmNextAutomaticRun (one run) or EnableAutomaticCapture (every run) validates a bundle directory
 * and enters ArmedForNextRun. PrepareRunAsync then creates a receiver session, attaches it and
 * asks the remote control to start and arm. RunFinishedAsync or RunStartFailedAsync disarms, waits
 * for the receiver's result, collects evidence, archives the bundle and records a terminal state.
 * Remote calls and awaits run outside the lock. After each await, the explicitlyResolved_ flag and
 * a reference comparison of receiver_ detect a cancel that raced the operation. Any unresolved
 * failure ends in FailedIncomplete, which blocks further arming and preparing.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Solsarel.Cnc.Machine.Launching;

namespace Solsarel.Cnc.Machine.Automatic
{
    public sealed class TpShadowCaptureController : IAutoRunLifecycleHandler, IDisposable
    {
        /// <summary>
        /// Guards every mutable field below. Events are raised and state changes happen while
        /// holding it, but remote calls and awaits always happen after releasing it.
        /// </summary>
        private readonly object sync_ = new object();
        private readonly ITpShadowRemoteControl remote_;
        private readonly ITpShadowReceiverFactory receiverFactory_;
        private readonly ITpShadowCaptureArchiver archiver_;
        /// <summary>
        /// Upper bound on waiting for the receiver's result when disarm threw or did not report
        /// Closed. The constructor requires it to be positive; the public constructor uses 5
        /// seconds.
        /// </summary>
        private readonly TimeSpan unexpectedWorkerExitTransferGrace_;
        /// <summary>
        /// Current session, replaced or nulled by arming, enabling, cancelling or disposing.
        /// PrepareRunAsync compares it by reference after each await to detect that its session was
        /// superseded.
        /// </summary>
        private ITpShadowReceiverSession receiver_;
        private CancellationTokenSource receiveCancellation_;
        private string bundleDirectory_;
        private TpShadowCaptureState state_;
        /// <summary>
        /// True only from a successful arm until finish or Fail. It makes a repeated
        /// PrepareRunAsync return true, and it lets exactly one finish call proceed.
        /// </summary>
        private bool prepared_;
        /// <summary>
        /// Set by DisableAutomaticCapture and CancelArmedRun, and cleared when a new capture is set
        /// up. When set, in-flight operations return quietly instead of calling Fail.
        /// </summary>
        private bool explicitlyResolved_;
        /// <summary>
        /// When true, PrepareRunAsync starts a new capture from Idle or any finished state without
        /// another explicit arm.
        /// </summary>
        private bool captureEveryAutomaticRun_;
        /// <summary>
        /// Controller NC path taken from the run context once arming succeeds. It is passed to the
        /// archiver and reported in Failed events.
        /// </summary>
        private string capturedControllerNcPath_;

        public event EventHandler<TpShadowCaptureFailureEventArgs> Failed;
        public event EventHandler StateChanged;

        public TpShadowCaptureController(
            ITpShadowRemoteControl remote,
            ITpShadowReceiverFactory receiverFactory)
            : this(remote, receiverFactory, new TpShadowCaptureArchiver(), TimeSpan.FromSeconds(5))
        {
        }

        internal TpShadowCaptureController(
            ITpShadowRemoteControl remote,
            ITpShadowReceiverFactory receiverFactory,
            ITpShadowCaptureArchiver archiver)
            : this(remote, receiverFactory, archiver, TimeSpan.FromSeconds(5))
        {
        }

        internal TpShadowCaptureController(
            ITpShadowRemoteControl remote,
            ITpShadowReceiverFactory receiverFactory,
            ITpShadowCaptureArchiver archiver,
            TimeSpan unexpectedWorkerExitTransferGrace)
        {
            remote_ = remote ?? throw new ArgumentNullException(nameof(remote));
            receiverFactory_ = receiverFactory ?? throw new ArgumentNullException(nameof(receiverFactory));
            archiver_ = archiver ?? throw new ArgumentNullException(nameof(archiver));
            // A zero or negative grace throws ArgumentOutOfRangeException, because CancelAfter
            // would otherwise end the fallback wait at once.
            if (unexpectedWorkerExitTransferGrace <= TimeSpan.Zero)
            {
                throw new ArgumentOutOfRangeException(nameof(unexpectedWorkerExitTransferGrace));
            }
            unexpectedWorkerExitTransferGrace_ = unexpectedWorkerExitTransferGrace;
        }

        public TpShadowCaptureState State { get { lock (sync_) { return state_; } } }
        public string BundleDirectory { get { lock (sync_) { return bundleDirectory_; } } }
        public bool CaptureEveryAutomaticRun { get { lock (sync_) { return captureEveryAutomaticRun_; } } }
        public TpShadowReceivedCapture LastCapture { get; private set; }
        public string LastFailure { get; private set; }

        /// <summary>
        /// One-shot arming. A relative path resolves against the process's current directory and
        /// must already exist. The call is refused while a capture is active or after an incomplete
        /// failure. It also switches off capture-every-run and clears the previous result.
        /// </summary>
        public void ArmNextAutomaticRun(string bundleDirectory)
        {
            if (string.IsNullOrWhiteSpace(bundleDirectory)) { throw new ArgumentException("bundle directory is required", nameof(bundleDirectory)); }
            var full = Path.GetFullPath(bundleDirectory);
            if (!Directory.Exists(full)) { throw new DirectoryNotFoundException(full); }
            lock (sync_)
            {
                if (state_ == TpShadowCaptureState.Attaching || state_ == TpShadowCaptureState.Capturing || state_ == TpShadowCaptureState.Finalizing)
                {
                    throw new InvalidOperationException("A trajectory capture is already active.");
                }
                if (state_ == TpShadowCaptureState.FailedIncomplete)
                {
                    throw new InvalidOperationException("Restart MINT/control before arming another trajectory capture; incomplete evidence is retained.");
                }
                captureEveryAutomaticRun_ = false;
                // Releases any receiver left from an earlier finished capture before the next run
                // creates a new one.
                DisposeReceiverLocked();
                bundleDirectory_ = full;
                LastFailure = null;
                LastCapture = null;
                capturedControllerNcPath_ = null;
                explicitlyResolved_ = false;
                SetStateLocked(TpShadowCaptureState.ArmedForNextRun);
            }
        }

        /// <summary>
        /// Same checks and reset as ArmNextAutomaticRun, but the flag stays true, so
        /// PrepareRunAsync re-arms after each finished capture.
        /// </summary>
        public void EnableAutomaticCapture(string bundleDirectory)
        {
            if (string.IsNullOrWhiteSpace(bundleDirectory)) { throw new ArgumentException("bundle directory is required", nameof(bundleDirectory)); }
            var full = Path.GetFullPath(bundleDirectory);
            if (!Directory.Exists(full)) { throw new DirectoryNotFoundException(full); }
            lock (sync_)
            {
                if (state_ == TpShadowCaptureState.Attaching || state_ == TpShadowCaptureState.Capturing || state_ == TpShadowCaptureState.Finalizing)
                {
                    throw new InvalidOperationException("Automatic capture cannot be enabled while a trajectory capture is active.");
                }
                if (state_ == TpShadowCaptureState.FailedIncomplete)
                {
                    throw new InvalidOperationException("Restart MINT/control before enabling trajectory capture; incomplete evidence is retained.");
                }
                DisposeReceiverLocked();
                bundleDirectory_ = full;
                LastFailure = null;
                LastCapture = null;
                capturedControllerNcPath_ = null;
                explicitlyResolved_ = false;
                captureEveryAutomaticRun_ = true;
                SetStateLocked(TpShadowCaptureState.ArmedForNextRun);
            }
        }

        /// <summary>
        /// Always clears the every-run flag. Only an armed state that has not yet attached is reset
        /// to Idle, so an attaching, capturing or finalizing capture carries on to its end.
        /// </summary>
        public void DisableAutomaticCapture()
        {
            lock (sync_)
            {
                captureEveryAutomaticRun_ = false;
                if (state_ != TpShadowCaptureState.ArmedForNextRun) { return; }
                explicitlyResolved_ = true;
                receiveCancellation_?.Cancel();
                DisposeReceiverLocked();
                prepared_ = false;
                bundleDirectory_ = null;
                capturedControllerNcPath_ = null;
                SetStateLocked(TpShadowCaptureState.Idle);
            }
        }

        /// <summary>
        /// Works only before a capture is capturing, in ArmedForNextRun or Attaching. Marking the
        /// capture resolved makes an in-flight PrepareRunAsync return false without reporting a
        /// failure.
        /// </summary>
        public void CancelArmedRun()
        {
            bool hadPreparedControl = false;
            lock (sync_)
            {
                if (state_ != TpShadowCaptureState.ArmedForNextRun && state_ != TpShadowCaptureState.Attaching) { return; }
                hadPreparedControl = state_ == TpShadowCaptureState.Attaching;
                captureEveryAutomaticRun_ = false;
                explicitlyResolved_ = true;
                receiveCancellation_?.Cancel();
                DisposeReceiverLocked();
                prepared_ = false;
                bundleDirectory_ = null;
                capturedControllerNcPath_ = null;
                SetStateLocked(TpShadowCaptureState.Idle);
            }

            // In Attaching the remote may already be arming, so it is told to cancel outside the
            // lock. Errors from that call are ignored.
            if (hadPreparedControl)
            {
                try { remote_.CancelTpShadow(); } catch { }
            }
        }

        /// <summary>
        /// Returns true when the run may go ahead: already prepared, no capture wanted, or capture
        /// armed successfully. Returns false after an incomplete failure, while another capture is
        /// busy, or when arming failed or was cancelled. For example, state Complete with the
        /// every-run flag off returns true without touching the remote.
        /// </summary>
        public async Task<bool> PrepareRunAsync(TpShadowRunContext context)
        {
            bool preparedSuccessfully = false;
            ITpShadowReceiverSession session;
            lock (sync_)
            {
                if (state_ == TpShadowCaptureState.FailedIncomplete) { return false; }
                if (prepared_) { return true; }
                var stateCanStartAnAutomaticCapture =
                    state_ == TpShadowCaptureState.Idle ||
                    state_ == TpShadowCaptureState.Complete ||
                    state_ == TpShadowCaptureState.ValidPartial ||
                    state_ == TpShadowCaptureState.SourceUnusable ||
                    state_ == TpShadowCaptureState.FailedDiagnostic;
                if (stateCanStartAnAutomaticCapture && !captureEveryAutomaticRun_) { return true; }
                if (stateCanStartAnAutomaticCapture && captureEveryAutomaticRun_)
                {
                    // Starting an every-run capture from a finished state discards the previous
                    // result and receiver, just as an explicit arm would.
                    DisposeReceiverLocked();
                    LastCapture = null;
                    LastFailure = null;
                    capturedControllerNcPath_ = null;
                    explicitlyResolved_ = false;
                }
                else if (state_ != TpShadowCaptureState.ArmedForNextRun)
                {
                    return false;
                }

                // The session is created and published under the lock so a concurrent cancel can
                // dispose it. Attaching happens outside the lock.
                session = receiverFactory_.Create(bundleDirectory_);
                receiver_ = session;
                receiveCancellation_ = new CancellationTokenSource();
                SetStateLocked(TpShadowCaptureState.Attaching);
            }

            try { await session.AttachAsync().ConfigureAwait(false); }
            catch (Exception ex)
            {
                // An attach error after a cancel is treated as a result of that cancel, not
                // reported.
                lock (sync_) { if (explicitlyResolved_) { return false; } }
                Fail(TpShadowCaptureFailureStage.Attach, ex);
                return false;
            }

            lock (sync_)
            {
                // A different receiver_ means a cancel or re-arm replaced this session while it
                // was attaching, so this preparation is abandoned.
                if (explicitlyResolved_ || receiver_ != session) { return false; }
            }

            try
            {
                await Task.Run(() => remote_.StartAndArmTpShadow(context)).ConfigureAwait(false);
                bool shouldDisarm;
                lock (sync_)
                {
                    // The remote may have armed while a cancel was racing. In that case the state
                    // is left to the cancel, and the remote is told to cancel below.
                    shouldDisarm = explicitlyResolved_ || receiver_ != session;
                    if (!shouldDisarm)
                    {
                        prepared_ = true;
                        capturedControllerNcPath_ = context.ControllerNcPath;
                        SetStateLocked(TpShadowCaptureState.Capturing);
                    }
                }

                if (shouldDisarm)
                {
                    try { await Task.Run(() => remote_.CancelTpShadow()).ConfigureAwait(false); }
                    catch { }
                    return false;
                }
                preparedSuccessfully = true;
            }
            catch (Exception ex)
            {
                // The remote is cancelled first because arming may have partly succeeded before
                // throwing. Only then is the failure recorded, unless a cancel already resolved
                // it.
                try { await Task.Run(() => remote_.CancelTpShadow()).ConfigureAwait(false); } catch { }
                lock (sync_) { if (explicitlyResolved_) { return false; } }
                Fail(TpShadowCaptureFailureStage.Arm, ex);
                return false;
            }

            return preparedSuccessfully;
        }

        /// <summary>
        /// Used when the run could not start. It differs from RunFinishedAsync only in the failure
        /// stage reported if no capture result arrives.
        /// </summary>
        public Task RunStartFailedAsync() =>
            FinishPreparedCaptureAsync(TpShadowCaptureFailureStage.DisarmAfterStartFailure);

        public Task RunFinishedAsync() =>
            FinishPreparedCaptureAsync(TpShadowCaptureFailureStage.DisarmAfterRun);

        /// <summary>
        /// Clearing prepared_ under the lock lets only one caller finalize a prepared capture; a
        /// second call, or a call with nothing prepared, returns at once.
        /// </summary>
        private async Task FinishPreparedCaptureAsync(TpShadowCaptureFailureStage stage)
        {
            string controllerNcPath;
            ITpShadowReceiverSession session;
            CancellationToken token;
            lock (sync_)
            {
                if (!prepared_) { return; }
                prepared_ = false;
                SetStateLocked(TpShadowCaptureState.Finalizing);
                session = receiver_;
                token = receiveCancellation_.Token;
                controllerNcPath = capturedControllerNcPath_;
            }

            Exception disarmFailure = null;
            // Starts as Closed so that only a thrown disarm or a non-Closed result takes the
            // bounded-wait path.
            Launching.TpShadowDisarmResult disarmResult = Launching.TpShadowDisarmResult.Closed;
            try
            {
                disarmResult = await Task.Run(() => remote_.DisarmTpShadow()).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                disarmFailure = ex;
            }

            try
            {
                TpShadowReceivedCapture result;
                // The normal path waits with no timeout. It ends on completion or when the receive
                // token is cancelled, which Dispose does.
                if (disarmFailure == null && disarmResult == Launching.TpShadowDisarmResult.Closed)
                {
                    result = await session.WaitForCompletionAsync(token).ConfigureAwait(false);
                }
                else
                {
                    // The linked source ends the wait after the grace or on the outer token. With
                    // the default grace, the receiver has 5 seconds to deliver after the recorder
                    // stopped unexpectedly.
                    using (var grace = CancellationTokenSource.CreateLinkedTokenSource(token))
                    {
                        grace.CancelAfter(unexpectedWorkerExitTransferGrace_);
                        try
                        {
                            result = await session.WaitForCompletionAsync(grace.Token).ConfigureAwait(false);
                        }
                        catch (Exception waitFailure)
                        {
                            // Uses the disarm exception's message when there is one. Otherwise
                            // disarm returned a non-Closed result and a fixed message is used.
                            // Both exceptions are kept as inner exceptions when both exist.
                            var diagnostic =
                                disarmFailure?.Message ??
                                "The tp-shadow HAL component had already stopped.";
                            Fail(
                                stage,
                                new InvalidOperationException(
                                    diagnostic + " No durable terminal capture pair arrived after the recorder stopped.",
                                    disarmFailure == null
                                        ? waitFailure
                                        : new AggregateException(disarmFailure, waitFailure)));
                            return;
                        }
                    }
                }

                // Evidence collection, then archiving, then recording the archive on the result.
                // An exception from any of these steps goes to the Receive failure path below.
                await Task.Run(() => remote_.CollectTpShadowEvidence(bundleDirectory_, result.CaptureId)).ConfigureAwait(false);
                var archived = await Task.Run(() => archiver_.Create(bundleDirectory_, controllerNcPath, result)).ConfigureAwait(false);
                result = result.WithArchive(archived.ArchivePath, archived.LooseArtifactsRemoved);
                lock (sync_)
                {
                    LastCapture = result;
                    LastFailure = null;
                    capturedControllerNcPath_ = null;
                    // Maps the disposition to the matching terminal state; any other disposition
                    // counts as Complete.
                    SetStateLocked(
                        result.Disposition == TpShadowCaptureDisposition.ValidPartial ? TpShadowCaptureState.ValidPartial :
                        result.Disposition == TpShadowCaptureDisposition.SourceUnusable ? TpShadowCaptureState.SourceUnusable :
                        result.Disposition == TpShadowCaptureDisposition.FailedDiagnostic ? TpShadowCaptureState.FailedDiagnostic :
                        TpShadowCaptureState.Complete);
                    DisposeReceiverLocked();
                }
            }
            catch (Exception ex)
            {
                // Failures after a cancel are dropped; otherwise the capture becomes
                // FailedIncomplete.
                lock (sync_) { if (explicitlyResolved_) { return; } }
                Fail(TpShadowCaptureFailureStage.Receive, ex);
            }
        }

        /// <summary>
        /// Records the message, clears prepared_ and enters FailedIncomplete; none of the public
        /// methods shown move out of that state. Failed is raised after the lock is released.
        /// Handler exceptions are swallowed so reporting cannot break the caller's flow. The
        /// receiver is not disposed here.
        /// </summary>
        private void Fail(TpShadowCaptureFailureStage stage, Exception exception)
        {
            string remotePath;
            lock (sync_)
            {
                prepared_ = false;
                LastFailure = exception.Message;
                remotePath = capturedControllerNcPath_;
                SetStateLocked(TpShadowCaptureState.FailedIncomplete);
            }
            try { Failed?.Invoke(this, new TpShadowCaptureFailureEventArgs(stage, exception, remotePath)); }
            catch { }
        }

        /// <summary>
        /// Caller must hold sync_. Repeating the current state raises nothing, so StateChanged
        /// fires only on real transitions. Handlers run under the lock; reading State from them on
        /// the same thread still works because the lock is re-entrant. Handler exceptions are
        /// swallowed.
        /// </summary>
        private void SetStateLocked(TpShadowCaptureState state)
        {
            if (state_ == state) { return; }
            state_ = state;
            try { StateChanged?.Invoke(this, EventArgs.Empty); }
            catch { }
        }

        /// <summary>
        /// Caller must hold sync_. The token source is disposed without being cancelled, so callers
        /// that need waiters stopped call Cancel first.
        /// </summary>
        private void DisposeReceiverLocked()
        {
            receiveCancellation_?.Dispose(); receiveCancellation_ = null;
            receiver_?.Dispose(); receiver_ = null;
        }

        /// <summary>
        /// Stops any pending receive and releases the session. If the remote may be armed
        /// (Attaching or Capturing), it is told to cancel outside the lock, with errors ignored.
        /// The recorded state is left unchanged.
        /// </summary>
        public void Dispose()
        {
            bool hadPreparedControl;
            lock (sync_)
            {
                hadPreparedControl = state_ == TpShadowCaptureState.Attaching || state_ == TpShadowCaptureState.Capturing;
                receiveCancellation_?.Cancel();
                DisposeReceiverLocked();
            }
            if (hadPreparedControl)
            {
                try { remote_.CancelTpShadow(); } catch { }
            }
        }
    }
}
