/*
 * Checks that RemoteMessageService and RemoteLogService each raise their event when a matching
 * container is published on their topic. The message event carries the type and notes; the log
 * event carries origin, pid, level, tag and text, converted to the services' own enums.
 */
using System.Collections.Generic;
using Bellefen.Core;
using Bellefen.ProtocolBuffers;
using Bellefen.Service;
using Xunit;

namespace Solsarel.Tests.Bellefen
{
    public class RemoteMessageAndLogTests
    {
        [Fact]
        public void OperatorMessageRaisesItsEvent()
        {
            using var rig = new BellefenTestRig();
            var publisher = rig.Publisher("error");
            var service = rig.Own(new RemoteMessageService("message", true, rig.Ticks, rig.Poller, rig.Instance));
            var received = new List<RemoteMessageEventArgs>();
            // The handler's add and the wait condition's count take the same lock, because the
            // event may be raised on a thread other than the test's.
            service.RemoteMessageReceived += (s, e) => { lock (received) received.Add(e); };

            var message = new Container { Type = ContainerType.MtOperatorError };
            message.Notes.Add("Probe not tripped");
            BellefenTestRig.PublishUntil(publisher, "error", message, () => { lock (received) return received.Count > 0; });

            Assert.Equal(RemoteMessageType.OperatorError, received[0].Type);
            Assert.Equal(new[] { "Probe not tripped" }, received[0].Notes);
        }

        [Fact]
        public void LogEntryRaisesItsEvent()
        {
            using var rig = new BellefenTestRig();
            var publisher = rig.Publisher("log");
            var service = rig.Own(new RemoteLogService("log", false, rig.Ticks, rig.Poller, rig.Instance));
            var received = new List<RemoteLogEventArgs>();
            service.LogEntryReceived += (s, e) => { lock (received) received.Add(e); };

            var entry = new Container
            {
                Type = ContainerType.MtLogMessage,
                LogMessage = new LogMessage { Origin = MsgOrigin.MsgOriginLinuxcncUsr, Pid = 42, Level = MsgLevel.MsgrttLevelWarning, Tag = "task", Text = "queue full" },
            };
            BellefenTestRig.PublishUntil(publisher, "log", entry, () => { lock (received) return received.Count > 0; });

            var log = received[0];
            // MsgOriginLinuxcncUsr is expected to arrive as RemoteLogOrigin.ULAPI and the warning
            // level as RemoteLogLevel.Warning; the tuple compares all five fields in a single
            // assertion.
            Assert.Equal((RemoteLogOrigin.ULAPI, 42, RemoteLogLevel.Warning, "task", "queue full"),
                (log.Origin, log.Pid, log.Level, log.Tag, log.Text));
        }
    }
}
