/*
 * Tracks the health of one communication channel: its connection state, attempt and timeout
 * counts, and last receive and transmit times with frame counts. The channel code reports events
 * through the internal Record methods. The public read-only properties expose the results, and
 * property-change notifications are raised through the base class. Frame counters and the transmit
 * timestamp advance only while the detailed-diagnostics gate is enabled, which callers enter
 * through BeginDetailedDiagnostics. The 64-bit timestamp and frame fields are read and written
 * with Interlocked so their values are not torn.
 */
namespace Bellefen.Service.Channels
{
    sealed public class CommunicationChannelDiagnostics : Core.NotifierBase
    {
        private readonly DiagnosticSessionGate detailedDiagnostics_ = new DiagnosticSessionGate();
        private ChannelState state_;
        /// <summary>
        /// Timestamps are stored as UTC ticks. A value of 0 means nothing has been recorded yet,
        /// and the getters turn that into null.
        /// </summary>
        private long lastReceiveUtcTicks_;
        private long lastTransmitUtcTicks_;
        private long receivedFrameCount_;
        private long transmittedFrameCount_;
        private int timeoutCount_;
        private int connectionAttemptCount_;

        internal CommunicationChannelDiagnostics(string name)
        {
            // A null, empty or whitespace name falls back to "channel", so Name is never blank.
            Name = string.IsNullOrWhiteSpace(name) ? "channel" : name;
        }

        public string Name { get; }

        public ChannelState State
        {
            get {
                return state_;
            }
            private set {
                RaiseAndSetIfChanged(ref state_, value, nameof(State));
            }
        }

        public System.DateTime? LastReceiveUtc
        {
            get {
                var ticks = System.Threading.Interlocked.Read(ref lastReceiveUtcTicks_);
                return ticks == 0 ? default(System.DateTime?) : new System.DateTime(ticks, System.DateTimeKind.Utc);
            }
        }

        public System.DateTime? LastTransmitUtc
        {
            get {
                var ticks = System.Threading.Interlocked.Read(ref lastTransmitUtcTicks_);
                return ticks == 0 ? default(System.DateTime?) : new System.DateTime(ticks, System.DateTimeKind.Utc);
            }
        }

        public long ReceivedFrameCount
        {
            get {
                return System.Threading.Interlocked.Read(ref receivedFrameCount_);
            }
        }

        public long TransmittedFrameCount
        {
            get {
                return System.Threading.Interlocked.Read(ref transmittedFrameCount_);
            }
        }

        public int TimeoutCount
        {
            get {
                return timeoutCount_;
            }
            private set {
                RaiseAndSetIfChanged(ref timeoutCount_, value, nameof(TimeoutCount));
            }
        }

        public int ConnectionAttemptCount
        {
            get {
                return connectionAttemptCount_;
            }
            private set {
                RaiseAndSetIfChanged(ref connectionAttemptCount_, value, nameof(ConnectionAttemptCount));
            }
        }

        /// <summary>
        /// The gate's Enabled flag, checked by RecordReceive and RecordTransmit, is the state this
        /// entry point works on.
        /// </summary>
        internal System.IDisposable BeginDetailedDiagnostics()
        {
            return detailedDiagnostics_.Enter();
        }

        internal void RecordState(ChannelState state)
        {
            State = state;
        }

        internal void RecordConnectionAttempt()
        {
            ConnectionAttemptCount++;
        }

        internal void RecordReceive()
        {
            // The receive timestamp is updated on every call. Only the count and the notifications
            // below depend on the gate, so while it is disabled LastReceiveUtc returns the newer
            // time but raises no change event.
            System.Threading.Interlocked.Exchange(ref lastReceiveUtcTicks_, System.DateTime.UtcNow.Ticks);
            if (!detailedDiagnostics_.Enabled) {
                return;
            }
            System.Threading.Interlocked.Increment(ref receivedFrameCount_);
            RaisePropertyChanged(nameof(LastReceiveUtc));
            RaisePropertyChanged(nameof(ReceivedFrameCount));
        }

        internal void RecordTransmit()
        {
            // Unlike receive, the transmit timestamp is skipped entirely while the gate is
            // disabled, so LastTransmitUtc keeps the last value recorded under the gate.
            if (!detailedDiagnostics_.Enabled) {
                return;
            }
            System.Threading.Interlocked.Exchange(ref lastTransmitUtcTicks_, System.DateTime.UtcNow.Ticks);
            System.Threading.Interlocked.Increment(ref transmittedFrameCount_);
            RaisePropertyChanged(nameof(LastTransmitUtc));
            RaisePropertyChanged(nameof(TransmittedFrameCount));
        }

        internal void RecordTimeout()
        {
            TimeoutCount++;
        }
    }
}
