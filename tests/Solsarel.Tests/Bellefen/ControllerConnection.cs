using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using Bellefen.Core;
using Bellefen.Service;
using DynamicData;
using NetMQ;
using Solsarel.Stubs.Controller;
using Xunit;

namespace Solsarel.Tests.Bellefen
{
    /// <summary>
    /// The controller stand-in on free ports of 127.0.0.1, found by DNS-SD and joined as Mint
    /// joins a controller: a poller and a published one-second tick with discovery every fifth
    /// tick (RemoteServiceScope), the instance of the host whose launcher service is found
    /// (Bootstrapper.FindRemoteInstance), then the late services (RegisterLateServices).
    /// </summary>
    internal sealed class ControllerConnection : IDisposable
    {
        public static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

        private readonly IConnectableObservable<long> tick_ = Observable.Interval(TimeSpan.FromSeconds(1)).Publish();
        private readonly IDisposable tickConnection_;

        public ControllerConnection(IEnumerable<HalComponent> halComponents = null, string programDirectory = null)
        {
            Host = new ControllerHost(new ControllerOptions
            {
                StatusPort = 0, CommandPort = 0, LauncherPort = 0, LauncherCommandPort = 0, MessagePort = 0,
                HalComponentPort = 0, HalCommandPort = 0, DnsPort = 0, ProgramDirectory = programDirectory,
            });
            Host.Start();

            var settings = new ServiceDiscoverySettings(IPAddress.Parse("127.0.0.0"), IPAddress.Parse("255.0.0.0"),
                IPAddress.Loopback, ServiceDiscoverySettings.DefaultServiceName, Host.DnsPort);
            Discovery = new ServiceDiscoveryManager(settings, tick_, 5);
            tickConnection_ = tick_.Connect();
            Poller.RunAsync();
            Discovery.Start();

            var launcher = Discovery.BroadcastServices.Connect()
                .Filter(s => s.Type == "launcher" && s.HostUuid == new ControllerOptions().Uuid)
                .ToCollection()
                .Where(found => found.Count > 0)
                .Select(found => found.First())
                .Timeout(Wait)
                .FirstAsync()
                .Wait();
            Instance = new BellefenInstance(launcher.Hostname, launcher.IPAddress, launcher.HostUuid, Discovery.BroadcastServices);

            Launchers = new LauncherService("launcher", true, tick_, Poller, Instance);
            Command = new CommandService("command", true, tick_, Poller, Instance);
            Status = new StatusService("status", true, tick_, Poller, Instance);
            Messages = new RemoteMessageService("message", true, tick_, Poller, Instance);
            Hal = new HalRemoteService("hal", true, halComponents ?? Array.Empty<HalComponent>(), tick_, Poller, Instance);
            WaitUntil(() => Status.Ready && Command.Ready, "status and command services ready");
        }

        public ControllerHost Host { get; }
        public NetMQPoller Poller { get; } = new NetMQPoller();
        public ServiceDiscoveryManager Discovery { get; }
        public BellefenInstance Instance { get; }
        public LauncherService Launchers { get; }
        public CommandService Command { get; }
        public StatusService Status { get; }
        public RemoteMessageService Messages { get; }
        public HalRemoteService Hal { get; }

        public static void WaitUntil(Func<bool> condition, string what)
        {
            var deadline = DateTime.UtcNow + Wait;
            while (!condition())
            {
                Assert.True(DateTime.UtcNow < deadline, "timed out waiting for " + what);
                Thread.Sleep(20);
            }
        }

        /// <summary>
        /// Sends a command with a callback and returns its final status (not Executed).
        /// </summary>
        public CommandStatusEventArgs Send(Func<Action<CommandStatusEventArgs>, int> send)
        {
            var done = new TaskCompletionSource<CommandStatusEventArgs>(TaskCreationOptions.RunContinuationsAsynchronously);
            int ticket = send(e =>
            {
                if (e.CommandStatus != CommandStatusType.Executed)
                    done.TrySetResult(e);
            });
            Assert.NotEqual(int.MinValue, ticket);
            Assert.True(done.Task.Wait(Wait), "no reply to the command");
            return done.Task.Result;
        }

        public void SendCompleted(Func<Action<CommandStatusEventArgs>, int> send)
        {
            var result = Send(send);
            Assert.True(result.CommandStatus == CommandStatusType.Completed, $"{result.CommandStatus}: {result.Message}");
        }

        /// <summary>
        /// Out of estop and on, in the given mode.
        /// </summary>
        public void PowerOn(TaskMode mode)
        {
            SendCompleted(cb => Command.SendEmcTaskSetState(TaskState.EstopReset, cb, 5000));
            SendCompleted(cb => Command.SendEmcTaskSetState(TaskState.On, cb, 5000));
            SendCompleted(cb => Command.SendEmcTaskSetMode(mode, cb, 5000));
            WaitUntil(() => Status.TaskStatusTopic.TaskState == TaskState.On && Status.TaskStatusTopic.TaskMode == mode, "machine on");
        }

        /// <summary>
        /// The ticks and the poller stop first, so no reply, update or timeout reaches a service
        /// while it is taken down: a command sent from such a callback after its service is gone
        /// would find the poller disposed.
        /// </summary>
        public void Dispose()
        {
            tickConnection_.Dispose();
            Poller.Stop();
            Hal.Dispose();
            Messages.Dispose();
            Status.Dispose();
            Command.Dispose();
            Launchers.Dispose();
            Discovery.Dispose();
            Poller.Dispose();
            Host.Stop();
        }
    }
}
