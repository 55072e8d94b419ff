/*
 * Publishes a full status update holding only task status on the "task" topic. StatusService
 * should fill its task topic, mapping EmcTaskModeMdi to TaskMode.MDI, while the motion topic,
 * which received nothing, stays not ready.
 */
using Bellefen.Core;
using Bellefen.ProtocolBuffers;
using Bellefen.Service;
using Xunit;

namespace Solsarel.Tests.Bellefen
{
    public class StatusServiceTests
    {
        [Fact]
        public void StatusOnATopicUpdatesItsTopic()
        {
            using var rig = new BellefenTestRig();
            var publisher = rig.Publisher("status");
            var service = rig.Own(new StatusService("status", true, rig.Ticks, rig.Poller, rig.Instance));

            var status = new Container
            {
                Type = ContainerType.MtEmcstatFullUpdate,
                EmcStatusTask = new EmcStatusTask { TaskMode = EmcTaskModeType.EmcTaskModeMdi, File = "part.ngc" },
            };
            BellefenTestRig.PublishUntil(publisher, "task", status, () => service.TaskStatusTopic.Ready);

            Assert.Equal(TaskMode.MDI, service.TaskStatusTopic.TaskMode);
            Assert.Equal("part.ngc", service.TaskStatusTopic.File);
            Assert.False(service.MotionStatusTopic.Ready);
        }
    }
}
