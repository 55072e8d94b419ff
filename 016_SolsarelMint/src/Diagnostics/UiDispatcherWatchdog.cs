using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Threading;
using Serilog;

namespace Solsarel.Mint.Diagnostics {
    /// <summary>
    /// Passive UI-thread stall detector. Posts a tiny no-op to the Dispatcher on a
    /// timer; if the ping doesn't run within StallThresholdMs, we log a warning plus
    /// the currently-visible workspace name. The ping itself is the no-op - this
    /// never queues any work, never throttles input, and never alters UI timing in
    /// a healthy state.
    /// </summary>
    internal sealed class UiDispatcherWatchdog : IDisposable {
        static readonly ILogger log_ = Log.ForContext<UiDispatcherWatchdog>();

        readonly Dispatcher dispatcher_;
        readonly Func<string> activeWorkspaceProvider_;
        readonly Timer timer_;
        readonly Stopwatch stopwatch_ = Stopwatch.StartNew();
        readonly object sync_ = new object();
        readonly int stallThresholdMs_;
        readonly int repeatWarningMs_;

        bool disposed_;
        bool pingPending_;
        long pingPostedAtMs_;
        long lastAckAtMs_;
        long lastWarningAtMs_;
        long pingId_;

        public UiDispatcherWatchdog(
                Dispatcher dispatcher,
                Func<string> activeWorkspaceProvider,
                int periodMs = 1000,
                int stallThresholdMs = 3000,
                int repeatWarningMs = 10000) {
            dispatcher_ = dispatcher ?? throw new ArgumentNullException("dispatcher");
            activeWorkspaceProvider_ = activeWorkspaceProvider ?? (() => null);
            stallThresholdMs_ = stallThresholdMs;
            repeatWarningMs_ = repeatWarningMs;
            // Seeds the last-ack time so the first stall warning reports a sensible age rather
            // than the full stopwatch time.
            lastAckAtMs_ = stopwatch_.ElapsedMilliseconds;

            // First tick fires after one period, so the first ping goes out about periodMs after
            // construction.
            timer_ = new Timer(TimerTick, null, periodMs, periodMs);
            log_.Information(
                "UI dispatcher watchdog started PeriodMs={PeriodMs} StallThresholdMs={StallThresholdMs} RepeatWarningMs={RepeatWarningMs}",
                periodMs, stallThresholdMs_, repeatWarningMs_);
        }

        void TimerTick(object state) {
            // Read without the lock; a tick already running when Dispose starts may still post one
            // ping.
            if (disposed_) {
                return;
            }

            long nowMs = stopwatch_.ElapsedMilliseconds;
            bool shouldPost = false;
            long currentPingId = 0;
            long pendingMs = 0;

            lock (sync_) {
                if (pingPending_) {
                    // A previous ping is still pending. If it's been pending past the
                    // threshold, log a stall warning - but throttle to one warning per
                    // RepeatWarningMs so a long stall doesn't spam the log.
                    pendingMs = nowMs - pingPostedAtMs_;
                    // Warns only once the ping has waited the threshold, then at most once per
                    // repeat interval; a zero last-warning time means none yet this episode.
                    if (pendingMs >= stallThresholdMs_
                            && (lastWarningAtMs_ == 0 || nowMs - lastWarningAtMs_ >= repeatWarningMs_)) {
                        lastWarningAtMs_ = nowMs;
                        currentPingId = pingId_;
                    }
                } else {
                    // No ping outstanding - post a fresh one.
                    pingPending_ = true;
                    pingPostedAtMs_ = nowMs;
                    // The id lets Acknowledge tell the current ping from an older one.
                    pingId_ += 1;
                    currentPingId = pingId_;
                    shouldPost = true;
                }
            }

            // A nonzero id is set only when this tick decided to warn, so the log call runs
            // outside the lock without re-reading shared state.
            if (pendingMs >= stallThresholdMs_ && currentPingId != 0) {
                log_.Warning(
                    "UI dispatcher stall detected PingId={PingId} PendingMs={PendingMs} LastAckAgeMs={LastAckAgeMs} ActiveWorkspace={ActiveWorkspace}",
                    currentPingId,
                    pendingMs,
                    nowMs - lastAckAtMs_,
                    GetActiveWorkspaceName());
            }

            // Ticks that only checked a pending ping post nothing, so at most one ping is queued
            // at a time.
            if (!shouldPost) {
                return;
            }

            try {
                // Background priority so the ping lands after any outstanding
                // higher-priority UI work. If the dispatcher is so wedged that
                // even Background doesn't run, it'll keep generating stall
                // warnings on subsequent ticks.
                dispatcher_.BeginInvoke(
                    DispatcherPriority.Background,
                    (Action)delegate { Acknowledge(currentPingId); });
            } catch (Exception ex) {
                // If posting fails the ping stays pending, so later ticks report it as a stall.
                log_.Warning(ex, "Unable to post UI watchdog ping PingId={PingId}", currentPingId);
            }
        }

        void Acknowledge(long acknowledgedPingId) {
            long nowMs = stopwatch_.ElapsedMilliseconds;
            long pingedAt;

            lock (sync_) {
                // A stale ping is dropped.
                if (!pingPending_ || acknowledgedPingId != pingId_) {
                    return;
                }
                pingedAt = pingPostedAtMs_;
                lastAckAtMs_ = nowMs;
                pingPending_ = false;
                // Reset the warning throttle so the next stall episode warns promptly.
                lastWarningAtMs_ = 0;
            }

            // Example: posted at 1000 ms, run at 5200 ms gives 4200, at or over the 3000 default,
            // so recovery is logged.
            long elapsed = nowMs - pingedAt;
            if (elapsed >= stallThresholdMs_) {
                log_.Information(
                    "UI dispatcher recovered PingId={PingId} ElapsedMs={ElapsedMs} ActiveWorkspace={ActiveWorkspace}",
                    acknowledgedPingId,
                    elapsed,
                    GetActiveWorkspaceName());
            }
        }

        string GetActiveWorkspaceName() {
            try {
                // The provider is user code; a null name or a throw is turned into a placeholder
                // so logging never fails.
                return activeWorkspaceProvider_() ?? "<none>";
            } catch {
                return "<error>";
            }
        }

        public void Dispose() {
            // Timer callbacks already queued may still run; the flag makes them return early.
            disposed_ = true;
            timer_.Dispose();
            log_.Information("UI dispatcher watchdog stopped");
        }
    }
}
